/*
 * Revenue total for one date, with the date kept as a string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardDatesRevenue
    {
        public string Date { get; set; }
        public decimal Total { get; set; }
    }
}
