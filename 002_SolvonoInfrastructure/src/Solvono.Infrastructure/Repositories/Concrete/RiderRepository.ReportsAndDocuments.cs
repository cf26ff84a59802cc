/*
 * Gathers the rider repository's queries and writes: Stripe account and document lookups,
 * per-rider order counts and revenue totals, dashboard rankings, rating and revenue charts, wallet
 * history paging, and add, update and delete helpers. Reads run as EF Core queries on the shared
 * _context, and the chart methods finish shaping in memory before returning ExpandoObject payloads
 * built from parallel Dates and value lists. The Add, Update and Remove helpers only stage changes
 * on the context, so a caller must save it afterwards. RiderColumnsUpdateAsync saves by itself,
 * and the ExecuteUpdate and ExecuteDelete helpers act on the database at once without the change
 * tracker.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using CoordinatesHelper = Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using static Solvono.Shared.Enums.GlobalEnums;
using Order_Status = Solvono.Shared.Enums.GlobalEnums.OrderStatus;
using Geofence_Status = Solvono.Shared.Enums.GlobalEnums.Status;
using Rating_Type = Solvono.Shared.Enums.GlobalEnums.Rating;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
{
    /// <summary>
    /// Returns the first Stripe account id stored for the user, or null when the user has none.
    /// </summary>
    public async Task<string> GetRiderStripeAccountIdAsync(Guid UserId, CancellationToken cancellationToken)
    {
        return await _context.StripeAccounts.Where(u => u.UserId == UserId)
            .Select(a => a.StripeAccountId).FirstOrDefaultAsync(cancellationToken);
    }
    /// <summary>
    /// Returns the Image value of each document whose id is in ImagesIds. Ids with no match are
    /// skipped, so the list can be shorter than the array.
    /// </summary>
    public async Task<List<string>> GetRiderDocumentImagesPathsAsync(Guid[] ImagesIds, CancellationToken cancellationToken = default)
    {
        return await _context.RiderDocuments.Where(k => ImagesIds.Contains(k.Id)).Select(i => i.Image).ToListAsync(cancellationToken);
    }
    /// <summary>
    /// True when the rider has a document whose title matches DocumentTitle exactly.
    /// </summary>
    public async Task<bool> IsDocumentAvailableAsync(Guid Riderid, string DocumentTitle, CancellationToken cancellationToken)
    {
        return await _context.RiderDocuments.AnyAsync(r => r.RiderId == Riderid && r.Title == DocumentTitle, cancellationToken);
    }
    /// <summary>
    /// Returns the tracked document entity, or null if no row has this id.
    /// </summary>
    public async Task<RiderDocuments> GetDocumentAsync(Guid DocumentId, CancellationToken cancellationToken)
    {
        return await _context.RiderDocuments.FirstOrDefaultAsync(r => r.Id == DocumentId, cancellationToken);
    }
    /// <summary>
    /// Returns the column settings row for the user, or null when none exists.
    /// </summary>
    public async Task<RiderColumn> GetRiderColumnsAsync(Guid userid, CancellationToken cancellationToken)
    {
        return await _context.RiderColumns.FirstOrDefaultAsync(r => r.UserId == userid, cancellationToken);
    }
    /// <summary>
    /// Unlike the Add and Remove helpers here, this saves at once, so any other changes pending on
    /// the same context are written along with it.
    /// </summary>
    public async Task RiderColumnsUpdateAsync(RiderColumn riderColumn, CancellationToken cancellationToken = default)
    {
        _context.RiderColumns.Update(riderColumn);
        await _context.SaveChangesAsync(cancellationToken);
    }
    /// <summary>
    /// Finds the commission rates of the active geofence that contains the kitchen's location.
    /// LongitudeLatitude is read as two comma-separated numbers: the first becomes the latitude and
    /// the second the longitude. A missing or empty value, or no containing geofence, yields a view
    /// model with its default values.
    /// </summary>
    public async Task<DataObject.DTOs.Kitchen.KitchenZoneDataViewModel> GetKitchenServiceFeesAsync(Guid KitchenId, CancellationToken cancellationToken)
    {
        // Only the kitchen's coordinate string is fetched, not the whole kitchen row.
        var coordnatesRecord = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => k.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);
        if (string.IsNullOrEmpty(coordnatesRecord))
        {
            return new DataObject.DTOs.Kitchen.KitchenZoneDataViewModel();
        }

        var res = new DataObject.DTOs.Kitchen.KitchenZoneDataViewModel();
        // double.Parse throws a FormatException if either part is not a number. A string with no
        // comma makes coordnates[1] throw IndexOutOfRangeException.
        var coordnates = coordnatesRecord.Trim().Split(',');
        var kitchenLatitude = double.Parse(coordnates[0]);
        var kitchenLongitude = double.Parse(coordnates[1]);

        // All active geofences are loaded with their vertices ordered by Id, so each polygon is
        // walked in stored order. The containment test and the distance both run in memory. When
        // several polygons contain the kitchen, the one whose vertex average lies closest by
        // Haversine distance wins.
        var nearbyGeofencesWithDistance = (await _context.Geofences
            .Include(k => k.Coordinates.OrderBy(c => c.Id))
            .Where(c => c.Status == Geofence_Status.Active)
            .ToListAsync(cancellationToken))
                .Where(geofence => ZoneVerifyHelper.IsInsidePolygon(geofence.Coordinates.Select(cc => (cc.Lattitude, cc.Longitude)).ToList(), kitchenLatitude, kitchenLongitude))
                .Select(geofence => new
                {
                    GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                    GeofenceKitchenFeeCommission = geofence.KitchenCommission,
                    GeofenceRiderFeeCommission = geofence.RiderCommission,
                    Distance = CoordinatesHelper.ZoneVerifyHelper.HaversineDistance(
                        kitchenLatitude,
                        kitchenLongitude,
                        geofence.Coordinates.Average(c => c.Lattitude),
                        geofence.Coordinates.Average(c => c.Longitude))
                })
                .OrderBy(x => x.Distance);

        // FirstOrDefault runs the deferred in-memory pipeline. Null means no active geofence
        // contains the point, and the defaults are kept.
        var nearestGeofence = nearbyGeofencesWithDistance.FirstOrDefault();
        if (nearestGeofence != null)
        {
            res.ServiceFeeCommission = nearestGeofence.GeofenceServiceFeeCommission;
            res.KitchenCommission = nearestGeofence.GeofenceKitchenFeeCommission;
            res.RiderCommission = nearestGeofence.GeofenceRiderFeeCommission;
        }

        return res;
    }
    /// <summary>
    /// Ranks riders by Delivered orders created in the range and returns up to five, each with an
    /// order percentage and a rating percentage. The range defaults to the last 30 days in local
    /// time, and each bound defaults on its own. Any failure is rethrown wrapped in a general
    /// Exception, with the original as the inner exception.
    /// </summary>
    public async Task<List<Top5RiderCountDto>> GetTopRidersWithPercentageAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        try
        {
            // Set default date range if not provided
            var defaultStartDate = DateTime.Now.AddDays(-30);
            var defaultEndDate = DateTime.Now;

            var actualStartDate = startDate ?? defaultStartDate;
            var actualEndDate = endDate ?? defaultEndDate;

            // Get rider order statistics with order counts
            var topRiders = await _context.Orders
                .Where(o => o.CreatedAt >= actualStartDate && o.CreatedAt <= actualEndDate && o.Status == Order_Status.Delivered)
                .GroupBy(o => o.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .Take(5)
                .ToListAsync(cancellationToken);

            // Grouping on RiderId can produce a null key for orders without a rider. That group
            // counts toward the five taken and toward the total below, but it is dropped in the
            // loop.
            if (!topRiders.Any())
            {
                return new List<Top5RiderCountDto>();
            }

            // Calculate total orders across all riders in the period
            var totalOrdersInPeriod = topRiders.Sum(r => r.Count);

            // Get rider details
            var riderIds = topRiders.Where(d => d.RiderId.HasValue)
                .Select(r => r.RiderId!.Value).ToList();
            // Riders are loaded with their User so rider.User.Name can be read in the loop without
            // further queries.
            var riders = await _context.Riders
                .Include(r => r.User)
                .Where(r => riderIds.Contains(r.Id))
                .ToListAsync(cancellationToken);

            // Calculate ratings for the same period
            var ratings = await _context.RiderCustomerReviews
                .Where(r => riderIds.Contains(r.Order.RiderId!.Value) &&
                           r.CreatedAt >= actualStartDate && r.CreatedAt <= actualEndDate)
                .GroupBy(r => r.Order.RiderId!.Value)
                .Select(g => new
                {
                    RiderId = g.Key,
                    AverageRating = (decimal)g.Average(r => (int)r.Rating),
                    TotalReviews = g.Count()
                })
                .ToListAsync(cancellationToken);

            // Map to DTOs with percentage calculations
            var result = new List<Top5RiderCountDto>();

            // Walks topRiders in its descending count order. Riders missing from the Riders table
            // are skipped.
            foreach (var topRider in topRiders.Where(a => a.RiderId.HasValue))
            {
                var rider = riders.FirstOrDefault(r => r.Id == topRider.RiderId);
                if (rider == null) continue;

                var rating = ratings.FirstOrDefault(r => r.RiderId == topRider.RiderId);

                // Calculate order percentage for this rider
                var orderPercentage = totalOrdersInPeriod > 0
                    ? Math.Round((decimal)topRider.Count / totalOrdersInPeriod * 100, 2)
                    : 0;
                // AverageRating is the mean of the integer rating values of reviews created in the
                // range. It is 0 when the rider has no reviews there.
                var AverageRating = rating?.AverageRating ?? 0;
                // totalOrdersInPeriod is the sum of the five counts taken. With counts 40, 30, 20,
                // 6 and 4 the total is 100, so the rider with 40 gets OrderPercentage 40.00. An
                // average rating of 4.5 gives a RatingPercentage of 4.5 / 100 * 100 = 4.50.
                var RatingPercentage = totalOrdersInPeriod > 0
                    ? Math.Round(AverageRating / totalOrdersInPeriod * 100, 2)
                    : 0;
                var riderDto = new Top5RiderCountDto
                {
                    Id = rider.Id,
                    Name = rider.User.Name,
                    OrderCount = topRider.Count,
                    Rating = AverageRating,
                    RatingPercentage = RatingPercentage,
                    OrderPercentage = orderPercentage
                };

                result.Add(riderDto);
            }

            // Sort by order percentage descending and take top 5
            return result
                .OrderByDescending(r => r.OrderPercentage)
                .Take(5)
                .ToList();
        }
        catch (Exception ex)
        {
            throw new Exception("Error fetching top riders with percentages.", ex);
        }
    }
    /// <summary>
    /// For each rider, averages the review ratings within the range. The result carries the day of
    /// week of the rider user's CreatedAt, not of any review. Without dates, the range is the
    /// current Monday-to-Sunday week, ending one tick before the next Monday.
    /// </summary>
    public async Task<List<DayWiseAverageRatingDto>> GetAverageRatingsByRiderAndDayAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Calculate the start of the current week (Monday)
        var startOfWeek = DateTime.UtcNow.Date.AddDays(-(int)DateTime.Today.DayOfWeek + (int)DayOfWeek.Monday);

        // Adjust Sunday to be the last day of the week (DayOfWeek.Sunday = 0)
        if (DayOfWeek.Sunday == DateTime.Today.DayOfWeek)
        {
            // DayOfWeek numbers Sunday as 0, so on a Sunday the formula above gives -0 + 1, which
            // is the next Monday. Going back 7 days yields the Monday that started this week. On a
            // Wednesday (3) the formula gives -3 + 1 = -2 days, which is already that week's
            // Monday.
            startOfWeek = startOfWeek.AddDays(-7);
        }

        var rangeStart = startDate ?? startOfWeek;
        var rangeEnd = endDate ?? startOfWeek.AddDays(7).AddTicks(-1);

        // The average is cast to decimal?, so a rider with no reviews in range gets null, which
        // becomes 0 below. TotalReviews counts every review of the rider, regardless of the range.
        var technicians = await Queryable
            .Select(c => new
            {
                c.Id,
                c.User.Name,
                c.User.CreatedAt,
                AverageRating = (decimal?)_context.RiderCustomerReviews
                    .Where(r => r.Order.RiderId == c.Id &&
                               r.CreatedAt >= rangeStart &&
                               r.CreatedAt <= rangeEnd)
                    .Average(r => (int)r.Rating),
                TotalReviews = _context.RiderCustomerReviews.Count(r => r.Order.RiderId == c.Id)
            })
            .ToListAsync(cancellationToken);

        return technicians.Select(c => new DayWiseAverageRatingDto
        {
            Id = c.Id,
            Name = c.Name,
            DayOfWeek = c.CreatedAt.DayOfWeek,
            Ratings = c.AverageRating ?? 0
        }).ToList();
    }
    /// <summary>
    /// Builds a chart payload of one rider's daily average ratings. Dates holds each day of the
    /// range as "MMM dd". Ratings holds one entry per rider key, each with a string array aligned
    /// to Dates. Days with no review get a placeholder under a null key, which appears as the
    /// "None" series.
    /// </summary>
    public async Task<ExpandoObject> GetAverageRatingsByRiderAndDayAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
    {
        DateTime startDate, endDate;
        DateTime now = DateTime.UtcNow.Date;

        // Determine date range based on EnumWeekFilter
        switch (dto.EnumWeekFilter)
        {
            case EnumWeekFilter.ThisWeek:
                // On a Wednesday (3) this spans Monday (-2 days) to Sunday (+4 days). On a Sunday
                // (0) it spans the next Monday (+1) to the Sunday seven days on, because this
                // switch does not shift Sundays back.
                startDate = now.AddDays(-(int)now.DayOfWeek + (int)DayOfWeek.Monday);
                endDate = now.AddDays(7 - (int)now.DayOfWeek);
                break;
            case EnumWeekFilter.LastWeek:
                // On a Wednesday this goes 3 - 1 + 7 = 9 days back, to the previous week's Monday.
                // The end is six days after that, its Sunday.
                DateTime lastWeekStart = now.AddDays(-(int)now.DayOfWeek + (int)DayOfWeek.Monday - 7);
                startDate = lastWeekStart;
                endDate = lastWeekStart.AddDays(6);
                break;
            // Last30Days covers 31 calendar days including today, and Last60Days covers 61.
            case EnumWeekFilter.Last30Days:
                startDate = now.AddDays(-30);
                endDate = now;
                break;
            case EnumWeekFilter.Last60Days:
                startDate = now.AddDays(-60);
                endDate = now;
                break;
            default:
                // Any other filter uses the DTO's dates, each defaulting on its own. A missing
                // start means seven days back, and a missing end means today.
                startDate = dto.StartDate ?? now.AddDays(-7);
                endDate = dto.EndDate ?? now;
                break;
        }

        // Fetch reviews for the given RiderId and date range
        var reviews = await _context.RiderCustomerReviews
            .Where(r => r.Order.RiderId == dto.RiderId && r.CreatedAt >= startDate && r.CreatedAt <= endDate)
            .GroupBy(r => new { r.CreatedAt.Date, r.Order.RiderId })
            .Select(g => new
            {
                Date = g.Key.Date,
                RiderId = g.Key.RiderId,
                AverageRating = g.Average(r => (int)r.Rating)
            })
            .ToListAsync(cancellationToken);

        // Fetch technician names for the reviewed techniciansIds
        var technicianIds = reviews.Where(r => r.RiderId != null).Select(r => r.RiderId!.Value).Distinct().ToList();
        // Declared dynamic because the two branches fill it through different queries. Both
        // branches produce a dictionary from rider id to the user's name.
        dynamic technicianNames;

        // Line graphs read the names directly. The other branch also computes overall averages and
        // review counts per rider, but only Id and Name reach the dictionary.
        if (dto.GraphType == GraphType.Line)
        {
            technicianNames = await _context.Riders
                .Where(c => technicianIds.Contains(c.Id))
                .ToDictionaryAsync(c => c.Id, c => c.User.Name, cancellationToken);
        }
        else
        {
            technicianNames = (await _context.Riders
                .Where(c => technicianIds.Contains(c.Id))
                .Select(c => new
                {
                    c.Id,
                    c.User.Name,
                    AverageRating = (double?)_context.RiderCustomerReviews
                        .Where(r => r.Order.RiderId == c.Id)
                        .Average(r => (int)r.Rating) ?? 0,
                    TotalReviews = _context.RiderCustomerReviews
                        .Count(r => r.Order.RiderId == c.Id)
                })
                .ToListAsync(cancellationToken)).ToDictionary(c => c.Id, c => c.Name);
        }

        // Create ExpandoObject dynamically
        dynamic response = new ExpandoObject();

        // Step 1: Prepare the list of dates in the reviews
        var reviewDates = reviews.Select(r => r.Date).Distinct().ToList();

        // Step 2: Create a list of dates from startDate to endDate
        List<DateTime> allDates = new List<DateTime>();
        // Adds one entry per day from startDate to endDate inclusive, stepping a whole day each
        // time.
        for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
        {
            allDates.Add(date);
        }

        // Step 3: Add views as month names
        response.Dates = allDates.Select(date => date.ToString("MMM dd")).ToList();

        // Step 4: Ensure all dates are covered by adding technicians for each date
        foreach (var date in allDates)
        {
            // Placeholder rows use the same anonymous shape as the query rows so they can join the
            // same list. Their null RiderId groups them under "None" with a rating of 0.
            if (!reviewDates.Contains(date))
            {
                // If no review exists for this date, add a placeholder
                reviews.Add(new
                {
                    Date = date,
                    RiderId = (Guid?)null,
                    AverageRating = 0.0,
                });
            }
        }

        // Step 5: Group reviews by technician
        var ratingsByTechnician = reviews
            .GroupBy(r => r.RiderId)
            .Select(g => new
            {
                TechnicianId = g.Key,
                Name = g.Key != null ? technicianNames[g.Key.Value] : "None",
                Rating = new string[allDates.Count] // Prepare an array to store ratings for each date
            })
            .ToList();

        // Step 6: Fill in ratings for each technician for the corresponding dates
        foreach (var technician in ratingsByTechnician)
        {
            foreach (var review in reviews.Where(r => r.RiderId == technician.TechnicianId))
            {
                // Each position is found by matching the formatted "MMM dd" text against its first
                // occurrence in Dates. Slots that no review fills stay null in the Rating array.
                int index = response.Dates.IndexOf(review.Date.ToString("MMM dd"));
                if (index >= 0)
                {
                    technician.Rating[index] = review.AverageRating.ToString();
                }
            }
        }

        // Step 7: Set the ratings by technician for the response
        response.Ratings = ratingsByTechnician;
        return response;
    }
    /// <summary>
    /// Returns one DashboarRevenue per rider from Queryable. Each holds a single TopRiders entry
    /// with that rider's summed RiderRevenueFromOrder for orders created in the range. DayOfWeek
    /// comes from the rider user's CreatedAt. The default range is the current Monday-to-Sunday
    /// week, as in GetAverageRatingsByRiderAndDayAsync.
    /// </summary>
    public async Task<List<DashboarRevenue>> GetAllRidersRevenueByDayAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Calculate the start of the current week (Monday)
        var startOfWeek = DateTime.UtcNow.Date.AddDays(-(int)DateTime.Today.DayOfWeek + (int)DayOfWeek.Monday);

        // Adjust Sunday to be the last day of the week (DayOfWeek.Sunday = 0)
        if (DayOfWeek.Sunday == DateTime.Today.DayOfWeek)
        {
            startOfWeek = startOfWeek.AddDays(-7);
        }

        var rangeStart = startDate ?? startOfWeek;
        var rangeEnd = endDate ?? startOfWeek.AddDays(7).AddTicks(-1);

        // Revenue is accumulated as a double starting from 0.0, so a rider with no orders in range
        // gets 0.
        var Kitchens = await Queryable.Select(c => new
        {
            c.Id,
            c.User.Name,
            c.User.CreatedAt,
            Renvue = _context.Orders.Where(o => o.CreatedAt >= rangeStart && o.CreatedAt <= rangeEnd && o.RiderId == c.Id).AsEnumerable()
            .Aggregate(0.0, (prev, next) => prev + (double)next.RiderRevenueFromOrder),
        }).ToListAsync(cancellationToken);

        var datalist = new List<DashboarRevenue>();

        foreach (var Kitchen in Kitchens)
        {
            var revenue = new DashboarRevenue();
            var topPartnerData = new DataObject.DTOs.SuperAdmin.Dashboard.TopPartnerData();

            revenue.DayOfWeek = Kitchen.CreatedAt.DayOfWeek;
            revenue.Renvue = Kitchen.Renvue;

            topPartnerData.Id = Kitchen.Id;
            topPartnerData.KitchenName = Kitchen.Name;
            topPartnerData.DayOfWeek = Kitchen.CreatedAt.DayOfWeek;
            topPartnerData.Renvue = Kitchen.Renvue;

            revenue.TopRiders.Add(topPartnerData);

            datalist.Add(revenue);
        }

        return datalist;
    }

    /// <summary>
    /// Builds a daily revenue chart for the orders of dto.CustomerId in the chosen range. Dates and
    /// Renvues are parallel lists with one entry per day. TechnicianNames carries one row per
    /// matching order with its rider id, name, grand total and overall rider rating, or the single
    /// string "None" when no order matches.
    /// </summary>
    public async Task<ExpandoObject> GetRiderRevenueGraphAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
    {
        DateTime startDate, endDate;
        DateTime now = DateTime.UtcNow.Date;
        // Determine the date range based on EnumWeekFilter
        switch (dto.EnumWeekFilter)
        {
            case EnumWeekFilter.ThisWeek:
                startDate = now.AddDays(-(int)now.DayOfWeek + (int)DayOfWeek.Monday);
                endDate = now.AddDays(7 - (int)now.DayOfWeek);
                break;
            case EnumWeekFilter.LastWeek:
                DateTime lastWeekStart = now.AddDays(-(int)now.DayOfWeek + (int)DayOfWeek.Monday - 7);
                startDate = lastWeekStart;
                endDate = lastWeekStart.AddDays(6);
                break;
            case EnumWeekFilter.Last30Days:
                startDate = now.AddDays(-30);
                endDate = now;
                break;
            case EnumWeekFilter.Last60Days:
                startDate = now.AddDays(-60);
                endDate = now;
                break;
            default:
                startDate = dto.StartDate ?? now.AddDays(-7);
                endDate = dto.EndDate ?? now;
                break;
        }
        var dateCollection = new List<DateTime>();
        DateTime startloopDate = startDate;
        DateTime endloopDate = endDate;
        // Builds an inclusive day list: a Last30Days range gives 31 days, and so 31 values in both
        // Dates and Renvues.
        for (DateTime date = startloopDate; date <= endloopDate; date = date.AddDays(1))
        {
            dateCollection.Add(date);
        }
        // One row per order, so a rider appears once for each of their orders. Its AverageRating
        // spans all of that rider's reviews, not just those in the range.
        var techInfoByOrder = await _context.Orders
            .Where(o => o.CustomerId == dto.CustomerId && o.CreatedAt >= startDate && o.CreatedAt <= endDate)
            .Select(o => new
            {
                Id = o.RiderId,
                Name = o.Rider.User.Name,
                o.GrandTotal,
                AverageRating = (decimal?)_context.CustomerRiderReviews.Where(r => r.Order.RiderId == o.RiderId).Average(r => (int)r.Rating)
            })
            .ToListAsync(cancellationToken);

        // Uses the same filter as the query above, but keeps CreatedAt so orders can be bucketed
        // by day in memory.
        var revenueList = await _context.Orders
            .Where(o => o.CustomerId == dto.CustomerId && o.CreatedAt >= startDate && o.CreatedAt <= endDate)
            .Select(o => new
            {
                o.Rider.User.Name,
                o.CreatedAt,
                o.GrandTotal,
                AverageRating = (decimal?)_context.CustomerRiderReviews.Where(r => r.Order.RiderId == o.RiderId).Average(r => (int)r.Rating)
            })
            .ToListAsync(cancellationToken);

        var revenueData = new List<decimal>();
        var technicianNames = new List<string>();
        var dates = new List<string>();

        foreach (var date in dateCollection)
        {
            // Each day is the half-open window [date, date + 1 day), so an order at exactly
            // midnight falls into the later day. Days without orders sum to 0.
            var revenue = revenueList.Where(a => a.CreatedAt >= date && a.CreatedAt < date.AddDays(1))
                .Sum(a => a.GrandTotal);

            revenueData.Add(revenue);

            technicianNames.Add(revenueList.Where(a => a.CreatedAt >= date && a.CreatedAt < date.AddDays(1))
                .Select(a => a.Name)
                .FirstOrDefault() ?? "");

            dates.Add(date.ToString("MMM dd"));
        }

        dynamic dynamicResponse = new ExpandoObject();

        dynamicResponse.TechnicianNames = techInfoByOrder;

        // Enumerable.Any is called statically because extension methods cannot be bound on a
        // dynamic receiver.
        if (!Enumerable.Any(dynamicResponse.TechnicianNames))
        {
            dynamicResponse.TechnicianNames = new List<string> { "None" };
        }

        dynamicResponse.Dates = dates;

        dynamicResponse.Renvues = revenueData;

        return dynamicResponse;
    }
    /// <summary>
    /// Ranks riders by complaint count in the range. The query keeps the top 100 groups, and the
    /// top five are taken after joining rider details. A missing date falls back to
    /// DateTime.MinValue or MaxValue, which leaves that side of the range unbounded.
    /// </summary>
    public async Task<List<Top5RidersWithComplaintPercentageDto>> GetTop5RidersWithMostComplaintsAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        try
        {
            // Apply date range filtering
            var actualStartDate = startDate ?? DateTime.MinValue;
            var actualEndDate = endDate ?? DateTime.MaxValue;
            // Get complaint statistics by user
            var complaintStats = await _context.RiderComplaints
            .AsNoTracking()
            .Where(c => c.CreatedAt >= actualStartDate && c.CreatedAt <= actualEndDate)
            .GroupBy(c => c.RiderId)
            .Select(g => new
            {
                TechnicianId = g.Key,
                ComplaintCount = g.Count()
            })
            .OrderByDescending(x => x.ComplaintCount)
            .Take(100)
            .ToListAsync(cancellationToken);
            if (!complaintStats.Any())
            {
                return new List<Top5RidersWithComplaintPercentageDto>();
            }
            // Get user details for the top complaint holders
            var technicianIds = complaintStats.Select(c => c.TechnicianId).ToList();
            // Riders are loaded with their User so the name, image, first name and rating can be
            // read below.
            var riders = await _context.Riders
            .Include(r => r.User)
            .Where(r => technicianIds.Contains(r.Id))
            .ToListAsync(cancellationToken);
            // Calculate total complaints across all users in the period
            var totalComplaints = complaintStats.Sum(c => c.ComplaintCount);
            // Get rating information for the top 5 riders in the same period
            var ratings = await _context.RiderComplaints
            .Where(r => technicianIds.Contains(r.RiderId) &&
            r.CreatedAt >= actualStartDate && r.CreatedAt <= actualEndDate)
            .GroupBy(r => r.RiderId)
            .Select(g => new
            {
                RiderId = g.Key,
                TotalReviews = g.Count(),
                Resolved = g.Where(g => g.Status == Complaints_Status.Resolved).Count()
            })
            .ToListAsync(cancellationToken);
            // Map to DTOs
            var result = new List<Top5RidersWithComplaintPercentageDto>();
            // For each complaint holder, TotalReviews is its complaint count in the range and
            // ResolvedCount is the number with Resolved status. Both are 0 when no matching group
            // exists.
            foreach (var complaint in complaintStats)
            {
                var rider = riders.FirstOrDefault(r => r.Id == complaint.TechnicianId);
                if (rider == null) continue;
                var rating = ratings.FirstOrDefault(r => r.RiderId == complaint.TechnicianId);
                // TotalOrders repeats the complaint count, and AverageOrderValue is fixed at 0. A
                // null user Rating is reported as 2, and a null FirstName as an empty string.
                var userDto = new Top5RidersWithComplaintPercentageDto
                {
                    Id = rider.Id,
                    Name = rider.User.Name,
                    ImageUrl = rider.User.ImageUrl,
                    ComplaintCount = complaint.ComplaintCount,
                    TotalOrders = complaint.ComplaintCount,
                    AverageOrderValue = 0,
                    Username = rider.User.FirstName ?? string.Empty,
                    Rating = rider.User.Rating ?? 2,
                    TotalReviews = rating?.TotalReviews ?? 0,
                    ResolvedCount = rating?.Resolved ?? 0
                };
                result.Add(userDto);
            }
            // Sort by complaint count descending and limit to top 5
            return result.OrderByDescending(c => c.ComplaintCount)
            .Take(5)
            .ToList();
        }
        catch (Exception ex)
        {
            throw new Exception("Error fetching top 5 users with most complaints and percentages.", ex);
        }
    }
    /// <summary>
    /// Counts the rider's Completed orders. The date range applies only when both bounds are given;
    /// with only one bound the count covers all dates.
    /// </summary>
    public async Task<int> GetTotalDeliveredOrdersByRiderIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        int totalOrders;
        if (startDate.HasValue && endDate.HasValue)
        {
            totalOrders = await _context.Orders
       .CountAsync(o => o.RiderId == RiderId && o.Status == Order_Status.Completed &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value, cancellationToken);
        }
        else
        {
            totalOrders = await _context.Orders
            .CountAsync(o => o.RiderId == RiderId && o.Status == Order_Status.Completed, cancellationToken);
        }
        return totalOrders;
    }
    /// <summary>
    /// Follows the same date rule as the completed count, but counts orders of any status.
    /// </summary>
    public async Task<int> GetTotalOrdersByRiderIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        int totalOrders;
        if (startDate.HasValue && endDate.HasValue)
        {
            totalOrders = await _context.Orders
       .CountAsync(o => o.RiderId == RiderId &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value, cancellationToken);
        }
        else
        {
            totalOrders = await _context.Orders
            .CountAsync(o => o.RiderId == RiderId, cancellationToken);
        }
        return totalOrders;
    }
    /// <summary>
    /// Sums RiderRevenueFromOrder over Completed orders, applying the range only when both bounds
    /// are given.
    /// </summary>
    public async Task<decimal> GetTotalEarningByRiderIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        decimal totalEarning;
        if (startDate.HasValue && endDate.HasValue)
        {
            totalEarning = await _context.Orders
       .Where(o => o.RiderId == RiderId && o.Status == Order_Status.Completed &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value)
       .SumAsync(o => o.RiderRevenueFromOrder, cancellationToken);
        }
        else
        {
            totalEarning = await _context.Orders
            .Where(o => o.RiderId == RiderId && o.Status == Order_Status.Completed)
           .SumAsync(o => o.RiderRevenueFromOrder, cancellationToken);
        }
        return totalEarning;
    }
    /// <summary>
    /// Returns the rider's name and image with the average rating and review count for the range.
    /// Each missing bound defaults on its own: the start to seven days ago and the end to now, in
    /// local time. Returns null when the rider does not exist, and a zero rating and count when the
    /// rider has no reviews in range.
    /// </summary>
    public async Task<AverageRatingDto> GetAverageRatingsByRiderIdAndDayAsync(Guid id, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Set default date range if not provided
        DateTime actualStartDate;
        DateTime actualEndDate;
        if (!startDate.HasValue && !endDate.HasValue)
        {
            actualStartDate = DateTime.Now.AddDays(-7);
            actualEndDate = DateTime.Now;
        }
        else
        {
            actualStartDate = startDate ?? DateTime.Now.AddDays(-7);
            actualEndDate = endDate ?? DateTime.Now;
        }
        var review = await _context.RiderCustomerReviews
        .Where(a => a.Order.RiderId == id && a.CreatedAt >= actualStartDate && a.CreatedAt <= actualEndDate)
        .GroupBy(r => r.Order.RiderId)
        .Select(c => new
        {
            Id = c.Key,
            AverageRating = (decimal?)c.Average(r => (int)r.Rating),
            TotalReviews = c.Count()
        }).FirstOrDefaultAsync(cancellationToken);
        var Riders = await _context.Riders.AsNoTracking().Where(a => a.Id == id)
        .Select(a => new RidersReview
        {
            Id = a.Id,
            Name = a.User.Name,
            ImageUrl = a.User.ImageUrl,
        })
        .FirstOrDefaultAsync(cancellationToken);
        if (Riders is null)
        {
            return null!;
        }
        if (review == null)
        {
            return new AverageRatingDto
            {
                RiderReview = Riders,
                AverageRating = 0,
                TotalReviews = 0
            };
        }
        return new AverageRatingDto
        {
            RiderReview = Riders,
            AverageRating = review.AverageRating ?? 0,
            TotalReviews = review.TotalReviews
        };
    }

    /// <summary>
    /// Sums GrandTotal, not the rider's share, over Completed orders. The range applies only when
    /// both bounds are given.
    /// </summary>
    public async Task<decimal> GetRiderRevenueAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        if (startDate.HasValue && endDate.HasValue)
        {
            return await _context.Orders
                .Where(o => o.RiderId == RiderId && o.Status == Order_Status.Completed && o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value)
                .SumAsync(o => o.GrandTotal, cancellationToken);
        }
        else
        {
            return await _context.Orders
                .Where(o => o.RiderId == RiderId && o.Status == Order_Status.Completed)
                .SumAsync(o => o.GrandTotal, cancellationToken);
        }
    }
    /// <summary>
    /// Counts Cancelled orders, following the same both-or-neither date rule.
    /// </summary>
    public async Task<int> GetTotalCancelledOrdersByRiderIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        int totalOrders;
        if (startDate.HasValue && endDate.HasValue)
        {
            totalOrders = await _context.Orders
       .CountAsync(o => o.RiderId == RiderId && o.Status == Order_Status.Cancelled &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value, cancellationToken);
        }
        else
        {
            totalOrders = await _context.Orders
            .CountAsync(o => o.RiderId == RiderId && o.Status == Order_Status.Cancelled, cancellationToken);
        }
        return totalOrders;
    }
    /// <summary>
    /// Lists reviews rated at or below Three, applying each date bound only when it is present.
    /// Each row holds the customer name, the review date without its time, and the comment. Errors
    /// are rethrown wrapped in a general Exception, with the original as the inner exception.
    /// </summary>
    public async Task<List<RiderNegativeComments>> GetRidersNegativeCommentByIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        try
        {
            return await _context.CustomerRiderReviews.AsNoTracking()
                .Where(r => r.Order.RiderId == RiderId && r.Rating <= Rating_Type.Three
                    && (!startDate.HasValue || r.CreatedAt >= startDate.Value)
                    && (!endDate.HasValue || r.CreatedAt <= endDate.Value))
                .Select(r => new RiderNegativeComments
                {
                    Name = r.Customer.User.Name,
                    Date = DateOnly.FromDateTime(r.CreatedAt),
                    Comments = r.Comment!,
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            throw new Exception("Error fetching negative reviews.", ex);
        }
    }
    /// <summary>
    /// Per-rider version of GetRiderRevenueGraphAsync. Both dates are required: startDate!.Value or
    /// endDate!.Value throws InvalidOperationException when that date is null. The result has the
    /// same Dates, Renvues and TechnicianNames layout, with Renvues summing GrandTotal by day.
    /// </summary>
    public async Task<ExpandoObject> GetRiderRevenueByIdAsync(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        var dateCollection = new List<DateTime>();
        DateTime startloopDate = startDate!.Value;
        DateTime endloopDate = endDate!.Value;
        for (DateTime date = startloopDate; date <= endloopDate; date = date.AddDays(1))
        {
            dateCollection.Add(date);
        }
        var techInfoByOrder = await _context.Orders
            .Where(o => o.RiderId == RiderId && o.CreatedAt >= startDate && o.CreatedAt <= endDate)
            .Select(o => new
            {
                Id = o.RiderId,
                Name = o.Rider.User.Name,
                o.GrandTotal,
                AverageRating = (decimal?)_context.CustomerRiderReviews.Where(r => r.Order.RiderId == o.RiderId).Average(r => (int)r.Rating)
            })
            .ToListAsync(cancellationToken);
        var revenueList = await _context.Orders
            .Where(o => o.RiderId == RiderId && o.CreatedAt >= startDate && o.CreatedAt <= endDate)
            .Select(o => new
            {
                o.Rider.User.Name,
                o.CreatedAt,
                o.GrandTotal,
                AverageRating = (decimal?)_context.CustomerRiderReviews.Where(r => r.Order.RiderId == o.RiderId).Average(r => (int)r.Rating)
            })
            .ToListAsync(cancellationToken);
        var revenueData = new List<decimal>();
        var technicianNames = new List<string>();
        var dates = new List<string>();
        foreach (var date in dateCollection)
        {
            var revenue = revenueList.Where(a => a.CreatedAt >= date && a.CreatedAt < date.AddDays(1))
                .Sum(a => a.GrandTotal);
            revenueData.Add(revenue);
            technicianNames.Add(revenueList.Where(a => a.CreatedAt >= date && a.CreatedAt < date.AddDays(1))
                .Select(a => a.Name)
                .FirstOrDefault() ?? "");
            dates.Add(date.ToString("MMM dd"));
        }
        dynamic dynamicResponse = new ExpandoObject();
        dynamicResponse.TechnicianNames = techInfoByOrder;
        // Replaces the per-order rows with a single "None" entry when the rider has no orders in
        // range.
        if (!techInfoByOrder.Any())
        {
            dynamicResponse.TechnicianNames = new List<string> { "None" };
        }
        dynamicResponse.Dates = dates;
        dynamicResponse.Renvues = revenueData;
        return dynamicResponse;
    }
    /// <summary>
    /// Filters, orders and pages wallet transactions. queryFilter and orderBy are both applied
    /// unconditionally. The total is counted before paging, and PageNumber is 1-based, as in
    /// RiderOrders.
    /// </summary>
    public async Task<(List<DataObject.DTOs.Kitchen.WalletTransactionViewModel>, int)> GetWalletHistoryAsync(
        System.Linq.Expressions.Expression<Func<WalletTransaction, bool>> queryFilter,
        Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>> orderBy,
        Shared.Models.Pagination.PaginationFilter validFilter,
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        var query = _context.WalletTransactions.AsQueryable();
        if (asNoTracking)
        {
            query = query.AsNoTracking();
        }
        query = query.Where(queryFilter);
        query = orderBy(query);
        var totalRecords = await query.CountAsync(cancellationToken);
        var pagedData = await query
            .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
            .Take(validFilter.PageSize)
            .Select(t => new DataObject.DTOs.Kitchen.WalletTransactionViewModel
            {
                CreatedDate = t.TransactionDate,
                Amount = t.Amount,
                PaymentMethod = t.PaymentMethod ?? string.Empty,
                Status = t.Status,
                Type = t.TransactionType,
                WalletId = t.WalletId
            })
            .ToListAsync(cancellationToken);
        return (pagedData, totalRecords);
    }
    /// <summary>
    /// Stages the insert only; the row is written when the context is saved.
    /// </summary>
    public async Task AddRiderDocumentAsync(RiderDocuments riderDocuments, CancellationToken cancellationToken)
    {
        await _context.RiderDocuments.AddAsync(riderDocuments, cancellationToken);
    }
    public async Task AddCustomerReviewAsync(RiderCustomerReview review, CancellationToken cancellationToken)
    {
        await _context.RiderCustomerReviews.AddAsync(review, cancellationToken);
    }
    public async Task AddAvailabilityLogAsync(RiderAvailabilityLog riderAvailabilityLog, CancellationToken cancellationToken)
    {
        await _context.RiderAvailabilityLogs.AddAsync(riderAvailabilityLog, cancellationToken);
    }
    /// <summary>
    /// Marks every notification of the rider as read in one database UPDATE. It runs immediately
    /// and bypasses entities already tracked by the context.
    /// </summary>
    public async Task UpdateReadAllNotificationsAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        await _context.AppRiderNotifications.Where(k => k.RiderId == RiderId)
        .ExecuteUpdateAsync(k => k.SetProperty(d => d.IsRead, true), cancellationToken);
    }
    /// <summary>
    /// Only marks the entity as modified. It runs synchronously and saves nothing.
    /// </summary>
    public void UpdateNotificationAsync(AppRiderNotification appNotification)
    {
        _context.AppRiderNotifications.Update(appNotification);
    }
    /// <summary>
    /// Runs a DELETE against the database at once, without loading rows or waiting for SaveChanges.
    /// The same holds for the other ExecuteDelete helpers below.
    /// </summary>
    public async Task DeleteRiderVehiclesAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        await _context.RiderVehicles.Where(vehicle => vehicle.RiderId == RiderId)
        .ExecuteDeleteAsync(cancellationToken);
    }
    /// <summary>
    /// Loads the matching documents and marks them for removal. The rows are deleted only when the
    /// context is saved.
    /// </summary>
    public async Task DeleteRiderDocumentImages(Guid[] ids, CancellationToken cancellationToken)
    {
        var documents = await _context.RiderDocuments.Where(k => ids.Contains(k.Id)).ToListAsync(cancellationToken);
        _context.RiderDocuments.RemoveRange(documents);
    }
    public async Task DeleteRiderDocumentsAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        await _context.RiderDocuments.Where(vehicle => vehicle.RiderId == RiderId)
        .ExecuteDeleteAsync(cancellationToken);
    }
    public async Task DeleteRiderNotificationsAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        await _context.AppRiderNotifications.Where(vehicle => vehicle.RiderId == RiderId)
        .ExecuteDeleteAsync(cancellationToken);
    }
    public async Task DeleteRiderWorkLogsAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        await _context.RiderAvailabilityLogs.Where(vehicle => vehicle.RiderId == RiderId)
        .ExecuteDeleteAsync(cancellationToken);
    }
    /// <summary>
    /// Marks the rider for removal if found and does nothing otherwise. The delete happens when the
    /// context is saved.
    /// </summary>
    public async Task DeleteRiderAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        var technician = await _context.Riders.FirstOrDefaultAsync(w => w.Id == RiderId, cancellationToken);
        if(technician is not null)
        {
            _context.Riders.Remove(technician);
        }
    }
    /// <summary>
    /// Marks the single document for removal; RemoveRange accepts it as a one-item params array.
    /// </summary>
    public void DeleteDocumentAsync(RiderDocuments riderDocuments)
    {
        _context.RiderDocuments.RemoveRange(riderDocuments);
    }
}
