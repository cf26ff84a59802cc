namespace Solvono.DataObject.DTOs.Rider
{
    public class DocumentViewModel
    {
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
