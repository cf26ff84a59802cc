/*
 * Links one customer to one promotion, holding both ids and the matching references.
 */
namespace Solvono.DataObject.Entities
{
    public class ClaimedPromotions
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Promotion Promotion { get; set; }
        public Guid PromotionId { get; set; }
    }
}
