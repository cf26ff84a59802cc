namespace Solvono.DataObject.DTOs.Notifcation
{
    public class AddDocumentDto
    {
        public string Image { get; set; }
        public string Title { get; set; }
    }
}
