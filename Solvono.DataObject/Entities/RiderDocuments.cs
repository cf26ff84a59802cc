using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class RiderDocuments
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public string Image { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public DateTime? ExpiryAt { get; set; }
        public string FileKey { get; set; }
        public RiderDocumentType DocumentType { get; set; }
        public ICollection<RiderDocumentFile> Documents { get; set; }
    }
}
