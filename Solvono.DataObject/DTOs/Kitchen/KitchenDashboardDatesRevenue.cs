namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardDatesRevenue
    {
        public DateTime Date { get; set; }
        public int Total { get; set; }
    }
}
