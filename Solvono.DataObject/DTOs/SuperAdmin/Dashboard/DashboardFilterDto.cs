/*
 * Optional inputs for dashboard queries: a customer or rider id, graph type, week filter, a preset
 * FilterBy period, and an explicit StartDate and EndDate. The choice fields are nullable, so any
 * of them can be left unset. The four Get strings hold day-boundary text, not DateTime values.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardFilterDto
    {
        public Guid? CustomerId { get; set; }
        public Guid? RiderId { get; set; }
        public GlobalEnums.GraphType? GraphType { get; set; }
        public GlobalEnums.EnumWeekFilter? EnumWeekFilter { get; set; }
        public DateTime? EndDate { get; set; }
        public DashboardFilterBy? FilterBy { get; set; }
        public string GetCurrentDayEndOfDay { get; set; }
        public string GetEndOfDay { get; set; }
        public string GetSevenDaysAgoStartOfDay { get; set; }
        public string GetStartOfDay { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
