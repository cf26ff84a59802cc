/*
 * Logs one change in a rider's online state, with the new IsOnline value and when it changed.
 */
namespace Solvono.DataObject.Entities
{
    public class RiderAvailabilityLog
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool IsOnline { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public DateTime StatusChangedAt { get; set; }
    }
}
