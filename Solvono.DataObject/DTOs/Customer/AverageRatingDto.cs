/*
 * Rating summary: a decimal average, the review count and the reviewed rider.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class AverageRatingDto
    {
        public decimal AverageRating { get; set; }
        public int TotalReviews { get; set; }
        public RidersReview RiderReview { get; set; }
    }
}
