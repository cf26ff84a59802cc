/*
 * Stores a Rating enum value linking one rider and one customer, optionally tied to an order
 * through the nullable OrderId, with a UTC creation time stamped at construction.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class RiderCustomerReview
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public Rating Rating { get; set; }
    }
}
