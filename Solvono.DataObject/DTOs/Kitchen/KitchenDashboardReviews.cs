namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardReviews
    {
        public int Rating { get; set; }
        public int TotalReviews { get; set; }
    }
}
