/*
 * One opening-hours entry: opening and closing times as TimeSpan, an integer timing type, a status
 * flag, a nullable weekday and a nullable specific date.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenTimingsViewModel
    {
        public TimeSpan ClosingTime { get; set; }
        public DayOfWeek? DayOfWeek { get; set; }
        public int KitchenTimingType { get; set; }
        public TimeSpan OpeningTime { get; set; }
        public DateTime? SpecificDate { get; set; }
        public bool Status { get; set; }
    }
}
