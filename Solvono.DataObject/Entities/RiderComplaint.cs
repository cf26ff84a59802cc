/*
 * Records a complaint from a customer about a rider, with its creation time and a
 * Complaints_Status from GlobalEnums.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class RiderComplaint
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public DateTime CreatedAt { get; set; }
        public Complaints_Status Status { get; set; }
    }
}
