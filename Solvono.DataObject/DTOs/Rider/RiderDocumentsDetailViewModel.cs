using Solvono.DataObject.Entities;

namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDocumentsDetailViewModel
    {
        public RiderDocumentType DocumentType { get; set; }
        public string FileKey { get; set; }
    }
}
