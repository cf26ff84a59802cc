/*
 * Holds one feature line of text for a billing plan, linked back by BillingPlanId, with its own
 * created and updated times.
 */
namespace Solvono.DataObject.Entities
{
    public class BillingPlanFeatures
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public BillingPlan BillingPlan { get; set; }
        public Guid BillingPlanId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Feature { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
