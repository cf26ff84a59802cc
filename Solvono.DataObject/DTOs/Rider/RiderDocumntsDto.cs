/*
 * Links a document URL to a rider through riderId, with type, status text and an approval flag.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDocumntsDto
    {
        public string DocumentStatus { get; set; }
        public string DocumentType { get; set; }
        public bool IsApproved { get; set; }
        public Guid riderId { get; set; }
        public string Url { get; set; }
    }
}
