/*
 * Prices delivery for a distance band From to To, optionally scoped to a geofence through the
 * nullable GeofenceId, with an active flag and a CreatedBy id.
 */
namespace Solvono.DataObject.Entities
{
    public class DeliveryDistanceCharge
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public Guid CreatedBy { get; set; }
        public decimal From { get; set; }
        public Geofence Geofence { get; set; }
        public Guid? GeofenceId { get; set; }
        public bool IsActive { get; set; }
        public decimal Price { get; set; }
        public decimal To { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
