/*
 * Customer rating summary: the average as a string, plus order and rating counts.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerGeneralRatingViewModel
    {
        public string AverageRating { get; set; }
        public int OrdersCount { get; set; }
        public int RatingCount { get; set; }
    }
}
