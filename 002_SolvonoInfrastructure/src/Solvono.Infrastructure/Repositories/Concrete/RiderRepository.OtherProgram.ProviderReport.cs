/*
 * Builds a rider-rating dashboard report for a date range taken either from explicit start/end
 * dates or from a preset filter. Reviews are joined to their orders to get rider IDs, and each
 * rider's average rating for each day is computed in the database. Those daily rows are then
 * bucketed in memory by day, by 7-day block or by calendar month, depending on how many days the
 * range spans. Rider names come from a single lookup query. The result is an ExpandoObject whose
 * data property holds the chart items, or an object with no data when no range can be resolved.
 */
using Solvono.DataObject;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.DTOs.General;
using Solvono.Shared.DTOs.Provider;
using Solvono.Shared.DTOs.Rider;
using Solvono.Shared.DTOs.User;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
{

	#region Dashboard Methods

	public async Task<System.Dynamic.ExpandoObject> GetRiderReportAsync(DashboardFilterDTO dto, CancellationToken cancellationToken)
	{
		dynamic response = new System.Dynamic.ExpandoObject();

		// Calculate date range
		var today = DateTime.UtcNow;
		// Both bounds are assigned on every path that reaches the queries; any other path returns
		// the empty response first.
		DateTime currentStartDate, currentEndDate;

		if (dto.StartDate != null)
		{
			currentStartDate = dto.StartDate.Value.Date;
			// With only a start date given, the range runs up to the current UTC day.
			currentEndDate = (dto.EndDate ?? today).Date;
		}
		else if (dto.FilterBy != null)
		{
			switch (dto.FilterBy)
			{
				case DashboardFilterBy.Daily:
					currentStartDate = today.Date;
					currentEndDate = today.Date;
					break;
				case DashboardFilterBy.Yesterday:
					currentStartDate = today.AddDays(-1).Date;
					currentEndDate = today.AddDays(-1).Date;
					break;
				case DashboardFilterBy.ThisWeek:
					// DayOfWeek counts Sunday as 0, so weeks start on Sunday; on a Wednesday, 3
					// days are subtracted.
					currentStartDate = today.AddDays(-(int)today.DayOfWeek).Date;
					currentEndDate = currentStartDate.AddDays(6).Date;
					break;
				case DashboardFilterBy.LastWeek:
					// Steps back to the Sunday of the previous week: Wednesday subtracts 3 + 7 =
					// 10 days.
					currentStartDate = today.AddDays(-(int)today.DayOfWeek - 7).Date;
					currentEndDate = currentStartDate.AddDays(6).Date;
					break;
				case DashboardFilterBy.ThisMonth:
					currentStartDate = new DateTime(today.Year, today.Month, 1);
					// The first day of next month minus one day gives the true month end, such as
					// 29 in a leap-year February.
					currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
					break;
				case DashboardFilterBy.LastMonth:
					// Get the first day of the last month
					currentStartDate = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
					currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
					break;
				case DashboardFilterBy.LastQuarter:
					// Get the current quarter (0-based: 0=Q1, 1=Q2, 2=Q3, 3=Q4)
					int lastQuarter = (today.Month - 1) / 3;
					// Despite its name, lastQuarter holds the current quarter, 0-based, so the
					// quarter before Q1 is Q4 of the prior year.
					if (lastQuarter == 0) // Current quarter is Q1
					{
						currentStartDate = new DateTime(today.Year - 1, 10, 1); // October 1st, previous year
						currentEndDate = new DateTime(today.Year - 1, 12, 31);  // December 31st, previous year
					}
					else
					{
						// Example: in August, (8 - 1) / 3 = 2, so the start is month (2 - 1) * 3 +
						// 1 = April and the end is June 30.
						currentStartDate = new DateTime(today.Year, (lastQuarter - 1) * 3 + 1, 1);
						currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
					}
					break;
				case DashboardFilterBy.ThisQuarter:
					// Example: in November, (11 - 1) / 3 + 1 = 4, so the start is month 10,
					// October 1.
					int currentQuarter = (today.Month - 1) / 3 + 1;
					currentStartDate = new DateTime(today.Year, (currentQuarter - 1) * 3 + 1, 1);
					currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
					break;
				case DashboardFilterBy.ThisYear:
					currentStartDate = new DateTime(today.Year, 1, 1);
					currentEndDate = new DateTime(today.Year, 12, 31);
					break;
				default:
					// An unrecognised filter yields a response without a data property.
					return response;
			}
		}
		else
		{
			return response;
		}

		// Fetch reviews in the current date range with rider IDs from orders
		var reviews = _context.CustomerRiderReviews.AsNoTracking()
			.Where(r => r.CreatedAt.Date >= currentStartDate && r.CreatedAt.Date <= currentEndDate)
			.Join(
				_context.Orders.AsNoTracking(),
				r => r.OrderId,
				o => o.Id,
				(r, o) => new { RiderId = (Guid?)o.RiderId, r.CreatedAt, r.Rating }
			);

		// Calculate number of days in range for daily chart
		var totalDays = ((int)(currentEndDate - currentStartDate).TotalDays) + 1;

		// Daily average rating per rider
		var dailyTop5Riders = await (from r in reviews
									 group r by new { r.CreatedAt.Date, r.RiderId } into g
									 select new
									 {
										 // Each row is one rider's mean rating for one calendar
										 // day; Rating is cast through int to decimal so the
										 // average keeps fractions.
										 Date = g.Key.Date,
										 RiderId = g.Key.RiderId,
										 AverageRating = g.Average(x => (decimal)(int)x.Rating)
									 })
					.ToListAsync(cancellationToken);

		// For each day, keeps the five riders with the highest averages.
		var dailyTop5RidersDict = dailyTop5Riders
			.GroupBy(x => x.Date)
			.ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.AverageRating).Take(5).ToList());

		// IDs are taken from all daily rows, not only the top five, so the weekly and monthly
		// rankings can also resolve names.
		var RiderIds = dailyTop5Riders.Select(d => d.RiderId).Distinct().ToList();

		var RiderNames = await _context.Riders
			.Where(k => RiderIds.Contains(k.Id))
			.Select(k => new { k.Id, k.User.Name })
			.ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

		// Lists every day in the inclusive range, so days without reviews still appear.
		var dates = Enumerable.Range(0, totalDays).Select(i => currentStartDate.AddDays(i)).ToList();

		// Entries are keyed by their "MMM dd" label, which the daily branches later match by
		// string.
		var formattedData = dates.Select(date => new
		{
			Date = date.ToString("MMM dd"),
			TopRiders = dailyTop5RidersDict.TryGetValue(date, out var riders)
				? riders.Select(x => (object)new
				{
					x.RiderId,
					RiderName = x.RiderId.HasValue && RiderNames.TryGetValue(x.RiderId.Value, out var name) ? name : null,
					x.AverageRating
				}).ToList()
				: new List<object>()
		}).ToList();

		// Daily rating
		var ratingData = await (from r in reviews
								group r by r.CreatedAt.Date into g
								select new
								{
									// This is the mean of all reviews that day, not a mean of the
									// riders' averages.
									Date = g.Key,
									AverageRating = g.Average(x => (decimal)(int)x.Rating)
								})
					.ToListAsync(cancellationToken);

		// Weekly Rating (for Days 30 - 89 filter)
		var weeklyData = dailyTop5Riders
			.GroupBy(x => new { WeekStart = currentStartDate.AddDays((x.Date - currentStartDate).Days / 7 * 7) })
			.Select(g => new
			{
				WeekStart = g.Key.WeekStart,
				AverageRating = g.Average(x => x.AverageRating),
				TopRiders = g.GroupBy(x => x.RiderId)
					.Select(k => new { RiderId = k.Key, AverageRating = k.Average(x => x.AverageRating) })
					.OrderByDescending(k => k.AverageRating)
					.Take(5)
					.ToList()
			})
			.ToList();

		// Weeks are 7-day blocks counted from the start date, not calendar weeks; 31 days gives
		// (31 + 6) / 7 = 5 blocks, and the last block's label runs past the end date.
		var totalWeeks = (totalDays + 6) / 7;
		var weeklyChart = Enumerable.Range(0, totalWeeks).Select(i =>
		{
			var weekStart = currentStartDate.AddDays(i * 7);
			// A block with no reviews still appears, with a 0 average and no riders.
			var week = weeklyData.FirstOrDefault(w => w.WeekStart == weekStart);
			return new
			{
				Week = $"Week {i + 1}",
				Range = $"{weekStart:MMM dd} - {weekStart.AddDays(6):MMM dd}",
				AverageRating = week?.AverageRating ?? 0m,
				TopRiders = week?.TopRiders.Select(x => (object)new
				{
					x.RiderId,
					RiderName = x.RiderId.HasValue && RiderNames.TryGetValue(x.RiderId.Value, out var name) ? name : null,
					x.AverageRating
				}).ToList() ?? new List<object>()
			};
		}).ToList();

		// Monthly Rating (for Over 90 days filter)
		var monthlyData = dailyTop5Riders
			.GroupBy(x => new { x.Date.Year, x.Date.Month })
			.Select(g => new
			{
				Month = new DateTime(g.Key.Year, g.Key.Month, 1),
				AverageRating = g.Average(x => x.AverageRating),
				TopRiders = g.GroupBy(x => x.RiderId)
					.Select(k => new { RiderId = k.Key, AverageRating = k.Average(x => x.AverageRating) })
					.OrderByDescending(k => k.AverageRating)
					.Take(5)
					.ToList()
			})
			.ToList();

		// Example: November 2023 to February 2024 gives 1 * 12 + (2 - 11) + 1 = 4 months.
		var totalMonths = ((currentEndDate.Year - currentStartDate.Year) * 12) + (currentEndDate.Month - currentStartDate.Month) + 1;
		var startMonth = new DateTime(currentStartDate.Year, currentStartDate.Month, 1);
		var monthlyChart = Enumerable.Range(0, totalMonths).Select(i =>
		{
			var month = startMonth.AddMonths(i);
			var data = monthlyData.FirstOrDefault(m => m.Month == month);
			// Unlike weekly blocks, months with no reviews are dropped from the chart.
			return data == null ? null : new
			{
				Month = month.ToString("MMM yy"),
				data.AverageRating,
				TopRiders = data.TopRiders.Select(x => (object)new
				{
					x.RiderId,
					RiderName = x.RiderId.HasValue && RiderNames.TryGetValue(x.RiderId.Value, out var name) ? name : null,
					x.AverageRating
				}).ToList()
			};
		}).Where(m => m != null).ToList();

		// Spans up to 29 days get daily items, 30–89 days get weekly blocks and 90 or more get
		// months; for example, a 28-day February is daily, a 31-day month is weekly and a quarter
		// is monthly.
		if (totalDays <= 29 && dto.StartDate != null)
		{
			response.data = new
			{
				Items = dates.Select(date => new
				{
					Date = date.ToString("MMM dd"),
					AverageRating = ratingData.FirstOrDefault(r => r.Date == date)?.AverageRating ?? 0m,
					TopRiders = formattedData.FirstOrDefault(f => f.Date == date.ToString("MMM dd"))?.TopRiders ?? new List<object>()
				}).ToList()
			};
		}
		else if (totalDays <= 29 && dto.FilterBy != null)
		{
			// Produces the same daily shape as the explicit-date branch.
			response.data = new
			{
				Items = dates.Select(date => new
				{
					Date = date.ToString("MMM dd"),
					AverageRating = ratingData.FirstOrDefault(r => r.Date == date)?.AverageRating ?? 0m,
					TopRiders = formattedData.FirstOrDefault(f => f.Date == date.ToString("MMM dd"))?.TopRiders ?? new List<object>()
				}).ToList()
			};
		}
		else if (totalDays >= 30 && totalDays <= 89)
		{
			response.data = new { Items = weeklyChart };
		}
		else if (totalDays >= 90)
		{
			response.data = new { Items = monthlyChart };
		}

		return response;

	}

	#endregion
}
