/*
 * Counts one customer's orders over the current day, week, month or year, computed from UTC now.
 * The period is turned into an inclusive date range, and orders in that range are grouped by day,
 * week-of-month or month. Every bucket in the period is then emitted, with zero for buckets that
 * have no orders, so the result has a fixed shape. The buckets are stored on the `data` property
 * of the returned ExpandoObject.
 */
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<ExpandoObject> GetDateOrderGraphAsync(Guid customerId, TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken)
        {
            var now = DateTime.UtcNow;
            // These MinValue defaults are never queried, because any unmatched filter returns
            // before the query is built.
            DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MinValue;
            dynamic data = new ExpandoObject();

            switch (timePeriodFilter)
            {
                case TimePeriodFilter.Day:
                    currentStartDate = now.Date;
                    currentEndDate = now.Date;
                    break;
                case TimePeriodFilter.Week:
                    // Weeks start on Monday: Sunday (0) maps to (0+6)%7=6 and steps back six days,
                    // while Wednesday (3) maps to 2 and steps back two days.
                    currentStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date;
                    currentEndDate = currentStartDate.AddDays(6).Date;
                    break;
                case TimePeriodFilter.Month:
                    currentStartDate = new DateTime(now.Year, now.Month, 1);
                    // The first day of next month minus one day gives the last day, for example 29
                    // February in a leap year.
                    currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                    break;
                case TimePeriodFilter.Year:
                    currentStartDate = new DateTime(now.Year, 1, 1);
                    currentEndDate = new DateTime(now.Year, 12, 31);
                    break;
                default:
                    // An unrecognised filter returns an object with no `data` property.
                    return data;
            }

            // Comparing only the date parts makes both range ends inclusive for the whole day.
            var query = _context.Orders
                .AsNoTracking()
                .Where(o => o.CustomerId == customerId && o.CreatedAt.Date >= currentStartDate && o.CreatedAt.Date <= currentEndDate);

            if (timePeriodFilter == TimePeriodFilter.Day || timePeriodFilter == TimePeriodFilter.Week)
            {
                var ordersData = await query
                    .GroupBy(o => o.CreatedAt.Date)
                    .Select(g => new { Date = g.Key, TotalOrders = g.Count() })
                    .ToListAsync(cancellationToken);

                // This generates one date for Day and seven dates for Week, so that days without
                // orders still show up as zero.
                var dateRange = Enumerable.Range(0, (currentEndDate - currentStartDate).Days + 1)
                    .Select(offset => currentStartDate.AddDays(offset)).ToList();

                data.data = dateRange.Select(date => new
                {
                    Date = date.ToString("yyyy-MM-dd"),
                    TotalOrders = ordersData.FirstOrDefault(o => o.Date == date)?.TotalOrders ?? 0
                }).ToList();
            }
            else if (timePeriodFilter == TimePeriodFilter.Month)
            {
                var ordersData = await query
                    .GroupBy(o => (o.CreatedAt.Day - 1) / 7 + 1)
                    .Select(g => new { WeekNumber = g.Key, TotalOrders = g.Count() })
                    .ToListAsync(cancellationToken);

                // All five week keys are always emitted, so in a 28-day February `week5` stays 0.
                data.data = Enumerable.Range(1, 5)
                    .ToDictionary(week => $"week{week}", week => ordersData.FirstOrDefault(w => w.WeekNumber == week)?.TotalOrders ?? 0);
            }
            else if (timePeriodFilter == TimePeriodFilter.Year)
            {
                var ordersData = await query
                    .GroupBy(o => o.CreatedAt.Month)
                    .Select(g => new { Month = g.Key, TotalOrders = g.Count() })
                    .ToListAsync(cancellationToken);

                data.data = Enumerable.Range(1, 12)
                    .ToDictionary(m => $"{new DateTime(now.Year, m, 1):MMM}", m => ordersData.FirstOrDefault(o => o.Month == m)?.TotalOrders ?? 0);
            }

            return data;
        }
    }
}
