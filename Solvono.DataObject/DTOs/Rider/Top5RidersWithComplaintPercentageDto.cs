/*
 * Ranking row for a rider with order totals, average order value, rating, review count and
 * complaint count as raw numbers. A ratio such as ComplaintCount 3 over TotalOrders 60, which
 * gives 5 percent, must be worked out by the consumer.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class Top5RidersWithComplaintPercentageDto
    {
        public int ResolvedCount { get; set; }
        public int TotalReviews { get; set; }
        public double Rating { get; set; }
        public string Username { get; set; }
        public decimal AverageOrderValue { get; set; }
        public int TotalOrders { get; set; }
        public int ComplaintCount { get; set; }
        public string ImageUrl { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
