namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DeleteChatUserDto
    {
        public Guid[] ChatIds { get; set; }
        public string UserType { get; set; }
    }
}
