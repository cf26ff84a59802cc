/*
 * Builds a kitchen's revenue chart by joining wallet transactions to that kitchen's orders and
 * summing amounts within the requested date range. Ranges of up to 31 days are summed per day in
 * the database. Longer ranges are summed per seven-day week in memory. Days or weeks with no
 * transactions are filled with zero, and the series is stored as the data member of a dynamic
 * object.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.KitchenOwner.Kitchen.Response;
using Solvono.DataObject.DTOs.KitchenOwner.Kitchen.Request;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.AspNetCore.Http;
using Solvono.Infrastructure.DbContext;
using Solvono.Infrastructure.Helper;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using System.Data;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.Utility;
using Solvono.Shared.Utility.Response;
using static Solvono.Shared.Helper.ServiceHelper;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<ExpandoObject?> GetKitchenDetailsAsync(
    Guid kitchenId,
    DateTime? startDate,
    DateTime? endDate,
    CancellationToken cancellationToken = default)
    {
        dynamic data = new ExpandoObject();

        // Revenue calculation
        var todayDate = DateTime.UtcNow;
        // The inner join counts only transactions whose OrderId matches an order belonging to this
        // kitchen.
        var revenueQuery = _context.WalletTransactions
            .Join(_context.Orders,
                wt => wt.OrderId,
                o => o.Id,
                (wt, o) => new { wt, o })
            .Where(x => x.o.KitchenId == kitchenId)
            .Select(x => new
            {
                x.wt.Amount,
                x.wt.TransactionDate
            });

        // Without a start date no data member is set, so the returned object is empty and any
        // endDate is ignored.
        if (startDate.HasValue)
        {
            var currentStartDate = startDate.Value.Date;
            // A missing end date defaults to today's UTC date.
            var currentEndDate = endDate?.Date ?? todayDate.Date;
            // The count includes both ends, so equal start and end dates give 1 day.
            var daysDifference = (int)(currentEndDate - currentStartDate).TotalDays + 1;

            // Comparing on Date includes every transaction on the end day, whatever its time.
            revenueQuery = revenueQuery.Where(x =>
                x.TransactionDate.Date >= currentStartDate &&
                x.TransactionDate.Date <= currentEndDate);

            if (daysDifference <= 31)
            {
                // Detailed daily view for month or less
                var revenueData = await revenueQuery
                    .GroupBy(x => x.TransactionDate.Date)
                    .Select(g => new
                    {
                        Date = g.Key,
                        TotalRevenue = g.Sum(x => x.Amount)
                    })
                    .ToListAsync(cancellationToken);

                // Listing every day in the range lets days without revenue appear with a total of
                // 0.
                var allDays = Enumerable.Range(0, daysDifference)
                    .Select(day => currentStartDate.AddDays(day))
                    .ToList();

                // The daily series is a list of items with Name and TotalRevenue, where Name is
                // the day formatted as yyyy-MM-dd.
                data.data = allDays
                    .Select(day => new
                    {
                        Name = day.ToString("yyyy-MM-dd"),
                        TotalRevenue = revenueData
                            .FirstOrDefault(x => x.Date == day)?.TotalRevenue ?? 0
                    })
                    .ToList();
            }
            else
            {
                // Weekly view for more than a month
                var revenueData = revenueQuery.AsEnumerable()
                    .GroupBy(x => (int)((x.TransactionDate.Date - currentStartDate).TotalDays / 7) + 1)
                    .Select(g => new
                    {
                        WeekNumber = g.Key,
                        TotalRevenue = g.Sum(x => x.Amount)
                    })
                    .ToList();

                // Week numbers start at 1 and come from whole days since the start divided by 7,
                // so a transaction 13 days in falls in week 2. A 60-day range gives (60+6)/7 = 9
                // weekly keys, "Week 1" to "Week 9".
                var totalWeeks = (daysDifference + 6) / 7;
                data.data = Enumerable.Range(1, totalWeeks)
                    .ToDictionary(
                        week => $"Week {week}",
                        week => revenueData
                            .FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0);
            }

        }

        // The weekly series is a dictionary, so data.data has a different shape from the daily
        // list.
        return data;
    }
}
