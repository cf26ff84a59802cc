/*
 * Overall revenue Total plus a per-date breakdown list; nothing here makes them agree.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardRevenue
    {
        public List<KitchenDashboardDatesRevenue> DatesRevenue { get; set; }
        public decimal Total { get; set; }
    }
}
