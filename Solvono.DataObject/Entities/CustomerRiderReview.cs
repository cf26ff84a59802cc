/*
 * Records a customer's review of a rider, with an optional order link, a comment and a value from
 * the Rating enum rather than a number.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class CustomerRiderReview
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// No default, so it reads DateTime.MinValue until set.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public Rating Rating { get; set; }
        public string Comment { get; set; }
    }
}
