/*
 * Holds one OpeningTime to ClosingTime window for a kitchen, with a nullable DayOfWeek, a nullable
 * SpecificDate, an int KitchenTimingType and a boolean Status.
 */
namespace Solvono.DataObject.Entities
{
    public class KitchenTiming
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public DateTime? SpecificDate { get; set; }
        public int KitchenTimingType { get; set; }
        public TimeSpan OpeningTime { get; set; }
        public TimeSpan ClosingTime { get; set; }
        public DayOfWeek? DayOfWeek { get; set; }
        public bool Status { get; set; }
    }
}
