namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenChatHistoryDto
    {
        public string ChatMode { get; set; }
        public Guid KitcheChatId { get; set; }
    }
}
