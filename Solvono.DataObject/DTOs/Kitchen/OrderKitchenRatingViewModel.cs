/*
 * Rating summary for an order's kitchen: a decimal star rating, rating and review totals, a
 * rated-by count, key factors and reviews as strings, and a nested customer rating.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderKitchenRatingViewModel
    {
        public CustomerGeneralRatingViewModel CustomerRating { get; set; }
        public string KeyFactors { get; set; }
        public string Message { get; set; }
        public string OrderReviews { get; set; }
        public int RatedByUsers { get; set; }
        public decimal StarRating { get; set; }
        public int TotalRatings { get; set; }
        public int TotalReviews { get; set; }
    }
}
