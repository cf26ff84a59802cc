namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class BillingPlanDto
    {
        public string Features { get; set; }
    }
}
