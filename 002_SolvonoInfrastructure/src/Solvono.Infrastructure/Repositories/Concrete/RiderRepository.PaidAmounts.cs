/*
 * Totals one rider's paid amounts by joining wallet transactions to that rider's orders, then
 * fills day or week buckets with zeros where there were no payments. Spans of up to 31 days give a
 * list of day labels with totals, and longer spans give a dictionary keyed "Week n". The result is
 * stored under the expando member named data. Without a start date the expando comes back with no
 * members.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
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
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<ExpandoObject> GetPaidAmountsGroupedByDateAsync(
           Guid RiderId,
            DateTime? startDate,
            DateTime? endDate,
            CancellationToken cancellationToken)
        {
            dynamic data = new System.Dynamic.ExpandoObject();
            var now = DateTime.UtcNow;

            // Inner join on order id, so transactions without a matching order of this rider drop
            // out.
            var query = _context.WalletTransactions
    .Join(_context.Orders,
          wt => wt.OrderId,
          o => o.Id,
          (wt, o) => new { wt, o })
    .Where(x => x.o.RiderId == RiderId)
    .Select(x => new
    {
        Amount = x.wt.Amount,
        TransactionDate = x.wt.TransactionDate
    });

            if (startDate.HasValue)
            {
                var currentStartDate = startDate.Value.Date;
                var currentEndDate = (endDate ?? now).Date;
                var daysInRange = (int)(currentEndDate - currentStartDate).TotalDays + 1;

                query = query.Where(x =>
                    x.TransactionDate.Date >= currentStartDate &&
                    x.TransactionDate.Date <= currentEndDate);

                if (daysInRange <= 31)
                {
                    var revenueData = await query.GroupBy(x => x.TransactionDate.Date)
                        .Select(g => new { Date = g.Key, TotalRevenue = g.Sum(x => x.Amount) })
                        .ToListAsync(cancellationToken);

                    var dateRange = Enumerable.Range(0, daysInRange)
                        .Select(x => currentStartDate.AddDays(x))
                        .ToList();

                    // Labels use the current culture's month abbreviation and two-digit day; days
                    // with no payment get 0.
                    data.data = dateRange.Select(d => new
                    {
                        Date = d.ToString("MMM dd"),
                        TotalRevenue = revenueData.FirstOrDefault(x => x.Date == d)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else
                {
                    // Week numbers count from the start date in seven-day blocks, computed in
                    // memory after the filtered rows are read.
                    var revenueData = query.AsEnumerable()
                        .GroupBy(x => (x.TransactionDate.Date - currentStartDate).Days / 7 + 1)
                        .Select(g => new
                        {
                            WeekNumber = g.Key,
                            TotalRevenue = g.Sum(x => x.Amount)
                        })
                        .ToList();

                    // Integer ceiling: a 32-day span gives (32 + 6) / 7 = 5 weeks, so a trailing
                    // partial week still gets a key.
                    var allWeeks = (daysInRange + 6) / 7;
                    data.data = Enumerable.Range(1, allWeeks)
                        .ToDictionary(
                            week => $"Week {week}",
                            week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0
                        );
                }
                return data;
            }

            // Reached only without a start date, returning the empty expando.
            return data;
        }
    }
}
