/*
 * Holds one document record with its list of file entries. Several fields overlap, such as Status
 * and DocumentStatus, Type and DocumentType, and Image and Url, and none is filled from another
 * inside the class.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class DocumentViewModel
    {
        public List<DocumentFileViewModel> Documents { get; set; }
        /// <summary>
        /// Nullable, like ExpiryAt, so a record can have no type and no expiry.
        /// </summary>
        public Guid? DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public DateTime? ExpiryAt { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public Guid ReferenceId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string DocumentStatus { get; set; }
        public string DocumentType { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsApproved { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
