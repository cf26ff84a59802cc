/*
 * One plan feature: its text in Features and its Guid Id.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class BillingPlansFeatures
    {
        public string Features { get; set; }
        public Guid Id { get; set; }
    }
}
