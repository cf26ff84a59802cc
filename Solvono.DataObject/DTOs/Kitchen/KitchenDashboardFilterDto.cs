/*
 * Nullable start and end dates for a kitchen dashboard query.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardFilterDto
    {
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
