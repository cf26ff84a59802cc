/*
 * Builds revenue chart data from wallet transactions joined to their orders, grouped by day, week
 * or month over a chosen period. GetFinancialChart takes the period either from an explicit start
 * date and optional end date, which wins when present, or from a named relative filter worked out
 * from the current UTC time. The shared join query is narrowed to the period and grouped. Its
 * totals are then laid over a full list of buckets, so periods without transactions still appear
 * with a zero total. The result is an ExpandoObject whose data member is either a list of label
 * and total pairs or a dictionary from label to total, depending on the bucket size.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.DTOs;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Returns an ExpandoObject with no data member when neither StartDate nor FilterBy is set,
        /// or when FilterBy is not one of the handled values, so callers must check for the member
        /// before reading it.
        /// </summary>
        public async Task<ExpandoObject> GetFinancialChart(DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            dynamic data = new ExpandoObject();

            var now = DateTime.UtcNow;

            // The inner join keeps only transactions whose OrderId matches an order. AsNoTracking
            // is used because the rows are only read, never updated.
            var query = _context.WalletTransactions.AsNoTracking()
                .Join(
                    _context.Orders.AsNoTracking(),
                    wt => wt.OrderId,
                    o => o.Id,
                    (wt, o) => new
                    {
                        o.KitchenId,
                        wt.TransactionDate,
                        wt.Amount
                    }
                );

            if (dto.StartDate != null)
            {
                var currentStartDate = dto.StartDate.Value.Date;
                // Both ends are cut to midnight so the range covers whole days inclusively. A
                // missing EndDate defaults to today in UTC.
                var currentEndDate = (dto.EndDate ?? now).Date;

                // The day count includes both ends: 1 March to 31 March gives 30 + 1 = 31 days,
                // which still takes the daily branch.
                var numberOfDays = (int)(currentEndDate - currentStartDate).TotalDays + 1;

                query = query.Where(x => x.TransactionDate.Date >= currentStartDate && x.TransactionDate.Date <= currentEndDate);

                if (numberOfDays <= 31)
                {
                    // Grouping and summing run in the database. The per-date sums are then matched
                    // in memory against every day of the range.
                    var revenueData = await query
                                        .GroupBy(x => x.TransactionDate.Date)
                                        .Select(g => new
                                        {
                                            Date = g.Key,
                                            TotalRevenue = g.Sum(x => x.Amount)
                                        })
                                        .ToListAsync(cancellationToken);

                    // Listing every day of the range lets days without transactions show a total
                    // of zero. Labels use the "MMM dd" pattern of the current culture.
                    var dateRange = Enumerable.Range(0, numberOfDays)
                        .Select(i => currentStartDate.AddDays(i));

                    data.data = dateRange.Select(d => new
                    {
                        Label = d.ToString("MMM dd"),
                        Total = revenueData.FirstOrDefault(x => x.Date == d)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else
                {
                    // AsEnumerable pulls the filtered rows into memory before grouping, so the
                    // week index is computed on the client. Week 1 covers the start date through
                    // start + 6, and a transaction 44 days after the start falls in week 44 / 7 +
                    // 1 = 7.
                    var revenueData = query.AsEnumerable()
                        .GroupBy(x => (x.TransactionDate.Date - currentStartDate).Days / 7 + 1)
                        .Select(g => new
                        {
                            WeekNumber = g.Key,
                            TotalRevenue = g.Sum(x => x.Amount)
                        })
                        .ToList();

                    // Dividing the day count by seven and rounding up gives the number of weeks:
                    // 45 days give (45 + 6) / 7 = 7, so a partial final week still gets a bucket.
                    int totalWeek = (numberOfDays + 6) / 7;

                    data.data = Enumerable.Range(1, totalWeek)
                            .ToDictionary(
                                week => $"Week {week}",
                                week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0.0M
                            );
                }
            }
            else if (dto.FilterBy != null)
            {
                DateTime currentStartDate;
                DateTime currentEndDate;

                if (dto.FilterBy == DashboardFilterBy.Today)
                {
                    currentStartDate = now.Date;
                    currentEndDate = now.Date;
                }
                else if (dto.FilterBy == DashboardFilterBy.Yesterday)
                {
                    currentStartDate = now.Date.AddDays(-1);
                    currentEndDate = now.Date.AddDays(-1);
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentWeek)
                {
                    // DayOfWeek numbers Sunday as 0, so ((int)DayOfWeek + 6) % 7 counts the days
                    // since Monday. On a Wednesday it is (3 + 6) % 7 = 2, and on a Sunday it is 6,
                    // so weeks run from Monday to Sunday.
                    currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date;
                    currentEndDate = currentStartDate.AddDays(6).Date;
                }
                else if (dto.FilterBy == DashboardFilterBy.LastWeek)
                {
                    // Takes the same Monday start and moves it back seven days, giving the
                    // previous Monday to Sunday.
                    currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7) - 7).Date;
                    currentEndDate = currentStartDate.AddDays(6).Date;
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentMonth)
                {
                    currentStartDate = new DateTime(now.Year, now.Month, 1);
                    // Taking the first of the next month and subtracting one day gives the last
                    // day of the month, so February 2024 ends on the 29th.
                    currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                }
                else if (dto.FilterBy == DashboardFilterBy.LastMonth)
                {
                    currentStartDate = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
                    currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentQuarter)
                {
                    // Month 8 gives (8 - 1) / 3 + 1 = 3, so the quarter starts in month (3 - 1) *
                    // 3 + 1 = 7.
                    int quarter = (now.Month - 1) / 3 + 1;
                    currentStartDate = new DateTime(now.Year, ((quarter - 1) * 3) + 1, 1);
                    currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                }
                else if (dto.FilterBy == DashboardFilterBy.LastQuarter)
                {
                    // This zero-based index of the current quarter equals the one-based number of
                    // the previous quarter. The exception is the first quarter, where the index is
                    // 0 and the previous quarter is October to December of last year. In May the
                    // index is 1, so the range is January to March.
                    int currentQuarter = (now.Month - 1) / 3;

                    if (currentQuarter == 0)
                    {
                        currentStartDate = new DateTime(now.Year - 1, 10, 1);
                        currentEndDate = new DateTime(now.Year - 1, 12, 31);
                    }
                    else
                    {
                        currentStartDate = new DateTime(now.Year, ((currentQuarter - 1) * 3) + 1, 1);
                        currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                    }
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentYear)
                {
                    currentStartDate = new DateTime(now.Year, 1, 1);
                    currentEndDate = new DateTime(now.Year, 12, 31);
                }
                else
                {
                    // A filter value with no range defined here returns the object without a data
                    // member.
                    return data;
                }

                // Applies the same inclusive whole-day filter as the explicit-range branch, before
                // any grouping.
                query = query.Where(x => x.TransactionDate.Date >= currentStartDate && x.TransactionDate.Date <= currentEndDate);

                // Ranges of one or seven days are shown per day, in the same list shape as the
                // explicit daily branch.
                if (dto.FilterBy == DashboardFilterBy.Today || dto.FilterBy == DashboardFilterBy.Yesterday || dto.FilterBy == DashboardFilterBy.CurrentWeek || dto.FilterBy == DashboardFilterBy.LastWeek)
                {

                    var revenueData = await query
                                        .GroupBy(x => x.TransactionDate.Date)
                                        .Select(g => new
                                        {
                                            Date = g.Key,
                                            TotalRevenue = g.Sum(x => x.Amount)
                                        })
                                        .ToListAsync(cancellationToken);

                    var dateRange = Enumerable.Range(0, (int)(currentEndDate - currentStartDate).TotalDays + 1)
                        .Select(i => currentStartDate.AddDays(i));

                    data.data = dateRange.Select(d => new
                    {
                        Label = d.ToString("MMM dd"),
                        Total = revenueData.FirstOrDefault(x => x.Date == d)?.TotalRevenue ?? 0
                    }).ToList();

                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentMonth || dto.FilterBy == DashboardFilterBy.LastMonth)
                {
                    // Weeks here are fixed seven-day slices of the calendar month, not
                    // Monday-based weeks: day 29 gives (29 - 1) / 7 + 1 = 5.
                    var revenueData = await query
                                        .GroupBy(x => (x.TransactionDate.Day - 1) / 7 + 1)
                                        .Select(g => new
                                        {
                                            WeekNumber = g.Key,
                                            TotalRevenue = g.Sum(x => x.Amount)
                                        })
                                        .ToListAsync(cancellationToken);

                    // The last day of the month sets the number of buckets: a 28-day month gives 4
                    // weeks, and a 30- or 31-day month gives 5.
                    int totalWeek = (currentEndDate.Day + 6) / 7;

                    data.data = Enumerable.Range(1, totalWeek)
                            .ToDictionary(
                                week => $"Week {week}",
                                week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0.0M
                            );
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentQuarter || dto.FilterBy == DashboardFilterBy.LastQuarter)
                {
                    // Grouping by month number alone is enough because the whole range lies within
                    // one quarter of one year.
                    var revenueData = await query
                                        .GroupBy(x => x.TransactionDate.Month)
                                        .Select(g => new
                                        {
                                            Month = g.Key,
                                            TotalRevenue = g.Sum(x => x.Amount)
                                        })
                                        .ToListAsync(cancellationToken);

                    // Builds three consecutive month numbers from the quarter's first month. Each
                    // is keyed by its full month name in the current culture, so the labels change
                    // with the thread culture.
                    data.data = Enumerable.Range(currentStartDate.Month, 3)
                           .ToDictionary(
                               key => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(key),
                               x => revenueData.FirstOrDefault(r => r.Month == x)?.TotalRevenue ?? 0
                           );
                }
                else if (dto.FilterBy == DashboardFilterBy.CurrentYear)
                {
                    var revenueData = await query
                                        .GroupBy(x => x.TransactionDate.Month)
                                        .Select(g => new
                                        {
                                            Month = g.Key,
                                            TotalRevenue = g.Sum(x => x.Amount)
                                        })
                                        .ToListAsync(cancellationToken);

                    // All twelve months are listed, so months without transactions report zero.
                    data.data = Enumerable.Range(1, 12)
                           .ToDictionary(
                               key => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(key),
                               x => revenueData.FirstOrDefault(r => r.Month == x)?.TotalRevenue ?? 0
                           );
                }
            }

            return data;
        }
    }
}
