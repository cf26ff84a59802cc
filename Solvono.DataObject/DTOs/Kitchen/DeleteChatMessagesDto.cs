namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DeleteChatMessagesDto
    {
        public Guid[] MessagesIds { get; set; }
        public string UserType { get; set; }
    }
}
