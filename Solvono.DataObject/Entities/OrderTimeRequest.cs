/*
 * Records a time request on an order: a Status from GlobalEnums, an ExpiryTime held as a TimeSpan
 * rather than a date, and the time it was created.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class OrderTimeRequest
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Order Order { get; set; }
        public Guid OrderId { get; set; }
        public Status Status { get; set; }
        public TimeSpan ExpiryTime { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
