namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    /// <summary>
    /// Rating row that holds a DayOfWeek together with the strings Day, DayName, DayNumber and
    /// Daily. Rating, Ratings and AverageRating are separate decimals, and none is worked out from
    /// another here.
    /// </summary>
    public class DayWiseAverageRatingDto
    {
        public decimal Rating { get; set; }
        public string KitchenName { get; set; }
        public decimal Ratings { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
        public decimal AverageRating { get; set; }
        public string Daily { get; set; }
        public string Day { get; set; }
        public string DayName { get; set; }
        public string DayNumber { get; set; }
        public int TotalReviews { get; set; }
    }
}
