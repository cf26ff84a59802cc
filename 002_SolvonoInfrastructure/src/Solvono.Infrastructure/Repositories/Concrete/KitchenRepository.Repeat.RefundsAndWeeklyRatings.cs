/*
 * Reads refund rows as a paged list of summary DTOs, and turns customer order reviews into average
 * ratings for each weekday. GetRefunds loads each refund with its kitchen, applies the caller's
 * filter and optional ordering, then returns one page of DTOs together with the total number of
 * matches. GetWeeklyAverageRatings loads reviews joined to their orders within an optional date
 * range, groups them in memory by weekday, and left-joins the result onto a fixed
 * Sunday-to-Saturday table, so the output always has seven entries.
 */
#region Namespaces

using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.DTOs.SuperAdmin.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Order;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.DTOs.SuperAdmin.Transaction;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Persistence.Contexts;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helper;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using System.Linq.Expressions;
using static Solvono.DataObject.DTOs.SuperAdmin.Dashboard.KitchenProfileAnalyticsDashboardDto;

#endregion

namespace Solvono.Infrastructure.Repositories.Concrete;

/// <summary>
/// Repository implementation for Kitchen entity operations
/// </summary>
public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<(List<GetRefundDto>, int)> GetRefunds(Expression<Func<Refund, bool>> queryFilter,
        Func<IQueryable<Refund>, IOrderedQueryable<Refund>>? orderBy = null, bool asNoTracking = false, CancellationToken cancellationToken = default, PaginationFilter validFilter = default!)
    {
        // The kitchen is included because each DTO's Name comes from the refund's kitchen.
        var query = _context.Refunds.Include(r => r.Kitchen).Where(queryFilter);

        if (orderBy != null)
        {
            // Ordering is applied before Skip/Take, so each page follows the caller's order.
            query = orderBy(query);
        }

        if (asNoTracking)
        {
            query = query.AsNoTracking();
        }

        // The count runs before paging, so it is the total number of filtered refunds, not the
        // size of this page.
        var count = await query.CountAsync(cancellationToken);
        // Page numbers start at 1. For example, PageNumber 3 with PageSize 10 skips 20 rows and
        // takes the next 10.
        var refundList = await query
                             .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                             .Take(validFilter.PageSize)
                             .Select(k => new GetRefundDto
                             {
                                 Id = k.Id,
                                 KitchenId = k.KitchenId,
                                 Name = k.Kitchen!.Name,
                                 ActiveOrders = k.ActiveOrders,
                                 PendingOrder = k.PendingOrder,
                             })
                             .ToListAsync(cancellationToken);

        return (refundList, count);
    }

    public async Task<List<DayWiseAverageRatingDto>> GetWeeklyAverageRatings(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
    {
        // DayNumber matches the integer value of DayOfWeek, with Sunday as 0, so these entries
        // line up with the grouped review days.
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

        // Fetch all reviews with their corresponding orders (to get RiderId)
        var reviewsWithOrders = await _context.CustomerOrderReviews
            .AsNoTracking()
            .Where(r =>
                (startDate == null || r.CreatedAt >= startDate) &&
                (endDate == null || r.CreatedAt <= endDate))
            .Join(
                _context.Orders,
                r => r.OrderId,
                o => o.Id,
                (r, o) => new
                {
                    r.CreatedAt,
                    r.Rating,
                    o.RiderId
                })
            .ToListAsync(cancellationToken);

        // Group by day of week and calculate average
        var aggregatedRatings = reviewsWithOrders
            .GroupBy(x => new { DayNumber = (int)x.CreatedAt.DayOfWeek })
            .Select(group => new
            {
                group.Key.DayNumber,
                AverageRating = group.Average(x => x.Rating != 0 ? (double)x.Rating : 0),
                Count = group.Count()
            })
            .ToList();

        // Merge with all days of week and order by day number
        var result = weekDays
            .GroupJoin(
                aggregatedRatings,
                wd => wd.DayNumber,
                agg => agg.DayNumber,
                (wd, gj) => new { wd, gj })
            .SelectMany(
                b => b.gj.DefaultIfEmpty(),
                (b, aggregated) =>
                {
                    // When a weekday has no reviews, the DTO gets a count of 0, the DayName "N/A"
                    // and a rating of 0, while the outer Day still holds the real weekday name.
                    var daily = new DailyRatingDto
                    {
                        NoOfRating = aggregated?.Count ?? 0,
                        DayName = aggregated == null ? "N/A" : Enum.GetName(typeof(DayOfWeek), aggregated.DayNumber),
                        AverageRatting = aggregated == null ? 0 : getRating(aggregated.AverageRating)
                    };

                    // Each weekday gets exactly one entry, because the grouped list holds at most
                    // one group per day number. For example, two Monday reviews rated 4 and 5
                    // produce DayNumber 1 with a count of 2 and an average of 4.5 before
                    // getRating.
                    return new DayWiseAverageRatingDto
                    {
                        Day = b.wd.DayName,
                        Daily = [daily],
                        DayNumber = b.wd.DayNumber,
                    };
                })
            .OrderBy(r => r.DayNumber) // Order by day number (ascending)
            .ToList();

        // The date bounds are inclusive, and a null bound leaves that side open. The inner join
        // drops any review whose OrderId has no matching order. Zero ratings still count toward
        // the average and the count.
        return result;
    }
}
