/*
 * Two nullable dates, StartDate and EndDate, so either may be omitted.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DatesFilterDto
    {
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
