/*
 * Logs one rider search for an order, with the demand level, rider cap and radius in kilometres
 * used, and a UTC creation time stamped when the object is constructed.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderRiderSearch
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string DemandLevel { get; set; }
        public int MaxRiders { get; set; }
        public Guid OrderId { get; set; }
        public double RadiusInKm { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
