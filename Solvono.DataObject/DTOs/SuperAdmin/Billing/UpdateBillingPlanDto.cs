/*
 * Edit request for a plan chosen by Id; Features is a list of plain strings, unlike the entries
 * with Ids in BillingPlanViewModel.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class UpdateBillingPlanDto
    {
        public int DurationInMonths { get; set; }
        public decimal Price { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<string> Features { get; set; }
        public Guid Id { get; set; }
    }
}
