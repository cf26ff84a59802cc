namespace Solvono.DataObject.DTOs.Auth
{
    public class NotifierDto
    {
        public string Details { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
