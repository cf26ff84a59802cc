namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDocumentsDetailViewModel
    {
        public string DocumentType { get; set; }
        public string FileKey { get; set; }
    }
}
