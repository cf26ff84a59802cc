namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UpdateKitchenTimingsDto
    {
        public int KitchenTimingType { get; set; }
        public DayOfWeek? DayOfWeek { get; set; }
        public DateTime? SpecificDate { get; set; }
        public TimeSpan OpeningTime { get; set; }
        public TimeSpan ClosingTime { get; set; }
        public bool Status { get; set; }
    }
}
