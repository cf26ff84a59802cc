/*
 * Holds one titled document image for a rider, with a UTC creation time stamped when the object is
 * constructed.
 */
namespace Solvono.DataObject.Entities
{
    public class RiderDocuments
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string Image { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public string Title { get; set; }
    }
}
