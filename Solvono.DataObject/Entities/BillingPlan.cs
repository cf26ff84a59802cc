/*
 * Defines a billing plan with name, description, price and a length in whole months, linked to a
 * user id, and holds its feature rows through BillingPlanFeatures.
 */
namespace Solvono.DataObject.Entities
{
    public class BillingPlan
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ICollection<BillingPlanFeatures> BillingPlanFeatures { get; set; }
        public DateTime CreatedAt { get; set; }
        public decimal Price { get; set; }
        public DateTime UpdatedAt { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int DurationInMonths { get; set; }
    }
}
