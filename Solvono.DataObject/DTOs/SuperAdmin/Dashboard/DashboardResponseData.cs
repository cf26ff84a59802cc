/*
 * Dashboard payload with four DashboardMetric values and two ExpandoObject revenue blocks, whose
 * members are added at runtime and not declared.
 */
using System.Dynamic;

namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardResponseData
    {
        public ExpandoObject DashboardRevenueKitchen { get; set; }
        public ExpandoObject DashboardRevenueRider { get; set; }
        public DashboardMetric Profit { get; set; }
        public DashboardMetric TotalCustomers { get; set; }
        public DashboardMetric TotalKitchens { get; set; }
        public DashboardMetric TotalRiders { get; set; }
    }
}
