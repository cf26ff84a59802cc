/*
 * Reads and updates rider data for dashboards, reports and scheduled upkeep through an Entity
 * Framework Core context. Many reads build a filtered query, load it with ToListAsync, and then
 * group, average and rank the rows in memory, joining user rows to attach names. The two rating
 * report methods expand a date range into days or months and fill gaps with zeros. They return
 * daily rows for ranges of seven days or fewer and monthly rows otherwise. Update methods load
 * rider, user or break-log entities, change them, and write them with one SaveChangesAsync call,
 * except the vehicle method, which issues one bulk update. Nothing is kept between calls except
 * the shared context.
 */
using Solvono.DataObject.DTOs.CashOnDeliverySetting;
using Solvono.DataObject.DTOs.Farm;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.ProcessRider;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.DTOs.SuperAdmin.User;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.DTOs.Wallet;
using Solvono.DataObject.Context;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using System.Linq.Expressions;
namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Repository for Rider entities that adds reporting and status queries on top of the generic
    /// repository. Every method reads or writes through the shared _context, and many read-only
    /// queries use AsNoTracking so that loaded rows are not tracked for saving.
    /// </summary>
    public class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {

        /// <summary>
        /// Returns seven DashboarRevenue rows for each rider with a non-null rider id, one per
        /// weekday. Each row holds that rider's summed transaction amounts for that weekday within
        /// the optional date bounds, and weekdays with no transactions keep Progress 0.
        /// </summary>
        public async Task<List<DashboarRevenue>> GetTotalRevenueForDashboard(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // Wallet transactions are inner-joined to orders to find the rider, so a transaction
            // with no matching order is dropped. A null bound turns its filter off, and the whole
            // filtered set is loaded before any grouping.
            var data = await _context.WalletTransactions.AsNoTracking()
                .Join(
                    _context.Orders.AsNoTracking(),
                    wt => wt.OrderId,
                    o => o.Id,
                    (wt, o) => new
                    {
                        RiderId = o.RiderId,
                        wt.TransactionDate,
                        wt.Amount
                    }
                )
                .Where(wt => !startDate.HasValue || wt.TransactionDate >= startDate.Value)
                .Where(wt => !endDate.HasValue || wt.TransactionDate <= endDate.Value)
                .ToListAsync(cancellationToken);

            // The distinct rider ids can include null for orders without a rider; that group's
            // totals are computed but not stored below.
            var riderIds = data.Select(wt => wt.RiderId).Distinct().ToList();

            var riders = new Dictionary<Guid, List<DashboarRevenue>>();

            foreach (var RidersId in riderIds)
            {
                // Seeds all seven weekdays at zero, keyed by day name, so days without
                // transactions still appear. Fresh objects are built on each pass, so riders never
                // share row instances.
                var dayWiseRevenue = Enum.GetValues(typeof(DayOfWeek))
                                         .Cast<DayOfWeek>()
                                         .ToDictionary(day => day.ToString(), day => new DashboarRevenue { DaysOfWeeks = day.ToString(), Progress = 0m });
                // Group revenue by day of the week
                var revenueData = data.Where(wt => wt.RiderId == RidersId)
                    .GroupBy(wt => wt.TransactionDate.DayOfWeek)
                    .Select(g => new
                    {
                        DayOfWeek = g.Key,
                        TotalRevenue = g.Sum(wt => wt.Amount)
                    })
                    .ToList();

                // Update the day-wise revenue dictionary
                foreach (var entry in revenueData)
                {
                    // Example: a rider with 10 and 5 on Monday and 3 on Wednesday ends with Monday
                    // 15, Wednesday 3, and the other five days at 0.
                    dayWiseRevenue[entry.DayOfWeek.ToString()].Progress = entry.TotalRevenue;
                }
                // A null rider id cannot be a dictionary key, so that group's totals are discarded
                // here.
                if (RidersId is not null)
                {
                    riders[RidersId.Value] = dayWiseRevenue.Values.ToList();
                }
            }

            // Concatenates the per-rider lists into blocks of seven. No rider id is set on the
            // rows here, so a rider's rows are identified by their block position.
            List<DashboarRevenue> flattenedList = riders.Values.SelectMany(DashboarRevenue => DashboarRevenue).ToList();
            return flattenedList;
        }

        /// <summary>
        /// Builds the rating chart. A range of seven days or fewer gives per-day average ratings; a
        /// longer range gives per-month averages with up to five best riders per month. An optional
        /// rider id narrows the ratings to that rider.
        /// </summary>
        public async Task<List<DayWiseAverageRatingDto>> GetRiderOverallRatingForReport(DateTimeRangeDto DateTimeRangeDto, Guid? RidersId)
        {
            DateTime? startDate = DateTimeRangeDto.StartDate;
            DateTime? endDate = DateTimeRangeDto.EndDate;

            // Without a start date, the range begins on day 27 of month 9 of the current year; a
            // given date is cut to midnight.
            var currentStartDate = startDate.HasValue
                    ? startDate.Value.Date
                    : new DateTime(DateTime.Now.Year, 9, 27);

            // Without an end date, the range ends today at midnight.
            var currentEndDate = endDate.HasValue
                ? endDate.Value.Date
                : DateTime.Now.Date;

            // One entry per calendar day with both ends included, so 3 June to 9 June gives 9 - 3
            // + 1 = 7 days. If the end falls more than one day before the start, the count is
            // negative and Enumerable.Range throws.
            var allDays = Enumerable.Range(0, (currentEndDate - currentStartDate).Days + 1)
                .Select(days => currentStartDate.AddDays(days).Date)
                .ToList();

            // Both bounds are midnight values, so a row is kept when CreatedOn lies between the
            // start date's midnight and the end date's midnight. Each row is reduced to its
            // calendar date, average rating and rider.
            var ratings = await _context.RiderKPIRatings.AsNoTracking()
                .Where(r => r.CreatedOn >= currentStartDate && r.CreatedOn <= currentEndDate)
                .Where(r => !RidersId.HasValue || r.RiderId == RidersId)
                .Select(r => new
                {
                    Date = r.CreatedOn.Date,
                    Rating = r.AverageRating,
                    RiderId = r.RiderId

                }).ToListAsync();



            // Calculate the average rating for each day that has data
            var ratingData = allDays
                .Select(date => new
                {
                    Date = date,
                    AverageRating = ratings
                        .Where(x => x.Date == date)
                        .Select(x => (decimal?)x.Rating)
                        .DefaultIfEmpty()
                        .Average() ?? 0
                })
                .OrderBy(x => x.Date)
                .ToList();

            // Maps rider id to the user's full name, using Unknown for a null name. This join is
            // not narrowed by the date range or the rider filter, and ToDictionaryAsync throws if
            // two users carry the same rider id.
            var RiderNames = await _context.Users
                .Join(
                    _context.Riders,
                    u => u.RiderId,
                    r => r.Id,
                    (u, r) => new { r.Id, u.FullName }
                )
                .ToDictionaryAsync(x => x.Id, x => x.FullName ?? "Unknown");

            // Groups ratings by calendar month. Each month keeps its overall average and the five
            // riders with the highest average of their own. Reading RiderId.Value later requires
            // those top riders to have non-null ids.
            var monthlyData = ratings
                .GroupBy(r => new { r.Date.Year, r.Date.Month })
                .Select(g => new
                {
                    Month = new DateTime(g.Key.Year, g.Key.Month, 1),
                    AverageRating = g.Select(x => (decimal?)x.Rating).DefaultIfEmpty().Average() ?? 0,
                    Top5Riders = g.GroupBy(x => x.RiderId)
                        .Select(rg => new
                        {
                            RiderId = rg.Key,
                            AverageRating = rg.Average(x => x.Rating)
                        })
                        .OrderByDescending(rg => rg.AverageRating)
                        .Take(5)
                        .ToList()
                })
                .OrderBy(g => g.Month)
                .ToList();

            // Get all the months from start date to end date
            var startMonth = new DateTime(currentStartDate.Year, currentStartDate.Month, 1);
            // Calculate monthly averages for the graph
            var monthlyAvg = Enumerable.Range(0, ((currentEndDate.Year - currentStartDate.Year) * 12) + currentEndDate.Month - currentStartDate.Month + 1)
                .Select(monthIndex =>
                {
                    // The month index steps forward from the first of the start month. The count
                    // is (year difference * 12) + month difference + 1, so 27 Sep 2024 to 10 Feb
                    // 2025 gives 12 + 2 - 9 + 1 = 6 months, September through February.
                    var monthDate = startMonth.AddMonths(monthIndex);
                    // Guards against a generated month starting after the end date; any null
                    // returned here is dropped by the Where below.
                    if (monthDate > currentEndDate)
                    {
                        return null;
                    }
                    // A month without ratings gets average 0 and an empty top-five list, and a
                    // rider id missing from RiderNames shows as Unknown.
                    var monthData = monthlyData.FirstOrDefault(m => m.Month.Year == monthDate.Year && m.Month.Month == monthDate.Month);
                    return new
                    {
                        Month = monthDate.ToString("MMMM yyyy"),
                        AverageRating = monthData?.AverageRating ?? 0,
                        Top5Riders = monthData?.Top5Riders
                        .Select(k => new { Name = RiderNames.TryGetValue(k.RiderId.Value, out var name) ? name : "Unknown", k.AverageRating })
                        .Cast<object>().ToList() ?? new List<object>()
                    };
                })
                .Where(x => x != null)
                .ToList();

            // Month rows are keyed by the first day of the month as MM-dd-yyyy text, so only a day
            // that is the first of its month can match a daily row below.
            var formattedData = monthlyData.Select(m => new
            {
                Date = m.Month.ToString("MM-dd-yyyy"),
                AverageRating = m.AverageRating,
                Top5Riders = m.Top5Riders.Select(k => new { Name = RiderNames.TryGetValue(k.RiderId.Value, out var name) ? name : "Unknown", k.AverageRating }).Cast<object>().ToList()
            }).ToList();

            // Combine daily and monthly data
            var combinedData = ratingData.Select(date => new
            {
                Date = date.Date.ToString("MM-dd-yyyy"),
                AverageRating = date.AverageRating,

                Top5Riders = formattedData.FirstOrDefault(x => x.Date == date.Date.ToString("MM-dd-yyyy"))?.Top5Riders ?? new List<object>()
            }).OrderBy(x => x.Date).ToList();

            List<DayWiseAverageRatingDto> result;

            // Seven or fewer days give one row per day, labelled with the current culture's short
            // day name such as Mon. Top-five lists appear only on a day that is the first of a
            // month. Longer ranges give one row per month, labelled like September 2024 and
            // ordered by that label text.
            if (ratingData.Count() <= 7)
            {
                // Daily data
                result = ratingData.Select(x => new DayWiseAverageRatingDto
                {
                    Date = x.Date.ToString("ddd"),
                    AverageRating = x.AverageRating,
                    Top5Riders = combinedData.FirstOrDefault(y => y.Date == x.Date.ToString("MM-dd-yyyy"))?.Top5Riders ?? new List<object>()
                }).ToList();
            }
            else
            {
                // Monthly data
                result = monthlyAvg.Select(x => new DayWiseAverageRatingDto
                {
                    Date = x!.Month,
                    AverageRating = x.AverageRating,
                    Top5Riders = x.Top5Riders

                }).OrderBy(x => x.Date).ToList();
            }
            return result;
        }
        /// <summary>
        /// Lists every user that has a rider id as a Top5RiderDto. Nothing is filtered, ranked or
        /// limited to five, and the query runs when ToListAsync is awaited.
        /// </summary>
        public async Task<List<Top5RiderDto>> GetTestRiders()
        {
            var rider = _context.Users.Where(u => u.RiderId != null).Select(u => new Top5RiderDto
            {
                Id = u.RiderId,
                Name = u.FullName,
                IsAvailable = u.IsAvailable,
                CreatedOn = u.CreatedOn,
                UpdatedOn = u.UpdatedOn,
                IsActive = u.IsActive,
                IsDeleted = u.IsDeleted
            });

            return await rider.ToListAsync();


        }
        /// <summary>
        /// Returns up to five riders ranked by their mean TotalKPIRating over a window. Both dates
        /// more than one day apart give start to end. Both dates one day or less apart, or only a
        /// start, give start onward with no upper bound. Only an end gives everything up to it, and
        /// neither date gives rows created today.
        /// </summary>
        public async Task<List<RidersKPIRating>> GetTopRatingRiders(DateTime? CurrentStartDate, DateTime? CurrentEndDate)
        {
            // Fetch ratings within the specified date range
            var ratingsQuery = _context.RiderKPIRatings.AsNoTracking();

            if (CurrentStartDate.HasValue)
            {
                if (CurrentEndDate.HasValue)
                {
                    // TotalDays is fractional. 1 May 08:00 to 2 May 08:00 is exactly 1 and falls
                    // into the start-only branch, while 1 May to 3 May is 2 and uses both bounds.
                    var totalDays = (CurrentEndDate.Value - CurrentStartDate.Value).TotalDays;

                    // If the date range is more than 1 day, filter from start date to end date
                    if (totalDays > 1)
                    {
                        ratingsQuery = ratingsQuery
                                        .Where(r => r.CreatedOn >= CurrentStartDate.Value && r.CreatedOn <= CurrentEndDate.Value);
                    }
                    else
                    {
                        // Otherwise, filter based on the start date only
                        ratingsQuery = ratingsQuery
                                        .Where(r => r.CreatedOn >= CurrentStartDate.Value);
                    }
                }
                else
                {
                    // If no end date is provided, filter based on the start date only
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn >= CurrentStartDate.Value);
                }
            }
            else
            {
                if (CurrentEndDate.HasValue)
                {
                    // If no start date is provided, filter based on the end date
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn <= CurrentEndDate.Value);
                }
                else
                {
                    // Comparing CreatedOn.Date with today's date keeps only rows from the current
                    // local day.
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn.Date == DateTime.Now.Date);
                }
            }
            // Fetch the data and group by RiderId
            var ratings = await ratingsQuery.ToListAsync();

            // Each rider's score is the sum divided by the count, so ratings 80 and 90 give 85.
            // Take keeps the five highest, and any tie at the boundary is cut by position.
            var ratingData = ratings
                .GroupBy(r => r.RiderId)
                .Select(g => new
                {
                    riderId = g.Key,
                    TotalKPIRating = g.Sum(x => x.TotalKPIRating) / g.Count()
                })
                .OrderByDescending(x => x.TotalKPIRating)
                .Take(5)
                .ToList();

            // Null rider ids become Guid.Empty, so the set and the join below compare plain Guid
            // keys.
            var riderIds = ratingData.Select(r => r.riderId.GetValueOrDefault(Guid.Empty)).ToHashSet();

            // Runs synchronously with ToList and loads only the users whose rider id is among the
            // top five.
            var users = _context.Users
                .Where(u => riderIds.Contains(u.RiderId.GetValueOrDefault(Guid.Empty)))
                .Select(u => new { u.RiderId, u.FullName, u.IsAvailable })
                .ToList();

            // Inner join, so a top-five rider with no user row is dropped and two users sharing a
            // rider id yield two rows. A null name becomes Unknown, and a null availability
            // becomes false.
            var result = ratingData
                .Join(
                    users,
                    r => r.riderId.GetValueOrDefault(Guid.Empty),
                    u => u.RiderId.GetValueOrDefault(Guid.Empty),
                    (r, u) => new RidersKPIRating
                    {
                        Id = r.riderId.GetValueOrDefault(Guid.Empty),
                        TotalKPIRating = r.TotalKPIRating,
                        RiderName = u.FullName ?? "Unknown",
                        IsAvailable = u.IsAvailable ?? false
                    }
                )
                .OrderByDescending(x => x.TotalKPIRating)
                .ToList();

            return result;
        }
        /// <summary>
        /// Returns the five riders with the most complaints over all time, each with its count and
        /// its share of all complaints. The total is counted first, and when it is zero an empty
        /// list returns before any percentage is divided.
        /// </summary>
        public async Task<List<Top5RidersWithComplaintPercentageDto>> GetLeastRiderWithHighestComplaint()
        {
            // Get total complaints count
            int totalComplaints = await _context.Complaints.CountAsync();

            // Avoid division by zero
            if (totalComplaints == 0)
            {
                return new List<Top5RidersWithComplaintPercentageDto>();
            }

            // Group by RiderId and count complaints, then calculate percentage
            var complaints = await _context.Complaints
                .GroupBy(c => c.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    ComplaintCount = g.Count()
                })
                .OrderByDescending(c => c.ComplaintCount)
                .Take(5)
                .ToListAsync();

            // Get rider names
            var riderIds = complaints.Select(c => c.RiderId).ToList();
            // Names are looked up only for users whose rider id is among the top five. A rider
            // missing here gets Unknown, and two users sharing a rider id make ToDictionaryAsync
            // throw.
            var riders = await _context.Users
                .Where(u => u.RiderId.HasValue && riderIds.Contains(u.RiderId.Value))
                .ToDictionaryAsync(u => u.RiderId.GetValueOrDefault(Guid.Empty), u => u.FullName ?? "Unknown");

            // Compute the percentage and return the riders
            return complaints.Select(c => new Top5RidersWithComplaintPercentageDto
            {
                RiderId = c.RiderId,
                RiderName = riders.TryGetValue(c.RiderId, out var name) ? name : "Unknown",
                ComplaintCount = c.ComplaintCount,
                ComplaintPercentage = Math.Truncate(((double)c.ComplaintCount / totalComplaints) * 100 * 100) / 100
            }).ToList();
        }
        /// <summary>
        /// Same computation as GetLeastRiderWithHighestComplaint. The percentage keeps two decimals
        /// by truncation: 3 of 7 complaints is 42.857..., times 100 is 4285.7, truncated to 4285,
        /// and divided by 100 gives 42.85.
        /// </summary>
        public async Task<List<Top5RidersWithComplaintPercentageDto>> GetRiderWithHighestComplaint()
        {
            // Get total complaints count
            int totalComplaints = await _context.Complaints.CountAsync();

            // Avoid division by zero
            if (totalComplaints == 0)
            {
                return new List<Top5RidersWithComplaintPercentageDto>();
            }

            // Group by RiderId and count complaints, then calculate percentage
            var complaints = await _context.Complaints
                .GroupBy(c => c.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    ComplaintCount = g.Count()
                })
                .OrderByDescending(c => c.ComplaintCount)
                .Take(5)
                .ToListAsync();

            // Get rider names
            var riderIds = complaints.Select(c => c.RiderId).ToList();
            // Complaint RiderId is a plain Guid, as TryGetValue on this Guid-keyed dictionary
            // requires, so no null-rider group arises here.
            var riders = await _context.Users
                .Where(u => u.RiderId.HasValue && riderIds.Contains(u.RiderId.Value))
                .ToDictionaryAsync(u => u.RiderId.GetValueOrDefault(Guid.Empty), u => u.FullName ?? "Unknown");

            // Compute the percentage truncated to two decimal places and return the top 5 riders
            return complaints.Select(c => new Top5RidersWithComplaintPercentageDto
            {
                RiderId = c.RiderId,
                RiderName = riders.TryGetValue(c.RiderId, out var name) ? name : "Unknown",
                ComplaintCount = c.ComplaintCount,
                ComplaintPercentage = Math.Truncate(((double)c.ComplaintCount / totalComplaints) * 100 * 100) / 100
            }).ToList();
        }
        /// <summary>
        /// Ranks up to five riders by mean RestaurantHelpCount per rating row. It uses the same
        /// date-window rules as GetTopRatingRiders and returns the mean as TotalHelpCount.
        /// </summary>
        public async Task<List<RidersKPIRating>> GetRiderWithMostHelpedRestaurant(DateTime? CurrentStartDate, DateTime? CurrentEndDate)
        {
            // Fetch ratings within the specified date range
            var ratingsQuery = _context.RiderKPIRatings.AsNoTracking();

            if (CurrentStartDate.HasValue)
            {
                if (CurrentEndDate.HasValue)
                {
                    // Same fractional-day rule: a span of one day or less keeps only the lower
                    // bound.
                    var totalDays = (CurrentEndDate.Value - CurrentStartDate.Value).TotalDays;

                    // If the date range is more than 1 day, filter from start date to end date
                    if (totalDays > 1)
                    {
                        ratingsQuery = ratingsQuery
                                        .Where(r => r.CreatedOn >= CurrentStartDate.Value && r.CreatedOn <= CurrentEndDate.Value);
                    }
                    else
                    {
                        // Otherwise, filter based on the start date only
                        ratingsQuery = ratingsQuery
                                        .Where(r => r.CreatedOn >= CurrentStartDate.Value);
                    }
                }
                else
                {
                    // If no end date is provided, filter based on the start date only
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn >= CurrentStartDate.Value);
                }
            }
            else
            {
                if (CurrentEndDate.HasValue)
                {
                    // If no start date is provided, filter based on the end date
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn <= CurrentEndDate.Value);
                }
                else
                {
                    ratingsQuery = ratingsQuery
                                    .Where(r => r.CreatedOn.Date == DateTime.Now.Date);
                }
            }
            // The window's ratings are loaded whole and averaged in memory. For example, help
            // counts 4, 6 and 8 over three rows give 18 / 3 = 6.
            var ratings = await ratingsQuery.ToListAsync();

            // Process the data: group by RiderId and calculate averages
            var ratingData = ratings
                .GroupBy(r => r.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    AverageRestaurantHelpCount = g.Sum(x => x.RestaurantHelpCount) / g.Count()
                })
                .OrderByDescending(x => x.AverageRestaurantHelpCount)
                .Take(5)
                .ToList();

            // Get rider details
            var riders = _context.Users
                .Where(u => ratingData.Select(r => r.RiderId).Contains(u.RiderId))
                .Select(u => new { u.RiderId, u.FullName, u.IsAvailable })
                .ToList();

            // Inner join on the nullable rider id, so riders without a user row drop out. Id falls
            // back to Guid.Empty, name to Unknown, and availability to false.
            var result = ratingData
                .Join(
                    riders,
                    r => r.RiderId,
                    u => u.RiderId,
                    (r, u) => new RidersKPIRating
                    {
                        Id = r.RiderId.GetValueOrDefault(),
                        TotalHelpCount = r.AverageRestaurantHelpCount,
                        RiderName = u.FullName ?? "Unknown",
                        IsAvailable = u.IsAvailable ?? false
                    }
                )
                .OrderByDescending(x => x.TotalHelpCount)
                .ToList();

            return result;
        }
        /// <summary>
        /// Builds the KPI report. A range of seven days or fewer gives one row per day; a longer
        /// range gives one row per month. Each row lists up to five riders with their summed
        /// TotalKPIRating and summed pending percentage, and an optional rider id narrows the
        /// ratings.
        /// </summary>
        public async Task<List<DayWiseSummaryDto>> GetTopRatingRidersForReport(DateTimeRangeDto DateTimeRangeDto, Guid? RidersId)
        {
            DateTime? startDate = DateTimeRangeDto.StartDate;
            DateTime? endDate = DateTimeRangeDto.EndDate;
            // Same default range as GetRiderOverallRatingForReport: day 27 of month 9 of the
            // current year to today, with both ends cut to midnight.
            var currentStartDate = startDate.HasValue
                ? startDate.Value.Date
                : new DateTime(DateTime.Now.Year, 9, 27);

            var currentEndDate = endDate.HasValue
                ? endDate.Value.Date
                : DateTime.Now.Date;

            // Fetch all days within the range
            var allDays = Enumerable.Range(0, (currentEndDate - currentStartDate).Days + 1)
                .Select(days => currentStartDate.AddDays(days).Date)
                .ToList();

            // CompletionRate is completed over assigned orders as a percentage, so 8 of 10 gives
            // 80. The date bounds are midnight values, as in the rating report.
            var ratings = await _context.RiderKPIRatings
                 .Where(r => r.CreatedOn >= currentStartDate && r.CreatedOn <= currentEndDate)
                 .Where(r => !RidersId.HasValue || r.RiderId == RidersId).Select(r => new
                 {
                     Date = r.CreatedOn.Date,
                     TotalRatingKPI = r.TotalKPIRating,
                     CompletionRate = (double)r.TotalCompletedOrder / r.TotalAssignedOrder * 100,
                     RiderId = r.RiderId

                 }).ToListAsync();

            var ridersId = ratings.Select(r => r.RiderId).Distinct().ToList();

            // Name lookup for riders that appear in the ratings, keyed by rider id with null
            // mapped to Guid.Empty; the stored name can itself be null.
            var Riders = await _context.Users.Where(u => ridersId.Contains(u.RiderId)).Select(u => new { u.RiderId, u.FullName })
                             .ToDictionaryAsync(key => key.RiderId.GetValueOrDefault(Guid.Empty), value => value.FullName);


            // Calculate the average rating for each day that has data
            var dailyProgressData = allDays.Select(date => new
            {
                Date = date,
                Rider = ratings.Where(x => x.Date == date).GroupBy(x => x.RiderId)
                              .Select(g => new
                              {
                                  RiderId = g.Key,
                                  TotalTasksCompleted = g.Sum(x => x.TotalRatingKPI),
                                  TotalPendingTasks = g.Sum(x => (100 - x.CompletionRate)),
                              })
                               .OrderByDescending(x => x.TotalTasksCompleted)
                               .Take(5)

            })
            .OrderBy(x => x.Date)
            .ToList();


            var dailyData = dailyProgressData
                .Select(x => new
                {
                    Date = x.Date,
                    Rider = x.Rider.Select(k => new
                    {
                        Name = Riders.TryGetValue(k.RiderId.GetValueOrDefault(Guid.Empty), out var name) ? name : "N/A",
                        CompletedTask = (double)k.TotalTasksCompleted,
                        PendingTask = k.TotalPendingTasks,
                    }).OrderByDescending(x => x.CompletedTask).Take(5)
                }).ToList();

            // For each month and rider, TotalTaskCompleted sums TotalKPIRating and
            // TotalPendingTasks sums 100 minus each completion rate. Two rows at 80 and 90 percent
            // therefore give 20 + 10 = 30, and the five highest by KPI sum are kept.
            var monthlyData = ratings
                .GroupBy(r => new { r.Date.Year, r.Date.Month })
                .Select(g => new
                {
                    Month = new DateTime(g.Key.Year, g.Key.Month, 1),
                    Rider = g.GroupBy(x => x.RiderId).Select(g => new
                    {
                        RiderId = g.Key,
                        TotalTaskCompleted = g.Sum(x => x.TotalRatingKPI),
                        TotalPendingTasks = g.Sum(x => (100 - x.CompletionRate)),
                    }).OrderByDescending(x => x.TotalTaskCompleted).Take(5)
                })
                .OrderBy(g => g.Month)
                .ToList();

            // Get all the months from start date to end date
            var startMonth = new DateTime(currentStartDate.Year, currentStartDate.Month, 1);
            // Same month count as the rating report; TakeWhile stops at the first month whose
            // first day is after the end date.
            var allMonths = Enumerable.Range(0, ((currentEndDate.Year - currentStartDate.Year) * 12) + currentEndDate.Month - currentStartDate.Month + 1)
                .Select(monthIndex => new
                {
                    Month = startMonth.AddMonths(monthIndex),
                    monthName = startMonth.AddMonths(monthIndex).ToString("MMMM yyyy")
                })
                .TakeWhile(x => x.Month <= currentEndDate)

                .ToList();
            // Calculate monthly averages for the graph
            var monthlyAvg = allMonths.Select(month =>
            {
                // A month with no ratings yields an empty rider list, and a rider missing from the
                // name lookup shows as N/A.
                var monthData = monthlyData.FirstOrDefault(m => m.Month.Year == month.Month.Year && m.Month.Month == month.Month.Month);
                return new
                {
                    Month = month.monthName,
                    Rider = monthData?.Rider.Select(k => new
                    {
                        Name = Riders.TryGetValue(k.RiderId.GetValueOrDefault(Guid.Empty), out var name) ? name : "N/A",
                        CompletedTask = (double)k.TotalTaskCompleted,
                        PendingTask = k.TotalPendingTasks
                    })
                    .Cast<object>()
                    .ToList() ?? new List<object>()
                };
            }).ToList();

            // Keyed by the first of each month as MM-dd-yyyy, so in the daily shape rider lists
            // appear only on a day that is the first of its month.
            var formattedData = monthlyData.Select(m => new
            {
                Date = m.Month.ToString("MM-dd-yyyy"),
                Rider = m.Rider.Select(k => new
                {
                    Name = Riders.TryGetValue(k.RiderId.GetValueOrDefault(Guid.Empty), out var name) ? name : "N/A",
                    CompletedTask = (double)k.TotalTaskCompleted,
                    PendingTask = k.TotalPendingTasks
                }).OrderByDescending(x => x.CompletedTask).Take(5).Cast<object>().ToList()
            }).ToList();

            // Combine daily and monthly data
            var combinedData = dailyProgressData.Select(date => new
            {
                Date = date.Date.ToString("MM-dd-yyyy"),
                Rider = formattedData.FirstOrDefault(x => x.Date == date.Date.ToString("MM-dd-yyyy"))?.Rider ?? new List<object>()
            }).OrderBy(x => x.Date).ToList();

            List<DayWiseSummaryDto> result;

            // Seven or fewer days give rows labelled with the culture's short day name, such as
            // Mon. Longer ranges give one row per month with its name and year, ordered by that
            // label text.
            if (dailyProgressData.Count() <= 7)
            {
                // Daily data
                result = dailyProgressData.Select(x => new DayWiseSummaryDto
                {
                    Date = x.Date.ToString("ddd"),
                    Rider = combinedData.FirstOrDefault(y => y.Date == x.Date.ToString("MM-dd-yyyy"))?.Rider ?? new List<object>()
                }).ToList();
            }
            else
            {
                // Monthly data
                result = monthlyAvg.Select(x => new DayWiseSummaryDto
                {
                    Date = x.Month,
                    Rider = x.Rider

                }).OrderBy(x => x.Date).ToList();
            }
            return result;
        }
        /// <summary>
        /// Returns twelve rows, January to December, for the given year and optionally one rider.
        /// Each row sums completed orders and pending orders (assigned minus completed) for that
        /// month. Example: two March rows with 10 assigned and 8 completed, and 5 assigned and 5
        /// completed, give March completed 13 and pending 2. Month names are lower-cased from the
        /// current culture.
        /// </summary>
        public async Task<TaskProgressDataDto> GetReportForTaskProgress(int year, Guid? RidersId)
        {
            var data = await _context.RiderKPIRatings.AsNoTracking().Where(x => x.CreatedOn.Year == year)
            .Where(r => !RidersId.HasValue || r.RiderId == RidersId).Select(x => new
            {
                TotalCompletedOrder = x.TotalCompletedOrder,
                TotalRating = x.TotalKPIRating,
                TotalPendingOrder = x.TotalAssignedOrder - x.TotalCompletedOrder,
                TotalAssignedOrder = x.TotalAssignedOrder
                ,
                CreatedOn = x.CreatedOn
            }).ToListAsync();

            var taskProgress = Enumerable.Range(1, 12).Select(i => new TaskProgressDto
            {
                Month = new DateTime(year, i, 1).ToString("MMMM").ToLower(),
                CompletedTask = data.Where(x => x.CreatedOn.Year == year && x.CreatedOn.Month == i).Sum(x => x.TotalCompletedOrder),
                PendingTask = data.Where(x => x.CreatedOn.Year == year && x.CreatedOn.Month == i).Sum(x => x.TotalPendingOrder),
            }).ToList();

            return new TaskProgressDataDto
            {
                Year = year,
                Progress = taskProgress
            };
        }
        /// <summary>
        /// Returns up to five riders with the best mean TotalKPIRating, each joined with user and
        /// vehicle details; an optional rider id narrows the ratings.
        /// </summary>
        public async Task<List<Top5RiderResponseDto>> GetTopRidersByRating(Guid? RidersId)
        {
            var ratings = await _context.RiderKPIRatings.AsNoTracking().Select(r => new
            {
                Rating = r.TotalKPIRating,
                RiderId = r.RiderId
            }).Where(r => !RidersId.HasValue || r.RiderId == RidersId).ToListAsync();

            // Null rider ids are dropped before ranking, and the mean is taken in double, so
            // ratings 3 and 4 give 3.5.
            var riders = ratings.GroupBy(r => r.RiderId).Where(g => g.Key != null).Select(g => new
            {
                RiderId = g.Key.Value,
                AverageRating = (double)g.Sum(x => x.Rating) / g.Count()
            }).OrderByDescending(x => x.AverageRating).Take(5).ToList();

            // Inner joins across user, rider and vehicle detail leave out riders with no vehicle
            // row and repeat a rider once per vehicle row. Deleted users are excluded, and Status
            // reflects the user's IsActive flag.
            var rider = from u in _context.Users
                        join r in _context.Riders on u.RiderId equals r.Id
                        join vet in _context.VehicleDetails on r.Id equals vet.RiderId
                        where u.RiderId != null && !u.IsDeleted && riders.Select(r => r.RiderId).Contains(r.Id)
                        select new
                        {
                            Id = r.Id,
                            Name = u.FullName,
                            Status = u.IsActive ? "Available" : "Not Available",
                            Vehicle = vet.BrandAndModel,
                            LicensePlate = vet.LicensePlateNo,
                            Rating = riders.Where(x => x.RiderId == r.Id).Select(x => x.AverageRating).FirstOrDefault(),
                        };

            // Orders the query by each rider's mean, taken from the in-memory ranking list, before
            // it runs.
            rider = rider.OrderByDescending(x => x.Rating);

            var riderDetails = await rider.ToListAsync();

            var result = riderDetails.Select(x => new Top5RiderResponseDto
            {
                Id = x.Id,
                Name = x.Name,
                Status = x.Status,
                Vehicle = x.Vehicle,
                LicensePlate = x.LicensePlate,
                Rating = x.Rating
            }).ToList();

            return result;
        }
        /// <summary>
        /// Sums wallet transaction amounts per month of the given year across all riders' orders.
        /// It returns only the months whose total reaches 400, each with its own total and the
        /// previous month's total.
        /// </summary>
        public async Task<RiderMonthlyEarningProgressDto> GetRiderMonthlyEarningProgress(int year)
        {
            // The join, the year filter and the grouping are composed as one query, which runs
            // when ToList is called below.
            var data = await _context.WalletTransactions.AsNoTracking().Join(_context.Orders, wt => wt.OrderId, o => o.Id, (wt, o) => new
            {
                RiderId = o.RiderId,
                wt.TransactionDate,
                wt.Amount
            }).Where(w => w.TransactionDate.Year == year)
            .GroupBy(wt => new { wt.TransactionDate.Year, wt.TransactionDate.Month });

            var groupedData = data.Select(x => new
            {
                Month = new DateTime(x.Key.Year, x.Key.Month, 1),
                TotalEarning = x.Sum(x => x.Amount)
            }).ToList();

            var riderMonthlyProgress = Enumerable.Range(1, 12).Select(i =>
            {
                // Matching by month number alone works because every group belongs to the
                // requested year.
                var currentMonthData = groupedData.FirstOrDefault(g => g.Month.Month == i);
                // For January, i - 1 is 0, which matches no group, so the previous month's earning
                // is 0.
                var previousMonthData = groupedData.FirstOrDefault(g => g.Month.Month == i - 1);
                var totalEarning = currentMonthData?.TotalEarning ?? 0;
                // Example: February 500 and January 100 give IsPayoutReady true and TotalEarning
                // 100. March 300 after February 500 gives false and TotalEarning 800.
                var isPayoutReady = totalEarning >= 400;
                var previousMonthEarning = previousMonthData?.TotalEarning ?? 0;
                return new RiderMonthlyEarningProgress
                {
                    Month = new DateTime(year, i, 1).ToString("MMMM").ToLower(),
                    Earning = totalEarning,
                    TotalEarning = isPayoutReady ? previousMonthEarning : totalEarning + previousMonthEarning,
                    PreviousMonthEarning = previousMonthEarning,
                    IsPayoutReady = isPayoutReady
                };
            }).ToList();

            // Only payout-ready months are returned, so a year in which no month reaches 400 gives
            // an empty list.
            var result = new RiderMonthlyEarningProgressDto
            {
                year = year,
                MonthlyEarning = riderMonthlyProgress
                .Where(x => x.IsPayoutReady).Select(x => new MonthlyEarningDto
                {
                    Month = x.Month,
                    Earning = x.Earning,
                    PreviousMonthEarning = x.PreviousMonthEarning,
                    IsPayoutReady = x.IsPayoutReady
                }).ToList()
            };

            return result;
        }
        /// <summary>
        /// Reads a rider's ride mode, break flag, scheduled break time, and the order last assigned
        /// before the break. An unknown rider id yields a default RideModeStatus instead of null.
        /// </summary>
        public async Task<RideModeStatus> GetRideModeStatus(Guid RiderId)
        {
            var Rider = await _context.Riders.AsNoTracking()
                                           .AsNoTracking()
                                           .Where(r => r.Id == RiderId)
                                           .Select(r => new RideModeStatus
                                           {
                                               RideMode = r.Status,
                                               IsOnBreak = r.IsOnBreak,
                                               ScheduledBreakTime = r.ScheduledBreakTime,
                                               LastAssignedOrderBeforeBreak = r.LastAssignedOrderBeforeBreak

                                           })
                                           .FirstOrDefaultAsync();

            return Rider ?? new RideModeStatus();
        }
        /// <summary>
        /// Lists open orders, meaning neither cancelled nor delivered, with restaurant and customer
        /// locations, for one rider or for all riders, and keeps one order per rider.
        /// </summary>
        public async Task<List<RiderCurrentOrderViewModel>> GetRidersCurrentOrder(Guid? RiderId)
        {
            // Fetch orders based on the RiderId if provided, otherwise fetch all orders
            var orders = RiderId.HasValue
                    ? await _context.Orders
                        .AsNoTracking()
                        .Where(o => o.RiderId == RiderId && o.Status != GlobalEnums.OrderStatus.Cancelled &&
                        o.Status != GlobalEnums.OrderStatus.Delivered)
                        .Select(o => new
                        {
                            o.RiderId,
                            Order = new RiderCurrentOrderViewModel
                            {
                                OrderNumber = o.OrderNumber,
                                RestaurantDetail = new OrderRestaurantResponseViewModel
                                {
                                    Id = o.RestaurantId,
                                    Name = o.Restaurant!.Name,
                                    Address = o.Restaurant.Address!.Street,
                                    Latitude = o.Restaurant.Address!.Latitude,
                                    Longitude = o.Restaurant.Address!.Longitude
                                },
                                CustomerDetail = new OrderCustomerResponseViewModel
                                {
                                    Id = o.CustomerId,
                                    Name = o.Customer!.FullName,
                                    Address = o.Customer.Address!.Street,
                                    Latitude = o.Customer.Address!.Latitude,
                                    Longitude = o.Customer.Address!.Longitude
                                }
                            }
                        })
                        .ToListAsync()
                    : await _context.Orders
                        .AsNoTracking()
                        .Where(o => o.Status != GlobalEnums.OrderStatus.Cancelled && 
                        o.Status != GlobalEnums.OrderStatus.Delivered)
                        .Select(o => new
                        {
                            o.RiderId,
                            Order = new RiderCurrentOrderViewModel
                            {
                                OrderNumber = o.OrderNumber,
                                RestaurantDetail = new OrderRestaurantResponseViewModel
                                {
                                    Id = o.RestaurantId,
                                    Name = o.Restaurant!.Name,
                                    Address = o.Restaurant.Address!.Street,
                                    Latitude = o.Restaurant.Address!.Latitude,
                                    Longitude = o.Restaurant.Address!.Longitude
                                },
                                CustomerDetail = new OrderCustomerResponseViewModel
                                {
                                    Id = o.CustomerId,
                                    Name = o.Customer!.FullName,
                                    Address = o.Customer.Address!.Street,
                                    Latitude = o.Customer.Address!.Latitude,
                                    Longitude = o.Customer.Address!.Longitude
                                }
                            }
                        })
                        .ToListAsync();


            // Groups by rider and takes the first order of each group. No ordering is applied, so
            // the open order chosen for a rider depends on the row order returned, and orders with
            // no rider form their own group.
            var order = orders.GroupBy(o => o.RiderId)
                              .Select(g => g.Select(o => o.Order)
                                            .FirstOrDefault())
                              .Where(o => o != null)
                              .ToList();

            return order ?? [];
        }
        /// <summary>
        /// Counts each rider's orders that are ready for pickup, out for delivery, or accepted, for
        /// one rider or all. The inner join with WomenRiders keeps only riders with such a row,
        /// repeats a rider once per matching row, and takes name and phone through the rider's
        /// user.
        /// </summary>
        public async Task<List<CurrentOrderStatusCountsDto>> GetRidersCurrentOrderStatusCounts(Guid? RiderId)
        {
            // Filter orders by RiderId if provided
            var ordersQuery = _context.Orders
                .Where(o => !RiderId.HasValue || o.RiderId == RiderId);

            // Perform grouping and join
            var womanRiders = await ordersQuery
                .GroupBy(o => o.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    PickupCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.ReadyForPickup),
                    OutForDeliveryCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.OutForDelivery),
                    AcceptedCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.Accepted)
                })
                .Join(
                    _context.WomenRiders,
                    result => result.RiderId,
                    wr => wr.RiderId,
                    (result, wr) => new CurrentOrderStatusCountsDto
                    {
                        RiderId = result.RiderId,
                        RiderName = wr.Rider!.User!.FullName,
                        RiderPhone = wr.Rider.User.PhoneNumber,
                        Pickup = result.PickupCount,
                        OutForDelivery = result.OutForDeliveryCount,
                        Accepted = result.AcceptedCount
                    })
                .ToListAsync();

            return womanRiders;
        }
        /// <summary>
        /// Same counts joined to Users, returning a single row: the given rider's counts, or with
        /// no rider id whichever grouped rider the database returns first. No match gives an empty
        /// DTO.
        /// </summary>
        public async Task<CurrentOrderStatusCountsDto> GetRiderCurrentOrderStatusCounts(Guid? RiderId)
        {
            // Filter orders by RiderId if provided
            var ordersQuery = _context.Orders
                .Where(o => !RiderId.HasValue || o.RiderId == RiderId );

            // Perform grouping and join
            var riders = await ordersQuery
                .GroupBy(o => o.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    PickupCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.ReadyForPickup),
                    OutForDeliveryCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.OutForDelivery),
                    AcceptedCount = g.Count(o => o.Status == GlobalEnums.OrderStatus.Accepted)
                })
                .Join(
                    _context.Users,
                    result => result.RiderId,
                    wr => wr.RiderId,
                    (result, wr) => new CurrentOrderStatusCountsDto
                    {
                        RiderId = result.RiderId,
                        RiderName = wr.FullName,
                        RiderPhone = wr.PhoneNumber,
                        Pickup = result.PickupCount,
                        OutForDelivery = result.OutForDeliveryCount,
                        Accepted = result.AcceptedCount
                    })
                .FirstOrDefaultAsync();

            return riders ?? new CurrentOrderStatusCountsDto();
        }
        public async Task<DailyDeliveryStatisticsDto> GetTodayOrderHistory(Guid? RiderId, DateTime currentDate)
        {
            // A null or empty rider id counts orders of every rider. OrderTime.Date is compared
            // with currentDate as given, so an order matches only when currentDate equals its date
            // at midnight; delivered orders take UpdatedOn as their delivery time.
            var womanRiderData = (RiderId == Guid.Empty || RiderId == null)
                ? await _context.Orders.AsNoTracking()
                    .Where(x => x.OrderTime.Date == currentDate)
                    .Select(x => new
                    {
                        DeliveryTime = x.Status == GlobalEnums.OrderStatus.Delivered ? x.UpdatedOn : (DateTime?)null
                    })
                    .ToArrayAsync()
                : await _context.Orders.AsNoTracking()
                    .Where(x => x.RiderId == RiderId && x.OrderTime.Date == currentDate)
                    .Select(x => new
                    {
                        DeliveryTime = x.Status == GlobalEnums.OrderStatus.Delivered ? x.UpdatedOn : (DateTime?)null
                    })
                    .ToArrayAsync();

            // Three half-open windows in hours, [9,13), [13,17) and [17,21); deliveries outside
            // them are not counted.
            var segments = new[]
            {
        new { Start = 9, End = 13, EmptyLabel = "NoDeliveryFrom9To12" },
        new { Start = 13, End = 17, EmptyLabel = "NoDeliveryFrom1To4" },
        new { Start = 17, End = 21, EmptyLabel = "NoDeliveryFrom5To8" }
    };

            var dailyDeliveries = segments.Select(segment =>
            {
                // A window with at least one delivery gets a label built from its hours; for
                // example, 9 and 13 give 9AM-1PM because 13 % 12 is 1. Otherwise, the fixed empty
                // label is used.
                var label = womanRiderData.Any(o => o.DeliveryTime.HasValue &&
                                              o.DeliveryTime.Value.TimeOfDay >= TimeSpan.FromHours(segment.Start) &&
                                              o.DeliveryTime.Value.TimeOfDay < TimeSpan.FromHours(segment.End))
                                 ? $"{segment.Start}AM-{segment.End % 12}PM"
                                 : segment.EmptyLabel;

                // Counts delivered orders whose UpdatedOn time of day falls in the window, so an
                // empty label always pairs with 0.
                return new DailyDeliveryDto
                {
                    TimeSlot = label,
                    TotalOrders = womanRiderData.Count(o => o.DeliveryTime.HasValue &&
                                                        o.DeliveryTime.Value.TimeOfDay >= TimeSpan.FromHours(segment.Start) &&
                                                        o.DeliveryTime.Value.TimeOfDay < TimeSpan.FromHours(segment.End))
                };
            }).ToList();

            return new DailyDeliveryStatisticsDto
            {
                Date = currentDate.ToString("yyyy-MM-dd"),
                DailyDeliveries = dailyDeliveries
            };
        }

        /// <summary>
        /// Assembles a rider's account summary: profile fields, a weighted star rating, order
        /// counts, latest balance and payout, all-time and date-filtered weekly earnings, and
        /// report figures. An unknown rider id returns an empty DTO before any other query runs.
        /// </summary>
        public async Task<RiderAccountSummaryDto> GetRiderAccountSummary(Guid riderId, DateTime? startDate, DateTime? endDate)
        {
            var Rider = await _context.Users.Where(u => u.RiderId == riderId).Select(r => new
            {
                Id = r.RiderId,
                UserId = r.Id,
                Name = r.FullName,
                Email = r.Email,
                Phone = r.PhoneNumber,
                Status = r.IsActive ? "Active" : "Inactive",
                IsAvailable = r.IsAvailable,
                CreatedOn = r.CreatedOn,
                UpdatedOn = r.UpdatedOn,
                IsActive = r.IsActive,
            }).FirstOrDefaultAsync();

            if (Rider is null)
            {
                return new RiderAccountSummaryDto();
            }

            // Loads only the most recent order by OrderTime; it supplies LastOrderDate and the
            // task-duration figure.
            var orders = await _context.Orders.Where(o => o.RiderId == riderId).Select(o => new
            {
                o.OrderTime,
                o.EstimatedDeliveryTime,
                Distance = o.OrderItems.Sum(x => x.Distance)
            }).OrderByDescending(o => o.OrderTime)
            .FirstOrDefaultAsync();

            var ratings = await _context.RiderKPIRatings
           .Where(r => r.RiderId == riderId)
           .ToListAsync();

            // ratingCount totals ReviewCount, and factoredRating weights each AverageRating by its
            // ReviewCount.
            var ratingCount = ratings.Sum(x => x.ReviewCount);
            var factoredRating = ratingCount == 0 ? 0 : ratings.Sum(x => x.AverageRating * x.ReviewCount) / (decimal)ratingCount;
            // Example: 3 reviews at 4.0 and 1 at 5.0 give count 4 and factored (12 + 5) / 4 =
            // 4.25. The star rating is then (4.25 / 5) * 4 / 5 + 5 / 5 = 0.68 + 1 = 1.68, and no
            // reviews give 0.
            decimal StarRating = ratingCount == 0 ? 0 : (factoredRating / 5m) * (decimal)ratingCount / (ratingCount + 1) + (5m / (ratingCount + 1));

            // Every order of the rider counts as assigned, and PendingTasks below is assigned
            // minus delivered.
            var assignedOrders = await _context.Orders
           .Where(o => o.RiderId == riderId).CountAsync();

            var completedOrders = await _context.Orders
                .Where(o => o.RiderId == riderId &&
                            o.Status == GlobalEnums.OrderStatus.Delivered)
                .CountAsync();

            // Takes CurrentBalance from the latest earning row; with no row, GetValueOrDefault
            // later turns it into 0.
            var balance = await _context.RiderEarnings
           .Where(r => r.RiderId == riderId).
           OrderByDescending(r => r.TransactionDate)
           .Select(r => r.CurrentBalance)
           .FirstOrDefaultAsync();

            // Amount of the most recent payment, or the type's default when the rider has none.
            var lastPayout = await _context.RiderPayments
            .Where(r => r.RiderId == riderId)
            .OrderByDescending(r => r.PaymentDate)
            .Select(r => r.Amount)
            .FirstOrDefaultAsync();

            // Earnings are loaded once with a date-only CreatedOn and reused for the total and
            // both weekly lists.
            var allEarnings = await _context.RiderEarnings
                  .Where(o => o.RiderId == riderId)
                  .Select(o => new
                  {
                      CreatedOn = o.CreatedOn.Date,
                      TotalEarnings = o.EarnedAmount
                  })
                  .ToListAsync();

            // Weeks are keyed by calendar year plus the culture's week number. From and To are the
            // first and last earning dates inside that week, not the week's edges, so earnings on
            // Tuesday and Thursday give From Tuesday and To Thursday.
            var allWeeklyEarnings = allEarnings
                 .GroupBy(p => new { p.CreatedOn.Year, Week = GetWeekOfYear(p.CreatedOn) })
                  .Select(g => new ReportWeek
                  {
                      From = g.Min(p => p.CreatedOn),
                      To = g.Max(p => p.CreatedOn),
                      Earning = g.Sum(p => p.TotalEarnings)
                  })
                  .OrderBy(r => r.From)
                  .ToList();

            // A null bound is open, and the bounds are compared against each earning's midnight
            // date.
            var filteredEarnings = allEarnings
                       .Where(o => (startDate == null || o.CreatedOn >= startDate) &&
                                 (endDate == null || o.CreatedOn <= endDate))
                       .ToList();

            var weeklyEarnings = filteredEarnings
                .GroupBy(p => new { p.CreatedOn.Year, Week = GetWeekOfYear(p.CreatedOn) })
                 .Select(g => new ReportWeek
                 {
                     From = g.Min(p => p.CreatedOn),
                     To = g.Max(p => p.CreatedOn),
                     Earning = g.Sum(p => p.TotalEarnings)
                 })
                 .OrderBy(r => r.From)
                 .ToList();

            // AccountNumber is empty, and FuelEfficiency and OnTimeDeliveryPercentage are fixed at
            // 12 and 100. AverageTaskDurationMinutes subtracts the latest order's OrderTime minute
            // from its EstimatedDeliveryTime Minutes, so 45 and 20 give 25, and it is 0 with no
            // delivered order. The distance and complaint figures run their own queries while the
            // object is built.
            return new RiderAccountSummaryDto
            {
                AccountNumber = string.Empty,
                RiderId = riderId,
                UserId = Rider.UserId,
                FullName = Rider.Name,
                Email = Rider.Email,
                PhoneNumber = Rider.Phone,
                Status = Rider.Status,
                StarRating = StarRating,
                JoinDate = Rider.CreatedOn,
                LastOrderDate = orders is null ? default : orders.OrderTime,
                TotalCompletedTasks = completedOrders,
                PendingTasks = assignedOrders - completedOrders,
                BalanceDue = balance.GetValueOrDefault(),
                LastPayoutAmount = lastPayout,
                TotalEarning = allEarnings.Sum(e => e.TotalEarnings),
                Report = new RiderReport
                {
                    WeeklyEarnings = allWeeklyEarnings,
                    Earnings = weeklyEarnings,
                    TotalDistanceCoveredKm = await _context.Orders.Where(o => o.RiderId == riderId)
                                                                         .Join(_context.OrderItems,
                                                                                   order => order.Id,
                                                                                   orderItem => orderItem.OrderId,
                                                                                   (order, orderItem) => new { order, orderItem })

                                                                         .SumAsync(x => x.orderItem.Distance),
                    FuelEfficiency = 12,
                    AverageTaskDurationMinutes = completedOrders == 0 ? 0 : orders.EstimatedDeliveryTime.Value.Minutes - orders.OrderTime.Minute,
                    OnTimeDeliveryPercentage = 100,
                    CustomerComplaints = await _context.Complaints.Where(c => c.RiderId == riderId).Select(c => c.Id).CountAsync(),
                }

            };
        }
        /// <summary>
        /// Gives the week number under the current culture's calendar, week rule and first day of
        /// week, so one date can land in different weeks under different cultures. The result forms
        /// part of the weekly grouping keys.
        /// </summary>
        private int GetWeekOfYear(DateTime date)
        {
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            return cultureInfo.Calendar.GetWeekOfYear(
                date,
                cultureInfo.DateTimeFormat.CalendarWeekRule,
                cultureInfo.DateTimeFormat.FirstDayOfWeek);
        }
        /// <summary>
        /// Returns every break log with the rider's first and last name, reason, start, end and
        /// duration, as dynamic objects that callers read through these camel-case property names.
        /// </summary>
        public async Task<List<dynamic>> GetAllOnbreakOverviewReport()
        {
            var result = await _context.OnBreakLogs.AsNoTracking().Select(x => new
            {
                firstName = x.Rider.User!.FirstName,
                lastName = x.Rider.User.LastName,
                breakReason = x.BreakReason,
                fromDate = x.From,
                endDate = x.End,
                duration = x.Duration
            }).ToListAsync();

            return result.Cast<dynamic>().ToList();
        }
        /// <summary>
        /// Returns break logs whose creation date lies within the two dates' calendar days, both
        /// ends included, with the rider's user code and names.
        /// </summary>
        public async Task<List<UserSummaryReportDto>> GetAllOnbreakOverviewReport(DateTime fromDate, DateTime endDate, int pageNumber, int pageSize)
        {
            var result = await _context.OnBreakLogs.AsNoTracking().Where(x => x.CreatedOn.Date >= fromDate.Date &&
                                 x.CreatedOn.Date <= endDate.Date)

                                 .Select(x => new UserSummaryReportDto
                                 {
                                     UserId = x.Rider.User!.UserCode,
                                     FirstName = x.Rider.User!.FirstName,
                                     LastName = x.Rider.User.LastName,
                                     BreakReason = x.BreakReason,
                                     FromDate = x.From,
                                     EndDate = x.End,
                                     Duration = x.Duration
                                 })
                                .ToListAsync();
            return result;
        }
        /// <summary>
        /// Gathers what a payout run needs for one admin wallet: the wallet, its earlier payouts,
        /// every rider's total earnings with name and phone, and the reporting period.
        /// </summary>
        public async Task<ProcessRidersDataResultDto> GetProcessRiderData(Guid WalletId)
        {
            // The wallet is null for an unknown id and is passed into the result through the
            // null-forgiving operator.
            var Wallet = await _context.AdminWallets.AsNoTracking().Where(x => x.Id == WalletId)
                         .Select(w => new
                         {
                             Id = w.Id,
                             WalletName = w.Title,
                             BankName = w.BankName,
                             WalletNumber = w.WalletNumber,
                             IsActive = w.IsActive
                         }).FirstOrDefaultAsync();

            // Payouts from this wallet, sorted by rider and then by date within each rider.
            var previousPayouts = await _context.RiderPayments
          .Where(rp => rp.AdminWalletId == Wallet!.Id).Select(rp => new
          {
              RiderId = rp.RiderId,
              Amount = rp.Amount,
              Date = rp.PaymentDate
          }).OrderBy(rp => rp.RiderId)
          .ThenBy(rp => rp.Date).ToListAsync();


            // Totals all earnings per rider, counting a null EarnedAmount as 0, with the highest
            // total first.
            var ridersData = await _context.RiderEarnings
                .GroupBy(re => re.RiderId)
                .Select(group => new
                {
                    RiderId = group.Key,
                    TotalEarningAmount = group.Sum(re => re.EarnedAmount ?? 0)
                })
                .OrderByDescending(result => result.TotalEarningAmount)
                .ToListAsync();

            // AsEnumerable loads every rider, and the join then enumerates every user in memory.
            // Each user with a matching rider id gives one row, with the phone number used as the
            // wallet number.
            var riderDetails = _context.Riders
                .AsEnumerable()
                .Join(
                    _context.Users,
                    r => r.Id,
                    u => u.RiderId,
                    (r, u) => new
                    {
                        RiderId = r.Id,
                        RiderName = u.FullName,
                        WalletNumber = u.PhoneNumber
                    })
                .ToList();

            // In-memory inner join that keeps the ridersData order, so the list stays sorted by
            // total earnings; riders without a user row drop out.
            var joinedResults = ridersData
              .Join(
                  riderDetails,
                  riderData => riderData.RiderId,
                  riderDetail => riderDetail.RiderId,
                  (riderData, riderDetail) => new RiderResultsDto
                  {
                      RiderId = riderData.RiderId,
                      RiderName = riderDetail.RiderName ?? "",
                      WalletNumber = riderDetail.WalletNumber ?? "",
                      TotalEarningAmount = riderData.TotalEarningAmount,

                  })
              .ToList();

            // The earliest earning CreatedOn becomes the report start; with no earnings, it is the
            // DateTime default.
            var currentReportProcessDates = await _context.RiderEarnings.OrderBy(re => re.CreatedOn).Select(re => re.CreatedOn).FirstOrDefaultAsync();

            // The period ends now, and the previous report date is set to seven days before now.
            var report = new ReportPeriodDto
            {
                From = currentReportProcessDates,
                To = DateTime.Now,
                PreviousReportDate = DateTime.Now.AddDays(-7)
            };

            return new ProcessRidersDataResultDto
            {
                Wallet = Wallet!,
                PreviousPayouts = previousPayouts,
                Riders = joinedResults,
                Report = report
            };
        }
        /// <summary>
        /// Builds a rider's profile card: name, weighted star rating, availability, activity, and
        /// this month's earnings with a display text. It returns null, behind the null-forgiving
        /// operator, when no user has the rider id or no rider's AccountNumber equals that user's
        /// UserCode.
        /// </summary>
        public async Task<RiderProfileDetailDto> GetRiderProfileData(Guid RiderId)
        {
            var user = await _context.Users.FirstOrDefaultAsync(o => o.RiderId == RiderId);
            if (user == null) return null!;

            var rider = await _context.Riders.FirstOrDefaultAsync(o => o.AccountNumber == user.UserCode);
            if (rider == null) return null!;


            // Runs synchronously and compares only the month number, so earnings from this month
            // in every year are summed.
            var earningAmount = _context.RiderEarnings
                                .Where(r => r.RiderId == RiderId &&
                                            r.TransactionDate.Month == DateTime.Today.Month)
                                .Sum(r => r.EarnedAmount);

            var ratings = await _context.RiderKPIRatings
                .Where(r => r.RiderId == RiderId)
                .ToListAsync();

            var ratingCount = ratings.Sum(x => x.ReviewCount);
            var factoredRating = ratingCount == 0 ? 0 : ratings.Sum(x => x.AverageRating * x.ReviewCount) / (decimal)ratingCount;
            // Same weighted star formula as GetRiderAccountSummary; no reviews give 0.
            decimal StarRating = ratingCount == 0 ? 0 : (factoredRating / 5m) * (decimal)ratingCount / (ratingCount + 1) + (5m / (ratingCount + 1));


            // EarningAmountText reads like AED 250 Sales in Mar, using the current culture's short
            // month name.
            var riderProfile = new RiderProfileDetailDto
            {
                RiderName = user.FullName ?? "",
                Rating = StarRating,
                IsAvailable = user.IsAvailable ?? false,
                IsActive = user.IsActive,
                EarningAmount = earningAmount,
                EarningAmountText = $"AED {earningAmount.ToString()} Sales in {DateTime.Now.ToString("MMM")}"
            };

            return riderProfile;
        }
        /// <summary>
        /// Loads every rider with its user, including inactive and deleted riders.
        /// </summary>
        public async Task<List<Rider>> GetAllRiders()
        {
            return await _context.Riders.Include(r => r.User).ToListAsync();
        }
        /// <summary>
        /// Finds an active, non-deleted rider with its user. When none matches, it returns a new
        /// empty Rider rather than null, so callers detect absence through its fields.
        /// </summary>
        public async Task<Rider> GetRiderById(Guid riderId)
        {
            var rider = await _context.Riders
                .Include(r => r.User)
               .FirstOrDefaultAsync(c => c.Id == riderId && !c.IsDeleted && c.IsActive);

            return rider ?? new Rider();
        }
        /// <summary>
        /// Ends breaks for riders on break whose ScheduledBreakTime is at least two hours before
        /// now plus four hours, which means scheduled at or before now plus two hours. Those riders
        /// are set to Avaliable and off break, saved, and returned.
        /// </summary>
        public async Task<List<Rider>> UpdateRiderToAvailableStatus()
        {
            // Example: at 10:00 the reference is 14:00, so a break scheduled for 12:00 is two
            // hours back and is released, while one for 12:30 is not.
            DateTime referenceDate = DateTime.Now.AddHours(4);

            var riders = await _context.Riders
                .Where(r => r.IsOnBreak && ((referenceDate - r.ScheduledBreakTime!.Value).TotalHours >= 2))
                .ToListAsync();

            riders.ForEach(rider =>
            {
                rider.Status = GlobalEnums.RiderStatus.Avaliable.ToString();
                rider.IsOnBreak = false;
                // Setting the state to Modified makes SaveChangesAsync write all of the entity's
                // columns, not only the two changed ones.
                _context.Entry(rider).State = EntityState.Modified;
            });

            // One save covers every rider changed above; with no riders, there is nothing to
            // write.
            await _context.SaveChangesAsync();

            return riders;
        }
        /// <summary>
        /// Puts a rider off duty by setting the rider's Status and the user's IsOnDuty to the
        /// OffDuty name, then saving. A rider already OffDuty, or one without a user row, is left
        /// untouched.
        /// </summary>
        public async Task UpdateRiderById(Guid riderId)
        {
            // ForEachAsync streams the joined rows, and their entities are tracked by default, so
            // the SaveChangesAsync after the loop writes the changes.
            await (from r in _context.Riders
                   join u in _context.Users on r.Id equals u.RiderId
                   where r.Id == riderId && r.Status != GlobalEnums.RiderStatus.OffDuty.ToString()
                   select new { r, u })
                   .ForEachAsync(data =>
                   {
                       data.r.Status = GlobalEnums.RiderStatus.OffDuty.ToString();
                       data.u.IsOnDuty = GlobalEnums.RiderStatus.OffDuty.ToString();
                       _context.Entry(data.r).State = EntityState.Modified;
                       _context.Entry(data.u).State = EntityState.Modified;
                   });
            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Recomputes Duration for every break log whose From lies on today's date.
        /// </summary>
        public async Task UpdateOnBreakLogs()
        {
            // Get today's date range (start of day to end of day)
            var todayStart = DateTime.Today.Date; // Midnight of today
            var todayEnd = todayStart.AddDays(1).AddTicks(-1); // Last tick of today

            // Fetch breaks that occurred today
            var todayonBreaks = await _context.OnBreakLogs
                .Where(o => o.From >= todayStart && o.From <= todayEnd)
                .ToListAsync();

            // Update each break log's duration for today's date
            foreach (var breakLog in todayonBreaks)
            {
                // Stored as text of the fractional hours, formatted by the current culture: From
                // 10:00 and End 11:30 give 1.5.
                breakLog.Duration = ((breakLog.End - breakLog.From).TotalHours).ToString();
            }

            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Deletes every break log that started before today's midnight, and saves only when at
        /// least one was found.
        /// </summary>
        public async Task RemoveOnBreakLogsForPreviousDays()
        {
            // Define the current date (start of day)
            var currentDate = DateTime.Today.Date;

            // Fetch break logs older than today
            var oldBreakLogs = await _context.OnBreakLogs.Where(o => o.From < currentDate).ToListAsync();

            if (oldBreakLogs.Any())
            {
                _context.OnBreakLogs.RemoveRange(oldBreakLogs);
                await _context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// For each listed rider, recomputes WellnessCheckDue and returns the next due dates in the
        /// order the riders were loaded. Ids with no rider are skipped, and WellnessCheckDue must
        /// be set because its Value is read.
        /// </summary>
        public async Task<List<DateTime>> UpdateWellnessCheckDueData(List<Guid> RidersId)
        {
            var now = DateTime.Now;
            var dates = new List<DateTime>();

            var riders = await _context.Riders.Where(r => RidersId.Contains(r.Id))
                                        .ToListAsync();

            riders.ForEach(rider =>
            {
                DateTime nextWellnessCheckDue = now;
                // remainingDays is WellnessCheckDue minus whole days since creation, floored at 0,
                // so a value of 200 for a rider created 40 days ago gives 160.
                int remainingDays = Math.Max(0, rider.WellnessCheckDue!.Value - (int)(now - rider.CreatedOn).TotalDays);
                if (remainingDays < 60)
                {
                    // With fewer than 60 days left, the next due date is 30 days from now, and the
                    // stored value is the day-of-year difference. For example, 1 June to 1 July
                    // gives 182 - 152 = 30 in a non-leap year.
                    nextWellnessCheckDue = now.AddDays(30);
                    rider.WellnessCheckDue = nextWellnessCheckDue.DayOfYear - now.DayOfYear;
                }
                else
                {
                    // Otherwise, half the remaining days is added to the current value, so
                    // remaining 160 and value 200 give 80 + 200 = 280 days from now.
                    int daysToAdd = (remainingDays / 2) + rider.WellnessCheckDue.Value;
                    nextWellnessCheckDue = now.AddDays(daysToAdd);
                    rider.WellnessCheckDue = daysToAdd;
                }
                dates.Add(nextWellnessCheckDue);
            });

            // UpdateRange marks every loaded rider as modified, so one save writes them all.
            _context.Riders.UpdateRange(riders);
            await _context.SaveChangesAsync();

            return dates;
        }
        /// <summary>
        /// Bulk-deactivates vehicle details whose registration due date has passed and whose rider
        /// has no order in any status other than Delivered. It returns true when at least one row
        /// changed.
        /// </summary>
        public async Task<bool> UpdateVehicleRegistrationDue()
        {
            // ExecuteUpdateAsync runs one UPDATE in the database immediately, without loading
            // entities or waiting for SaveChangesAsync, and tracked VehicleDetail instances keep
            // their old IsActive. A Cancelled order still blocks deactivation, because only
            // Delivered is excluded.
            var updatesAffected = await _context.VehicleDetails
              .Where(v => !_context.Orders
                  .Any(o => o.RiderId == v.RiderId && o.Status != GlobalEnums.OrderStatus.Delivered)
                  && v.VehicleRegistrationDue.HasValue
                  && v.VehicleRegistrationDue.Value <= DateTime.Now)
                  .ExecuteUpdateAsync(v => v.SetProperty(x => x.IsActive, false));
            return updatesAffected > 0;
        }
        /// <summary>
        /// True only when a rider with this id exists and its IsOnDuty is Active.
        /// </summary>
        public async Task<bool> CheckRiderWorkStatus(Guid RiderId)
        {
            return await _context.Riders
                                 .AnyAsync(r => r.Id == RiderId && r.IsOnDuty == GlobalEnums.OnDutyStatus.Active);

        }
        /// <summary>
        /// Counts on-duty riders whose Status string equals the Avaliable enum name.
        /// </summary>
        public async Task<int> GetRiderStatesCountsAvailable()
        {
            return await _context.Riders.Where(r => r.IsOnDuty == GlobalEnums.OnDutyStatus.Active && r.Status == GlobalEnums.RiderStatus.Avaliable.ToString()).CountAsync();
        }
        /// <summary>
        /// Counts on-duty riders with any other Status, so a rider on break with a non-available
        /// status is counted here as well as in the break count.
        /// </summary>
        public async Task<int> GetRiderStatesCountsOnTask()
        {
            return await _context.Riders.Where(r => r.IsOnDuty == GlobalEnums.OnDutyStatus.Active && r.Status != GlobalEnums.RiderStatus.Avaliable.ToString()).CountAsync();
        }
        /// <summary>
        /// Overlaps with the two counts above, because among on-duty riders it checks only the
        /// break flag.
        /// </summary>
        public async Task<int> GetRiderStatesCountsOnBreak()
        {
            return await _context.Riders.Where(r => r.IsOnDuty == GlobalEnums.OnDutyStatus.Active && r.IsOnBreak == true).CountAsync();
        }
        public async Task<int> GetRiderStatesCountsOffDuty()
        {
            // Only riders whose IsOnDuty is InActive count as off duty; a duty value other than
            // Active or InActive appears in none of these four counts.
            return await _context.Riders.Where(r => r.IsOnDuty == GlobalEnums.OnDutyStatus.InActive).CountAsync();
        }

        /// <summary>
        /// Passes the context to the generic base; every query in this class goes through _context.
        /// </summary>
        public RiderRepository(SolvonoContext context) : base(context)
        {

        }
    }
}
