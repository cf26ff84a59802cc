/*
 * Computes a rider's worked minutes from availability status-change logs and returns paged rider
 * documents and notifications. Both graph methods load the logs for the rider whose UserId
 * matches, limited to a date range and grouped per calendar day. Each day's ordered online/offline
 * entries go through CalculateTotalMinutesForDate, are truncated to two decimals, and every day in
 * the range without logs is reported as zero. GetWorkGraphAsync derives the range from the current
 * UTC date and a period filter, and rolls month and year results up into week or month buckets;
 * GetWorkGraphAsync1 takes explicit dates. The two paged queries apply the caller's filter and
 * optional ordering, project to view models, take one page, then count every match in a second
 * query.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.InteropServices.JavaScript;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        #region Fields
        /// <summary>
        /// The same context instance that is passed to the generic base repository, so queries here
        /// and in the base share one unit of work.
        /// </summary>
        private readonly ApplicationDbContext _context;

        /// <summary>
        /// Used only to turn each stored document image value into the string returned in
        /// DocumentViewModel.Image.
        /// </summary>
        private readonly IObjectStorageService _objectStorageService;

        private readonly ITimeZoneHelper _timeZoneHelper;
        #endregion Fields

        #region Constructor

        public RiderRepository(ApplicationDbContext context, IObjectStorageService objectStorageService, ITimeZoneHelper timeZoneHelper) : base(context)
        {
            _context = context;
            _objectStorageService = objectStorageService;
            _timeZoneHelper = timeZoneHelper;
        }


        #endregion Constructor

        /// <summary>
        /// The shape of response.data depends on the filter: Day and Week give a list of per-day
        /// WorkGraphViewModel items, Month gives a dictionary keyed week1 to week5, and Year gives
        /// a dictionary keyed by lower-case month name. Dates come from DateTime.UtcNow, so period
        /// boundaries follow UTC days.
        /// </summary>
        public async Task<ExpandoObject> GetWorkGraphAsync(Guid userId, TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default)
        {
            dynamic response = new ExpandoObject();
            DateTime now = DateTime.UtcNow;

            // Determine the date range based on the time period filter
            DateTime currentStartDate = DateTime.MinValue;
            // Both bounds are inclusive whole dates; the day count used later is (end - start)
            // days plus one.
            DateTime currentEndDate = DateTime.MinValue;

            switch (timePeriodFilter)
            {
                case TimePeriodFilter.Day:
                    currentStartDate = now.Date;
                    currentEndDate = now.Date;
                    break;
                case TimePeriodFilter.Week:
                    // DayOfWeek numbers Sunday as 0, so adding 6 modulo 7 gives the days since
                    // Monday: on a Wednesday (3) it steps back 2 days, and on a Sunday (0) it
                    // steps back 6.
                    currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date; // Monday as the first day of the week
                    currentEndDate = currentStartDate.AddDays(6).Date; // Sunday as the last day of the week
                    break;
                case TimePeriodFilter.Month:
                    currentStartDate = new DateTime(now.Year, now.Month, 1);
                    // Going to the first of the next month and back one day gives the real last
                    // day, e.g. 29 February in a leap year.
                    currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                    break;
                case TimePeriodFilter.Year:
                    currentStartDate = new DateTime(now.Year, 1, 1);
                    currentEndDate = new DateTime(now.Year, 12, 31);
                    break;
                default:
                    // Unknown filter values return the ExpandoObject with no data member set at
                    // all.
                    return response; // Invalid filter, return empty response
            }

            // Filtering and grouping on StatusChangedAt.Date keeps whole days; each group's logs
            // are sorted by time because CalculateTotalMinutesForDate pairs entries in list order.
            var rider_paymentLogs = await _context.RiderAvailabilityLogs
                .AsNoTracking()
                .Where(o => o.Rider.UserId == userId && o.StatusChangedAt.Date >= currentStartDate && o.StatusChangedAt.Date <= currentEndDate)
                .GroupBy(o => o.StatusChangedAt.Date)
                .Select(g => new CalculateWorkGraphViewModel
                {
                    Date = g.Key,
                    Logs = g.Select(l => new LogsCalculateWorkGraphViewModel { StatusChangedAt = l.StatusChangedAt, IsOnline = l.IsOnline }).OrderBy(o => o.StatusChangedAt).ToList()
                })
                .ToListAsync(cancellationToken);

            // Multiplying by 100, truncating and dividing cuts to two decimals without rounding:
            // 123.456 becomes 12345.6, then 12345, then 123.45. Dictionary keys are dates so
            // missing days can be filled with zero below.
            var workDateMinutes = rider_paymentLogs
                .ToDictionary(g => g.Date, g => Math.Truncate(CalculateTotalMinutesForDate(g.Logs, g.Date) * 100) / 100);
            // Generate the full range of dates based on the filter
            var allDates = Enumerable.Range(0, (int)(currentEndDate - currentStartDate).TotalDays + 1)
                                    .Select(days => currentStartDate.AddDays(days).Date) // Use AddDays to simplify date calculation
                                    .ToList();

            // Process based on the time period filter
            if (timePeriodFilter == TimePeriodFilter.Day)
            {
                // Daily data
                response.data = allDates
                    .Select(date => new WorkGraphViewModel
                    {
                        Date = date.ToString("MM-dd-yyyy"),
                        TotalMinutes = workDateMinutes.ContainsKey(date) ? workDateMinutes[date] : 0
                    })
                    .ToList();
            }
            else if (timePeriodFilter == TimePeriodFilter.Week)
            {
                // Daily data
                response.data = allDates
                    .Select(date => new WorkGraphViewModel
                    {
                        Date = date.ToString("MM-dd-yyyy"),
                        TotalMinutes = workDateMinutes.ContainsKey(date) ? workDateMinutes[date] : 0
                    })
                    .ToList();
            }
            else if (timePeriodFilter == TimePeriodFilter.Month)
            {
                // Weekly data for the month
                // Group workDateMinutes by weeks
                var ordersData = Enumerable.Range(0, (int)(currentEndDate - currentStartDate).TotalDays + 1)
                    .AsParallel()
                    .Select(day => currentStartDate.AddDays(day)) // Generate all dates
                    .GroupBy(date => ((date.Day - 1) / 7) + 1) // Group into weeks
                    .Select(g => new
                    {
                        WeekNumber = g.Key,
                        TotalMinutes = g.Sum(date => workDateMinutes.TryGetValue(date, out var totalMinutes) ? totalMinutes : 0)
                    })
                    .ToDictionary(g => g.WeekNumber, g => g.TotalMinutes);

                // Initialize all weeks (1 to 5) with 0
                response.data = Enumerable.Range(1, 5)
                    .ToDictionary(week => $"week{week}",
                                    week => ordersData.TryGetValue(week, out var totalMinutes) ? totalMinutes : 0);
            }
            else if (timePeriodFilter == TimePeriodFilter.Year)
            {
                // Monthly data for the year
                var ordersData = Enumerable.Range(0, (int)(currentEndDate - currentStartDate).TotalDays + 1)
                    .AsParallel()
                    .Select(day => currentStartDate.AddDays(day)) // Generate all dates for the period
                    .GroupBy(date => date.Month) // Group by month
                    .Select(g => new
                    {
                        Month = g.Key,
                        TotalMinutes = g.Sum(date => workDateMinutes.TryGetValue(date, out var totalMinutes) ? totalMinutes : 0)
                    })
                    .ToDictionary(g => g.Month, g => g.TotalMinutes);

                // Initialize all months (1 to 12) with 0
                response.data = Enumerable.Range(1, 12)
                    .ToDictionary(month => new DateTime(now.Year, month, 1).ToString("MMMM").ToLower(),
                                    month => ordersData.TryGetValue(month, out var totalMinutes) ? totalMinutes : 0);
                // For Year, every date of the year is bucketed by Month and summed, and all twelve
                // months are present even when zero. Keys use "MMMM" with the current culture,
                // lower-cased, so under an English culture the first key is january.
                return response;
            }

            // For Month, a date falls into week ((Day - 1) / 7) + 1, so days 1-7 are week1 and
            // days 29-31 are week5; a 28-day February leaves week5 at zero because all five keys
            // are always created. Summing through a parallel query is fine because results end up
            // in a dictionary where order does not matter.
            return response;

        }


        /// <summary>
        /// StartDate and EndDate are read through .Value, so both must be set, or Nullable throws
        /// InvalidOperationException. An EndDate earlier than StartDate makes the count negative
        /// and Enumerable.Range throws ArgumentOutOfRangeException. Returns one WorkGraphViewModel
        /// per day, using the same per-day logic as the Day and Week branches of GetWorkGraphAsync.
        /// </summary>
        public async Task<List<WorkGraphViewModel>> GetWorkGraphAsync1(Guid UserId, DatesFilterDto datesFilterDto, CancellationToken cancellationToken = default)
        {
            // Generate all dates between StartDate and EndDate
            var allDates = Enumerable.Range(0, (int)(datesFilterDto.EndDate.Value.Date - datesFilterDto.StartDate.Value.Date).TotalDays + 1)
                .Select(days => datesFilterDto.StartDate.Value.Date.AddDays(days))
                .ToList();

            // Get Logs by grouping by date (returns List)
            var rider_paymentLogs = await _context.RiderAvailabilityLogs
                .AsNoTracking()
                .Include(u => u.Rider)
                .Where(o => o.Rider.UserId == UserId && o.StatusChangedAt.Date >= datesFilterDto.StartDate.Value.Date && o.StatusChangedAt.Date <= datesFilterDto.EndDate.Value.Date) // Filter by date range
                .OrderBy(o => o.StatusChangedAt)
                .GroupBy(o => o.StatusChangedAt.Date)
                .Select(g => new CalculateWorkGraphViewModel
                {
                    Date = g.Key,
                    Logs = g.Select(l => new LogsCalculateWorkGraphViewModel { StatusChangedAt = l.StatusChangedAt, IsOnline = l.IsOnline }).OrderBy(o => o.StatusChangedAt).ToList()
                })
                .ToListAsync(cancellationToken);

            // Convert to dictionary after data is fetched (LINQ to Entities is complete)
            var workDateMinutes = rider_paymentLogs.ToDictionary(g => g.Date, g => Math.Truncate(CalculateTotalMinutesForDate(g.Logs, g.Date) * 100) / 100);

            // Fill missing dates with 0 minutes
            return allDates
                .Select(date => new WorkGraphViewModel
                {
                    Date = date.ToString("MM-dd-yyyy"),
                    TotalMinutes = (workDateMinutes.ContainsKey(date) ? workDateMinutes[date] : 0)
                })
                .ToList();
        }
        /// <summary>
        /// Adds up the time between each online entry and the next offline entry after it. Example
        /// for a past date: online 09:00, offline 11:30, online 13:00 with no later offline gives
        /// 150 + 660 (13:00 to midnight) = 810 minutes. A session that crosses midnight counts up
        /// to midnight on its start day only, because the next day's leading offline entry is
        /// dropped.
        /// </summary>
        private double CalculateTotalMinutesForDate(List<LogsCalculateWorkGraphViewModel> logs, DateTime date)
        {
            double totalMinutes = 0;

            // The list is copied so that removing the first entry does not change the caller's
            // list.
            var batchRidersLog = logs.ToList();

            // An offline entry at the start has no online entry before it on this day, so it
            // cannot close a session and is discarded.
            if (batchRidersLog.Count > 0 && !batchRidersLog[0].IsOnline)
            {
                batchRidersLog.RemoveAt(0);
            }

            // Offline entries that are not reached as a session end are skipped, and repeated
            // online entries before an offline one are covered by the first of them.
            for (int i = 0; i < batchRidersLog.Count; i++)
            {
                var log = batchRidersLog[i];

                if (log.IsOnline)
                {
                    // Despite its name, this finds the first offline entry after the current
                    // online one, which closes the session.
                    var nextOnlineLog = batchRidersLog.Skip(i + 1).FirstOrDefault(log => !log.IsOnline);
                    if (nextOnlineLog != null)
                    {
                        totalMinutes += (nextOnlineLog.StatusChangedAt - log.StatusChangedAt).TotalMinutes;
                        // Moves the index onto the closing offline entry; the loop's i++ then
                        // resumes at the entry after it.
                        i = batchRidersLog.IndexOf(nextOnlineLog);
                    }
                    else
                    {
                        // With no closing entry, a session still open on today's UTC date counts
                        // up to the current moment.
                        var currentDate = DateTime.UtcNow.Date;
                        if (currentDate == log.StatusChangedAt.Date)
                        {
                            totalMinutes += (DateTime.UtcNow - log.StatusChangedAt).TotalMinutes;
                            break;
                        }

                        // For an earlier day, an open session counts up to midnight at the end of
                        // the date being calculated.
                        totalMinutes += (date.Date.AddDays(1) - log.StatusChangedAt).TotalMinutes;
                        break;
                    }
                }
            }

            // Zero when the list is empty or holds no online entry.
            return totalMinutes;
        }


        /// <summary>
        /// The filter is always applied through Where, and ordering only when orderBy is given.
        /// Pages are 1-based: PageNumber 3 with PageSize 10 skips 20 rows and takes 10. The
        /// returned count is taken from the filtered query before projection and paging, so it
        /// covers all matches, not just the page.
        /// </summary>
        public async Task<(List<DocumentViewModel>, int)> GetRiderDocumentsAsync(
    Expression<Func<RiderDocuments, bool>> queryFilter,
    Func<IQueryable<RiderDocuments>, IOrderedQueryable<RiderDocuments>> orderBy,
    PaginationFilter validFilter,
    bool asNoTracking = true,
    CancellationToken cancellationToken = default)
        {
            // Image is built by calling the object storage service with the stored value and 30,
            // and a null result becomes an empty string.
            var query = _context.RiderDocuments.AsQueryable(); // Base query

            // Apply filter if provided
            query = query.Where(queryFilter);

            // Apply sorting if provided
            if (orderBy != null)
                query = orderBy(query);

            // Select only the required columns in the database query
            var selectedQuery = query.Select(u => new DocumentViewModel
            {
                ReferenceId = u.Id,
                Id = u.Id,
                Title = u.Title,
                Image = _objectStorageService.GetObject(u.Image, 30) ?? "",
                CreatedAt = u.CreatedAt,
            });

            // Apply pagination
            var paginatedList = await selectedQuery
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // Get total record count
            int totalRecords = await query.CountAsync(cancellationToken);

            // The tuple holds the page of documents first and the total number of matching records
            // second.
            return (paginatedList, totalRecords);
        }

        /// <summary>
        /// Follows the same filter, order, project, page and count sequence as
        /// GetRiderDocumentsAsync, for rider notifications.
        /// </summary>
        public async Task<(List<RiderNotificationsViewModel>, int)> GetNotificationsAsync(
            Expression<Func<AppRiderNotification, bool>> queryFilter,
            Func<IQueryable<AppRiderNotification>, IOrderedQueryable<AppRiderNotification>> orderBy,
            PaginationFilter validFilter,
            bool asNoTracking = true,
            CancellationToken cancellationToken = default)
        {
            var query = _context.AppRiderNotifications.AsNoTracking().AsQueryable();

            query = query.Where(queryFilter);

            if (orderBy != null)
                query = orderBy(query);

            // Body in the view model is filled from the entity's Details column.
            var selectedQuery = query.Select(u => new RiderNotificationsViewModel
            {
                Id = u.Id,
                Title = u.Title,
                Body = u.Details,
                CreatedAt = u.CreatedAt
            });

            // Same 1-based paging: (PageNumber - 1) * PageSize rows are skipped before PageSize
            // rows are taken.
            var paginatedList = await selectedQuery
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize).ToListAsync();

            // Counting runs on the filtered query before projection and paging, so it gives the
            // full number of matching notifications.
            int totalRecords = await query.CountAsync(cancellationToken);

            return (paginatedList, totalRecords);
        }
    }
}
