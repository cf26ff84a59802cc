/*
 * Turns a dashboard period choice into a UTC date range ending one tick before the next period,
 * for inclusive comparisons. Weeks start Monday; a null or unlisted choice gives the widest range.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;

namespace Solvono.Shared.Helpers.DateFilteration
{
    public static class DateFilteration
    {
        public static (DateTime StartDate, DateTime EndDate) GetFilteredDates(DashboardFilterBy? filterBy)
        {
            var today = DateTime.UtcNow.Date;
            // August: (8 - 1) / 3 * 3 + 1 = 7, so July 1.
            var quarterStart = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
            var monthStart = new DateTime(today.Year, today.Month, 1);
            // Days back to Monday: Sunday (0) gives 6, Wednesday (3) gives 2.
            var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var (start, end) = filterBy switch
            {
                DashboardFilterBy.Today => (today, today.AddDays(1)),
                DashboardFilterBy.Yesterday => (today.AddDays(-1), today),
                DashboardFilterBy.CurrentWeek => (weekStart, today.AddDays(1)),
                DashboardFilterBy.PreviousWeek => (weekStart.AddDays(-7), weekStart),
                DashboardFilterBy.CurrentMonth => (monthStart, today.AddDays(1)),
                DashboardFilterBy.PreviousMonth => (monthStart.AddMonths(-1), monthStart),
                DashboardFilterBy.CurrentQuarter => (quarterStart, today.AddDays(1)),
                DashboardFilterBy.PreviousQuarter => (quarterStart.AddMonths(-3), quarterStart),
                _ => (DateTime.MinValue, DateTime.MaxValue)
            };
            // Today ends at 23:59:59.9999999.
            return (start, end.AddTicks(-1));
        }
    }
}
