/*
 * Totals order-linked wallet transaction amounts into zero-filled buckets chosen by the filter's
 * date range. A start-dated span of up to 31 days gives daily buckets, a longer span gives
 * numbered weeks, and no start date gives calendar years. Each branch replaces the expando with a
 * list or a dictionary, so callers get a different runtime shape for each case.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class OrderRepository : GenericRepository<Order>, IOrderRepository
    {
        public async Task<dynamic> GetPaidAmountsGroupedByDateAsync(
            DashboardFilterDto dto,
            CancellationToken cancellationToken) {
            dynamic data = new System.Dynamic.ExpandoObject();
            var now = DateTime.UtcNow;

            // Only transactions tied to an order count, reduced to amount and timestamp.
            var query = _context.WalletTransactions
            .Where(wt => wt.OrderId != null)
            .Select(wt => new
            {
                Amount = wt.Amount,
                TransactionDate = wt.TransactionDate
            });
            if (dto.StartDate.HasValue)
            {
                var currentStartDate = dto.StartDate.Value.Date;
                // A missing end defaults to today in UTC; bounds are whole days, so the filter
                // includes all of the last day.
                var currentEndDate = (dto.EndDate ?? now).Date;
                // Inclusive count: the 1st to the 31st gives 30 + 1 = 31 days, still the daily
                // branch.
                var daysInRange = (int)(currentEndDate - currentStartDate).TotalDays + 1;
                query = query.Where(x =>
                    x.TransactionDate.Date >= currentStartDate &&
                    x.TransactionDate.Date <= currentEndDate);

                if (daysInRange <= 31)
                {
                    var revenueData = await query.GroupBy(x => x.TransactionDate.Date)
                        .Select(g => new { Date = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    // If the end is two or more days before the start, the count is negative and
                    // Enumerable.Range throws.
                    var dateRange = Enumerable.Range(0, daysInRange)
                        .Select(x => currentStartDate.AddDays(x))
                        .ToList();

                    data = dateRange.Select(d => new
                    {
                        Date = d.ToString("MMM dd"),
                        Revenue = revenueData.FirstOrDefault(x => x.Date == d)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else
                {
                    // Weeks run from the start date and are grouped in memory: a transaction 28
                    // days in falls in week 28 / 7 + 1 = 5.
                    var revenueData = query.AsEnumerable()
                        .GroupBy(x => (x.TransactionDate.Date - currentStartDate).Days / 7 + 1)
                        .Select(g => new
                        {
                            WeekNumber = g.Key,
                            TotalRevenue = g.Sum(x => x.Amount)
                        })
                        .ToList();

                    // A 32-day span gives ceiling(32 / 7) = 5 keys, keeping the partial last week.
                    var allWeeks = (int)Math.Ceiling(daysInRange / 7.0);
                    data = Enumerable.Range(1, allWeeks)
                        .ToDictionary(
                            week => $"Week {week}",
                            week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0
                        );
                }
            }
            else
            {
                var revenueData = await query.GroupBy(x => x.TransactionDate.Year)
                    .Select(g => new
                    {
                        YearNumber = g.Key,
                        TotalRevenue = g.Sum(x => x.Amount)
                    })
                    .ToListAsync(cancellationToken);

                // One zero-filled key per year from 2000 through the current UTC year; earlier
                // years are left out.
                var allYears = Enumerable.Range(2000, now.Year - 2000 + 1)
                    .Select(year => new
                    {
                        Year = year.ToString(),
                        TotalRevenue = revenueData.FirstOrDefault(x => x.YearNumber == year)?.TotalRevenue ?? 0
                    })
                    .ToList();

                data = allYears.ToDictionary(x => x.Year, x => x.TotalRevenue);
            }
            return data;
        }
    }
}
