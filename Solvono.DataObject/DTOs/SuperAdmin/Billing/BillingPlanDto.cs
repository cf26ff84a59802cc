namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class BillingPlanDto
    {
        public List<string> Features { get; set; }
    }
}
