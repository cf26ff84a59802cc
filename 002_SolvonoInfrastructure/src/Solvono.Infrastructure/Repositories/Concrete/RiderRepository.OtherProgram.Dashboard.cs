/*
 * Builds rider revenue chart data for a dashboard. Wallet transactions are joined to orders that
 * have a rider. The result is cut to a date range, taken either from an explicit start/end date or
 * from a preset filter. Amounts are then summed per day, per week or per month. Every bucket in
 * the range is emitted, with zero where nothing matched. The result is an ExpandoObject whose
 * single data member holds either a list of dated rows or a label-to-sum dictionary; it is left
 * empty when no range can be chosen.
 */
using Solvono.DataObject.Context;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using Solvono.Shared.DTOs.Dashboard;
using Solvono.Shared.Enums;
using System.Linq;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<ExpandoObject> GetDashboardAsync(DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            // All preset ranges and the default end date come from the UTC calendar date, so day
            // boundaries are UTC midnight.
            var now = DateTime.UtcNow;
            dynamic data = new ExpandoObject();

            // Both sources are read without change tracking because the method only reads and
            // aggregates.
            var walletTransactionsQuery = _context.WalletTransactions.AsNoTracking();
            var ordersQuery = _context.Orders.AsNoTracking();

            // The inner join drops transactions whose OrderId matches no order. Sums are taken
            // over all riders together, not per rider.
            var revenueQuery = walletTransactionsQuery
                .Join(ordersQuery, wt => wt.OrderId, o => o.Id, (wt, o) => new { wt, o })
                .Where(h => h.o.RiderId != null)
                .Select(x => new { x.o.RiderId, x.wt.TransactionDate, x.wt.Amount });

            // REQUIREMENT: If custom date range is provided, override
            DateTime currentStartDate;
            DateTime currentEndDate;

            // A supplied StartDate takes precedence, and FilterBy is then ignored.
            if (dto.StartDate.HasValue)
            {
                // Time parts are dropped so both ends are inclusive whole days; a missing EndDate
                // means today.
                currentStartDate = dto.StartDate.Value.Date;
                currentEndDate = dto.EndDate?.Date ?? now.Date;

                // This is an inclusive day count, e.g. 1 to 31 March gives 30 + 1 = 31.
                var length = (currentEndDate - currentStartDate).Days + 1;

                revenueQuery = revenueQuery.Where(x =>
                    x.TransactionDate.Date >= currentStartDate &&
                    x.TransactionDate.Date <= currentEndDate);

                // Ranges of up to 31 days get one bucket per day; longer ranges are bucketed by
                // week.
                if (length <= 31)
                {
                    // Grouping by date and summing run in the database.
                    var revenueData = await revenueQuery
                        .GroupBy(x => x.TransactionDate.Date)
                        .Select(g => new { Date = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    // Every day in the range is listed so days without transactions still appear,
                    // with 0.
                    var dates = Enumerable.Range(0, length)
                        .Select(d => currentStartDate.AddDays(d))
                        .ToList();

                    data.data = dates.Select(d => new
                    {
                        Date = d.ToString("yyyy-MM-dd"),
                        TotalRevenue = revenueData.FirstOrDefault(r => r.Date == d)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else
                {
                    // AsEnumerable moves grouping into memory, after all filtered rows are loaded.
                    // Weeks count from the start date, not calendar weeks: with start 1 Jan, a 15
                    // Jan transaction gets 14 / 7 + 1 = 3.
                    var revenueData = revenueQuery
                        .AsEnumerable()
                        .GroupBy(x => (x.TransactionDate.Date - currentStartDate).Days / 7 + 1)
                        .Select(g => new { WeekNumber = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToList();

                    // This is the ceiling of length / 7. For example, 45 days gives (45 + 6) / 7 =
                    // 7 weeks, the last one partial.
                    var weekCount = (length + 6) / 7;

                    // Keys run "Week 1" to "Week N", with 0m for weeks without transactions.
                    data.data = Enumerable.Range(1, weekCount).ToDictionary(
                        week => $"Week {week}",
                        week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0m
                    );
                }
            }
            else
            {
                // Without a custom start date a preset is required; a null filter returns the
                // empty object.
                if (dto.FilterBy != null)
                {
                    switch (dto.FilterBy)
                    {
                        case DashboardFilterBy.Today:
                            currentStartDate = now.Date;
                            currentEndDate = now.Date;
                            break;
                        case DashboardFilterBy.Yesterday:
                            currentStartDate = now.Date.AddDays(-1);
                            currentEndDate = now.Date.AddDays(-1);
                            break;
                        case DashboardFilterBy.ThisWeek:
                            // Weeks start on Monday. Sunday (0) gives (0 + 6) % 7 = 6 days back,
                            // and Wednesday (3) gives 2 days back.
                            currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date;
                            currentEndDate = currentStartDate.AddDays(6).Date;
                            break;
                        case DashboardFilterBy.LastWeek:
                            // This is the same Monday-based week, shifted seven days earlier.
                            currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7) - 7).Date;
                            currentEndDate = currentStartDate.AddDays(6).Date;
                            break;
                        case DashboardFilterBy.ThisMonth:
                            currentStartDate = new DateTime(now.Year, now.Month, 1);
                            // One month ahead minus one day gives the last day, e.g. 1 Feb 2024
                            // gives 29 Feb.
                            currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                            break;
                        case DashboardFilterBy.LastMonth:
                            // AddMonths(-1) handles January by rolling to December of the previous
                            // year.
                            currentStartDate = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
                            currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                            break;
                        case DashboardFilterBy.ThirdQuarter:
                            // This branch yields the current calendar quarter: August gives q = 3,
                            // so 1 July to 30 September.
                            var q = (now.Month - 1) / 3 + 1;
                            currentStartDate = new DateTime(now.Year, (q - 1) * 3 + 1, 1);
                            currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                            break;
                        case DashboardFilterBy.FourthQuarter:
                            // qq is the zero-based index of the current quarter, so this branch
                            // yields the preceding quarter. May gives qq = 1, so 1 January to 31
                            // March. January to March wrap to October to December of the previous
                            // year.
                            var qq = (now.Month - 1) / 3;
                            if (qq == 0)
                            {
                                currentStartDate = new DateTime(now.Year - 1, 10, 1);
                                currentEndDate = new DateTime(now.Year - 1, 12, 31);
                            }
                            else
                            {
                                currentStartDate = new DateTime(now.Year, (qq - 1) * 3 + 1, 1);
                                currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                            }
                            break;
                        case DashboardFilterBy.ThisYear:
                            currentStartDate = new DateTime(now.Year, 1, 1);
                            currentEndDate = new DateTime(now.Year, 12, 31);
                            break;
                        // Any other enum value returns the object without a data member.
                        default:
                            return data;
                    }
                }
                else
                {
                    return data;
                }

                // Apply Date Filter
                revenueQuery = revenueQuery.Where(x =>
                    x.TransactionDate.Date >= currentStartDate &&
                    x.TransactionDate.Date <= currentEndDate);

                // Presets spanning at most seven days are bucketed by day, like short custom
                // ranges.
                if (dto.FilterBy == DashboardFilterBy.Today || dto.FilterBy == DashboardFilterBy.Yesterday ||
                    dto.FilterBy == DashboardFilterBy.ThisWeek || dto.FilterBy == DashboardFilterBy.LastWeek)
                {
                    var revenueData = await revenueQuery
                        .GroupBy(x => x.TransactionDate.Date)
                        .Select(g => new { Date = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    // TotalDays is exact here because both bounds are at midnight.
                    var days = (int)(currentEndDate - currentStartDate).TotalDays + 1;
                    var dates = Enumerable.Range(0, days)
                        .Select(d => currentStartDate.AddDays(d))
                        .ToList();

                    data.data = dates.Select(d => new
                    {
                        Date = d.ToString("yyyy-MM-dd"),
                        TotalRevenue = revenueData.FirstOrDefault(r => r.Date == d)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else if (dto.FilterBy == DashboardFilterBy.ThisMonth || dto.FilterBy == DashboardFilterBy.LastMonth)
                {
                    // Weeks within a month are fixed day-of-month blocks: days 1–7 form week 1,
                    // and days 29–31 form week 5.
                    var revenueData = await revenueQuery
                        .GroupBy(x => (x.TransactionDate.Day - 1) / 7 + 1)
                        .Select(g => new { WeekNumber = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    var lastDayOfMonth = currentEndDate.Day;
                    // A 31-day month gives 5 weeks and a 28-day February gives 4.
                    var weekCount = (lastDayOfMonth + 6) / 7;

                    data.data = Enumerable.Range(1, weekCount).ToDictionary(
                        week => $"Week {week}",
                        week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0m
                    );
                }
                else if (dto.FilterBy == DashboardFilterBy.ThirdQuarter || dto.FilterBy == DashboardFilterBy.FourthQuarter)
                {
                    // Grouping by month number alone is unambiguous because a quarter lies within
                    // one year.
                    var revenueData = await revenueQuery
                        .GroupBy(x => x.TransactionDate.Month)
                        .Select(g => new { Month = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    // The keys are the three consecutive full month names, formatted with the
                    // current culture.
                    data.data = Enumerable.Range(currentStartDate.Month, 3).ToDictionary(
                        month => new DateTime(currentStartDate.Year, month, 1).ToString("MMMM"),
                        month => revenueData.FirstOrDefault(x => x.Month == month)?.TotalRevenue ?? 0m
                    );
                }
                else if (dto.FilterBy == DashboardFilterBy.ThisYear)
                {
                    var revenueData = await revenueQuery
                        .GroupBy(x => x.TransactionDate.Month)
                        .Select(g => new { Month = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    // All twelve months appear, with 0m for months without transactions.
                    data.data = Enumerable.Range(1, 12).ToDictionary(
                        month => new DateTime(now.Year, month, 1).ToString("MMMM"),
                        month => revenueData.FirstOrDefault(x => x.Month == month)?.TotalRevenue ?? 0m
                    );
                }
            }

            // Every path that reaches this point has set data.data.
            return data;
        }
    }
}
