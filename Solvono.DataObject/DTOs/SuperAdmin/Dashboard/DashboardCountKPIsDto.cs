/*
 * Counts of active customers, kitchens and riders as ints, plus a decimal Profit.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardCountKPIsDto
    {
        public int ActiveCustomers { get; set; }
        public int ActiveKitchens { get; set; }
        public int ActiveRiders { get; set; }
        public decimal Profit { get; set; }
    }
}
