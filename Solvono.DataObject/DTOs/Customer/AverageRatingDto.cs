namespace Solvono.DataObject.DTOs.Customer
{
    public class AverageRatingDto
    {
        public int TotalReviews { get; set; }
        public decimal AverageRating { get; set; }
        public RidersReview RiderReview { get; set; }
    }
}
