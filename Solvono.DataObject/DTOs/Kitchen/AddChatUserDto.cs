namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddChatUserDto
    {
        public string ChatMode { get; set; }
        public Guid UserId { get; set; }
    }
}
