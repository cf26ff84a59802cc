namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class UpdateBillingPlanDto
    {
        public List<string> Features { get; set; }
        public Guid Id { get; set; }
    }
}
