/*
 * Three read-only reports over one customer's orders in the repository's EF Core context: a paged,
 * filtered order list with its total count, a revenue series over a chosen date range, and an
 * order-and-revenue series for a period picked by a filter. Revenue, where reported, comes from
 * joining wallet transactions to orders on OrderId and keeping the rows whose order belongs to the
 * customer. The series are built by generating every expected day, week, month or year in memory
 * and looking up the grouped database totals, so periods without data appear as zero. The two
 * report methods return an ExpandoObject whose data property holds the series.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Reports;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Responses;
using Solvono.Infrastructure.Context;
using Solvono.Infrastructure.Helpers.FileManagement;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.DataObject.Verification;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns one page of the customer's orders plus the count of every order matching the
        /// same filters. ManagerId and CustomerManagerId each narrow the query only when supplied,
        /// and when both are given both must match.
        /// </summary>
        public async Task<(List<CustomerOrderViewModel> orders, int totalCount)> CustomerOrders(Guid CustomerId, string? globalFilter,
        int pageNumber, int pageSize, Guid? ManagerId = null, Guid? CustomerManagerId = null, CancellationToken cancellationToken = default)
        {
            var paginationParameter = new PaginationParameter(pageNumber, pageSize);

            // The query is read-only, so the context does not track the loaded orders.
            var query = _context.Orders
                .AsNoTracking()
                .Include(o => o.DeliveryMan)
                .Include(o => o.Customer)
                    .ThenInclude(c => c.CityLookup)
                        .ThenInclude(ci => ci.RegionLookup)
                .Where(o => o.CustomerId == CustomerId);
            if (ManagerId != null)
            {
                // Matches orders whose customer's manager works in a city assigned to the given
                // manager, following the navigation chain from the order.
                query = query.Where(o=>o.Customer.CustomerManager.ManagerCityOfWork.ManagerId == ManagerId);
            }
            if (CustomerManagerId != null)
            {
                query = query.Where(o=>o.Customer.CustomerManagerId == CustomerManagerId);
            }
            #region global filter
            // A null or empty filter is skipped; otherwise an order is kept when the text appears
            // anywhere inside the company number, business name or mobile number.
            if (!string.IsNullOrEmpty(globalFilter))
            {
                query = query.Where(o =>
                o.Customer.CompanyNumber.Contains(globalFilter) ||
                o.Customer.BusinessName.Contains(globalFilter) ||
                o.Customer.MobileNumber.Contains(globalFilter));
            }
            #endregion


            // Paging is applied before the projection, so only the requested page's rows are
            // shaped into view models.
            var orders = await query.PaginateAsync(paginationParameter)
                .Select(o => new CustomerOrderViewModel
                {
                    OrderID = o.Id,
                    OrderCode = o.OrderCode,
                    RestaurantNumber = o.Customer.CompanyNumber,
                    BusinessName = o.Customer.BusinessName,
                    Region = o.Customer.CityLookup.RegionLookup.En + "-" + o.Customer.CityLookup.En,
                    TimeAndDate = $"{o.OrderEndTime} {o.CreatedAt}",
                    DeliveryMan = o.DeliveryMan != null ? o.DeliveryMan.FullName : "",
                    OrderStatus = o.Status.ToString(),
                    OrderValue = o.OrderNumberValue,
                    Discount = o.DiscountAmount,
                    CreatedAt = o.CreatedAt,
                })
                .ToListAsync(cancellationToken);

            // Counts the filtered query without paging, so totalCount is the full number of
            // matches across all pages.
            var totalCount = await query.CountAsync();


            return (orders, totalCount);
        }
        /// <summary>
        /// Builds a revenue series for the customer between startDate and endDate. When startDate
        /// is null, the revenue query never runs and the returned object has no data property.
        /// </summary>
        public async Task<ExpandoObject> GetCustomerActivityReport(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
        {
            dynamic data = new ExpandoObject();
            // Supplies the end of the range when endDate is not given.
            var today = DateTime.UtcNow;

            #region Revenue Report
            // This stays a deferred query; nothing reaches the database until one of the grouping
            // branches below runs it.
            var revenueDataQuery = _context.WalletTransactions
                .Join(_context.Orders, wt => wt.OrderId, o => o.Id, (wt, o) => new { wt, o })
                .Where(@t => @t.o.CustomerId == CustomerId)
                .Select(@t => new
                {
                    Amount = @t.wt.Amount,
                    TransactionDate = @t.wt.TransactionDate
                });

            // Filter by date range if provided
            if (startDate.HasValue)
            {
                // Truncating both ends to midnight makes the range compare whole calendar days.
                var currentStartDate = startDate.Value.Date;
                var currentEndDate = endDate?.Date ?? today.Date;
                var daysDifference = (currentEndDate - currentStartDate).TotalDays;

                // Example: start 1 March and end 31 March give a difference of 30 days, so
                // totalDays is 31 and the daily branch is chosen.
                var totalDays = (int)daysDifference + 1; // Include both Start & End Date dates

                // Both ends are inclusive because each transaction is compared by its date part
                // only.
                revenueDataQuery = revenueDataQuery
                     .Where(x => x.TransactionDate.Date >= currentStartDate && x.TransactionDate.Date <= currentEndDate);

                // Ranges of up to 31 days get one point per day; longer ranges get one point per
                // week.
                if (totalDays <= 31) // Daily grouping
                {
                    // The database returns a row only for days that have transactions.
                    var revenueData = await revenueDataQuery
                         .GroupBy(x => x.TransactionDate.Date)
                         .Select(g => new
                         {
                             Date = g.Key,
                             TotalRevenue = g.Sum(x => x.Amount)
                         })
                         .ToListAsync(cancellationToken);

                    // Lists every day of the range so that days without transactions can be
                    // reported as zero revenue.
                    var dates = Enumerable.Range(0, totalDays)
                        .Select(i => currentStartDate.AddDays(i))
                        .ToList();

                    // Produces a list of entries with a yyyy-MM-dd date and that day's summed
                    // revenue.
                    data.data = dates.Select(g => new
                    {
                        date = g.ToString("yyyy-MM-dd"),
                        totalRevenue = revenueData.FirstOrDefault(x => x.Date == g)?.TotalRevenue ?? 0
                    }).ToList();
                }
                else // Weekly grouping
                {
                    // AsEnumerable loads the filtered rows into memory, so the week arithmetic
                    // runs in C#. Days 0 to 6 after the start fall in week 1 and day 7 falls in
                    // week 2.
                    var revenueData = revenueDataQuery
                        .AsEnumerable()
                        .GroupBy(x => (x.TransactionDate.Date - currentStartDate).Days / 7 + 1)
                        .Select(g => new
                        {
                            WeekNumber = g.Key,
                            TotalRevenue = g.Sum(x => x.Amount)
                        })
                        .ToList();

                    // Ceiling division: a 45-day range gives (45 + 6) / 7 = 7 weeks, and the last
                    // week may be partial.
                    var weeks = (totalDays + 6) / 7; // Calculate number of weeks

                    // Unlike the daily branch, this produces a dictionary keyed "Week 1" to "Week
                    // n", holding each week's revenue or zero.
                    data.data = Enumerable.Range(1, weeks)
                        .ToDictionary(
                            week => $"Week {week}",
                            week => revenueData.FirstOrDefault(x => x.WeekNumber == week)?.TotalRevenue ?? 0);
                }
            }
            #endregion

            return data;
        }

        /// <summary>
        /// Returns order counts, and revenue for every period except Year, for the customer over
        /// the period chosen by the filter. A filter value matching none of the branches returns an
        /// object without a data property.
        /// </summary>
        public async Task<ExpandoObject> GetCustomerOrderVolume(Guid customerId, TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default)

        {
            dynamic data = new ExpandoObject();

            DateTime today = DateTime.UtcNow;

            // Filter by Day (last 24 days)
            if (timePeriodFilter == TimePeriodFilter.Day)
            {
                // The cutoff is the instant 24 days before now, time of day included, while the
                // date list below starts at that instant's date.
                var Fourweek = today.AddDays(-24);
                // Counts orders per calendar date of CreatedAt.
                var Fourdata = await _context.Orders
                    .Where(o => o.CustomerId == customerId && o.CreatedAt >= Fourweek)
                .GroupBy(o => o.CreatedAt.Date)
                .Select(g => new
                {
                    Date = g.Key.Date,
                    Orders = g.Count()
                })
                .ToListAsync(cancellationToken);

                // Sums revenue per transaction date over the same window, up to the current UTC
                // time.
                var revenueByWeek = await _context.WalletTransactions
                .Join(_context.Orders, wt => wt.OrderId, o => o.Id, (wt, o) => new { wt, o })
                .Where(@t => t.o.CustomerId == customerId &&
                          t.wt.TransactionDate >= Fourweek &&
                          t.wt.TransactionDate <= DateTime.UtcNow)
                .GroupBy(@t => t.wt.TransactionDate.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    TotalRevenue = g.Sum(x => x.wt.Amount)
                })
                .ToListAsync(cancellationToken);

                // Covers the 24 dates starting at the cutoff's date, which ends the list the day
                // before today.
                var weekDates = Enumerable.Range(0, 24)
                    .Select(i => Fourweek.Date.AddDays(i))
                    .ToList();

                // Each entry carries the date, the order count and the revenue, defaulting to zero
                // when a date has no rows.
                data.data = weekDates.Select(g => new
                {
                    date = g.ToString("yyyy-MM-dd"),
                    TotalOrders = Fourdata.FirstOrDefault(x => x.Date == g)?.Orders ?? 0,
                    TotalRevenue = revenueByWeek.FirstOrDefault(x => x.Date == g)?.TotalRevenue ?? 0,
                });
            }
            else if (timePeriodFilter == TimePeriodFilter.Week)
            {
                // A 28-day window that is split into four weeks.
                var Fourweek = today.AddDays(-28);
                // The week number is computed in SQL with integer division: a day difference of 1
                // to 7 gives week 1 and 8 to 14 gives week 2, while a difference of 0 gives week
                // 0, which the 1-to-4 list below does not read.
                var Fourdata = await _context.Orders
                  .Where(o => o.CustomerId == customerId && o.CreatedAt >= Fourweek)
              .GroupBy(o => (EF.Functions.DateDiffDay(Fourweek, o.CreatedAt) + 6) / 7)
              .Select(g => new
              {
                  WeekNumber = g.Key,
                  Orders = g.Count()
              })
              .ToListAsync(cancellationToken);

                // Transactions are loaded first and then grouped in memory. Math.Ceiling of days /
                // 7 maps 1 to 7 days to week 1, and 0 days to week 0.
                var revenueByWeek = (await _context.WalletTransactions
                .Join(_context.Orders, wt => wt.OrderId, o => o.Id, (wt, o) => new { wt, o })
                .Where(@t => t.o.CustomerId == customerId &&
                          t.wt.TransactionDate >= Fourweek &&
                          t.wt.TransactionDate <= DateTime.UtcNow)
                .ToListAsync(cancellationToken))
                .AsEnumerable()
                .GroupBy(x => Math.Ceiling((x.wt.TransactionDate.Date - Fourweek.Date).TotalDays / 7))
                .Select(g => new
                {
                    WeekNumber = g.Key,
                    TotalRevenue = g.Sum(x => x.wt.Amount)
                })
                  .ToList();

                // Only weeks 1 to 4 are reported. The double keys of the revenue groups compare
                // numerically with the integer week numbers.
                data.data = Enumerable.Range(1, 4) // Weeks 1 to 4
                .Select(weekNumber => new
                {
                    Week = $"Week {weekNumber}",
                    TotalOrders = Fourdata.FirstOrDefault(x => x.WeekNumber == weekNumber)?.Orders ?? 0,
                    TotalRevenue = revenueByWeek.FirstOrDefault(x => x.WeekNumber == weekNumber)?.TotalRevenue ?? 0,
                });
            }
            else if (timePeriodFilter == TimePeriodFilter.Month)
            {
                int yearendMonth = today.Month;
                // Counts this year's orders, from 1 January to now, grouped by month number.
                var Fourdata = await _context.Orders
                .Where(o => o.CustomerId == customerId && o.CreatedAt >= new DateTime(today.Year, 1, 1) && o.CreatedAt <= today)
                .GroupBy(o => o.CreatedAt.Month)
                
                .Select(g => new
                {
                    monthNumber = g.Key,
                    Orders = g.Count()
                })
                  .ToListAsync(cancellationToken);


                // Sums this year's revenue by month number over the same window.
                var revenueByWeek = await _context.WalletTransactions
                .Join(_context.Orders, wt => wt.OrderId, o => o.Id, (wt, o) => new { wt, o })
                .Where(@t => t.o.CustomerId == customerId &&
                          t.wt.TransactionDate >= new DateTime(today.Year, 1, 1) &&
                          t.wt.TransactionDate <= today)
                .GroupBy(@t => t.wt.TransactionDate.Month)
                .Select(g => new
                {
                    monthNumber = g.Key,
                    TotalRevenue = g.Sum(x => x.wt.Amount)
                })
                  .ToListAsync(cancellationToken);

                // Lists months 1 through the current month, labelling each with the MonthsSorted
                // member whose value equals the month number.
                data.data = Enumerable.Range(1, DateTime.Now.Month)
                 .Select(monthNumber => new
                 {
                     Month = (GlobalEnums.MonthsSorted)Enum.ToObject(typeof(GlobalEnums.MonthsSorted), monthNumber),
                     TotalOrders = Fourdata.FirstOrDefault(x => x.monthNumber == monthNumber)?.Orders ?? 0,
                     TotalRevenue = revenueByWeek.FirstOrDefault(x => x.monthNumber == monthNumber)?.TotalRevenue ?? 0,

                 });
            }
            else if (timePeriodFilter == TimePeriodFilter.Year)
            {
                // Reports four years: the current year and the three before it.
                int startYear = today.Year - 3; // Last 3 years + current year
                int endYear = today.Year;

                // Groups all of the customer's orders by year with no date filter, so years
                // outside the window are fetched but not reported. No revenue is computed for this
                // period.
                var yearData = await _context.Orders
                .Where(o => o.CustomerId == customerId)
                .GroupBy(o => o.CreatedAt.Year)
                .Select(g => new {
                    Year = g.Key,
                    Orders = g.Count()
                })
                .ToListAsync(cancellationToken);

                data.data = Enumerable.Range(startYear, 4) // 4 years total
                    .Select(year => new
                    {
                        Year = year,
                        Orders = yearData.FirstOrDefault(x => x.Year == year)?.Orders ?? 0
                    }).ToList();
            }
            // Callers read the series from the data property set by whichever branch ran.
            return data;
        }

    }
}
