/*
 * Computes the average customer review rating for each day of the week, counting only reviews
 * whose order has a rider. Reviews are filtered by date in the database, joined to their orders,
 * and then grouped in memory by the weekday of the review's creation time. The groups are
 * left-joined onto a fixed seven-day list, so days with no reviews still appear with zeros. The
 * rows are then sorted with the dayOrder field.
 */
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// A review passes the date filter if either its CreatedAt or UpdatedAt is on or after
        /// startDate, and either one is on or before endDate. Grouping uses only CreatedAt. A
        /// rating of None still counts as a review but adds 0 to the average. For example, Monday
        /// ratings of 4, 5 and None give (4+5+0)/3 = 3.0 with TotalReviews 3. Math.Round uses
        /// banker's rounding by default, so an average of 3.25 becomes 3.2.
        /// </summary>
        public async Task<List<DayWiseAverageRatingDto>> GetDayWiseAverageRatingAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // Day names array
            var weekDays = new[]
            {
        new { DayNumber = 0, DayName = "Sunday" },
        new { DayNumber = 1, DayName = "Monday" },
        new { DayNumber = 2, DayName = "Tuesday" },
        new { DayNumber = 3, DayName = "Wednesday" },
        new { DayNumber = 4, DayName = "Thursday" },
        new { DayNumber = 5, DayName = "Friday" },
        new { DayNumber = 6, DayName = "Saturday" }
    };

            // Query reviews between dates
            var reviews = _context.CustomerOrderReviews
                .AsNoTracking()
                .Where(r =>
           (r.CreatedAt >= startDate || r.UpdatedAt >= startDate) &&
            (r.CreatedAt <= endDate || r.UpdatedAt <= endDate)
       );

            // Join reviews with orders on OrderId = Order.Id
            var joinedData = await reviews
                .Join(
                    _context.Orders,
                    r => r.OrderId,                 // key from review
                    o => (Guid?)o.Id,                       // key from order
                    (r, o) => new
                    {
                        r.CreatedAt,
                        r.Rating,
                        o.RiderId
                    }
                )
                .Where(x => x.RiderId != null) // only include if Order belongs to a rider
                .ToListAsync(cancellationToken);

            // Group by day of week
            var grouped = joinedData
                .GroupBy(x => new { x.CreatedAt.DayOfWeek })
                .Select(group => new
                {
                    DayNumber = (int)group.Key.DayOfWeek,
                    Average = group.Average(x => x.Rating != GlobalEnums.Rating.None ? (double)(int)x.Rating : 0),
                    Count = group.Count()
                })
                .ToList();

            // Left join day names with reviews
            var result = weekDays
                .GroupJoin(
                    grouped,
                    wd => wd.DayNumber,
                    agg => agg.DayNumber,
                    (wd, g) => new { wd, g })
                .SelectMany(
                    temp => temp.g.DefaultIfEmpty(),
                    (temp, agg) => new DayWiseAverageRatingDto
                    {
                        DayName = temp.wd.DayName,
                        AverageRating = agg != null ? (decimal)Math.Round(agg.Average, 1) : 0,
                        TotalReviews = agg != null ? agg.Count : 0
                    })
                .OrderBy(x => dayOrder[x.DayName]) // keep days in order Sunday to Saturday
                .ToList();

            // The list always has seven entries from Sunday to Saturday, whether or not any
            // reviews matched.
            return result;
        }

        /// <summary>
        /// This instance field gives the sort key for each day name. Every name in weekDays has a
        /// key here, so the OrderBy lookup always finds one.
        /// </summary>
        Dictionary<string, int> dayOrder = new Dictionary<string, int>
{
    { "Sunday", 1 },
    { "Monday", 2 },
    { "Tuesday", 3 },
    { "Wednesday", 4 },
    { "Thursday", 5 },
    { "Friday", 6 },
    { "Saturday", 7 }
};

    }
}
