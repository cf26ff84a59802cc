namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenTimingsViewModel
    {
        public DateTime ClosingTime { get; set; }
        public string DayOfWeek { get; set; }
        public string KitchenTimingType { get; set; }
        public DateTime OpeningTime { get; set; }
        public DateTime SpecificDate { get; set; }
        public string Status { get; set; }
    }
}
