/*
 * Describes one document file by URL, name and extension; IsPdf is set on its own and is not
 * worked out from Extension here.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class DocumentFileViewModel
    {
        public Guid Id { get; set; }
        public string FileUrl { get; set; }
        public bool IsPdf { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
    }
}
