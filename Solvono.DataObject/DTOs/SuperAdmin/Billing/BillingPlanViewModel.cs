/*
 * A billing plan with a price, a length in whole months, an owner UserId and a list of feature
 * entries that each carry their own Id.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class BillingPlanViewModel
    {
        public string Description { get; set; }
        public int DurationInMonths { get; set; }
        public List<BillingPlansFeatures> Features { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public Guid UserId { get; set; }
    }
}
