namespace Solvono.DataObject.DTOs.Kitchen
{
    public class ChatUsersDto
    {
        public string ChatMode { get; set; }
    }
}
