/*
 * Groups the order counts and revenue objects into one dashboard result.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardViewModel
    {
        public KitchenDashboardOrderCounts OrderCounts { get; set; }
        public KitchenDashboardRevenue Revenue { get; set; }
    }
}
