namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenUserChattingDto
    {
        public string ChatMode { get; set; }
        public string Chatting { get; set; }
        public Guid KitcheChatId { get; set; }
    }
}
