/*
 * A decimal rating with the total number of reviews.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardReviews
    {
        public decimal Rating { get; set; }
        public int TotalReviews { get; set; }
    }
}
