/*
 * Per-day rating figure: day name, integer average and a rating count string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DailyRatingDto
    {
        public int AverageRatting { get; set; }
        public string DayName { get; set; }
        public string NoOfRating { get; set; }
    }
}
