/*
 * Builds a dashboard payload of kitchen review ratings for one date range, taken from explicit
 * dates or a named period filter. Reviews are joined to their orders so each rating is attributed
 * to a kitchen, then averaged per kitchen per day in the database. In memory, those daily rows
 * feed a daily top-five list, weekly buckets and monthly buckets. One series is chosen by range
 * length and stored under `data` on an ExpandoObject; if no range can be resolved, the object is
 * returned with no properties.
 */
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Context;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Dashboard;
using System.Dynamic;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Runs two database aggregations over the same joined query plus one name lookup;
        /// everything after those three awaits is in-memory shaping of the results.
        /// </summary>
        public async Task<ExpandoObject> GetKitchenStatisticsAsync(DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            // Dynamic so that `data` can be attached with a different anonymous shape in each
            // branch; the early returns leave it with no `data` property at all.
            dynamic buildingObject = new ExpandoObject();
            // All named filters are computed from the UTC date, so "today" follows UTC rather than
            // local time.
            var now = DateTime.UtcNow;
            DateTime currentStartDate;
            DateTime currentEndDate;

            // تحديد نطاق الفترة الحالية (currentStartDate & currentEndDate)
            if (dto.StartDate.HasValue)
            {
                // An explicit start date wins over FilterBy; a missing end date defaults to today
                // (UTC), and both are truncated to midnight so later comparisons are by whole day.
                currentStartDate = dto.StartDate.Value.Date;
                currentEndDate = (dto.EndDate?.Date ?? now.Date);
            }
            else if (dto.FilterBy.HasValue)
            {
                switch (dto.FilterBy)
                {
                    case DashboardFilterBy.Today:
                        currentStartDate = now.Date;
                        currentEndDate = now.Date;
                        break;
                    case DashboardFilterBy.Yesterday:
                        currentStartDate = now.AddDays(-1).Date;
                        currentEndDate = now.AddDays(-1).Date;
                        break;
                    case DashboardFilterBy.ThisWeek:
                        // DayOfWeek counts Sunday as 0, so weeks run Sunday to Saturday; on a
                        // Wednesday (3) this steps back 3 days to Sunday and the end is the
                        // following Saturday.
                        currentStartDate = now.AddDays(-(int)now.DayOfWeek).Date;
                        currentEndDate = currentStartDate.AddDays(6).Date;
                        break;
                    case DashboardFilterBy.LastWeek:
                        // Same Sunday anchor moved back a further 7 days, giving the previous
                        // Sunday–Saturday week.
                        currentStartDate = now.AddDays(-(int)now.DayOfWeek - 7).Date;
                        currentEndDate = currentStartDate.AddDays(6).Date;
                        break;
                    case DashboardFilterBy.ThisMonth:
                        currentStartDate = new DateTime(now.Year, now.Month, 1);
                        // First of next month minus one day yields the last day, e.g. Feb 1 2024 →
                        // Mar 1 → Feb 29.
                        currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                        break;
                    case DashboardFilterBy.LastMonth:
                        // AddMonths handles the year rollover, so in January this yields December
                        // 1 of the prior year.
                        currentStartDate = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
                        currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                        break;
                    case DashboardFilterBy.LastQuarter:
                        // Zero-based quarter index: January–March is 0, so May gives (5-1)/3 = 1
                        // and the previous quarter starts in month (1-1)*3+1 = 1, running January
                        // 1 to March 31.
                        var currentQuarter = (now.Month - 1) / 3;
                        if (currentQuarter == 0)
                        {
                            // During the first quarter the previous quarter is October–December of
                            // the prior year, which the general formula cannot express.
                            currentStartDate = new DateTime(now.Year - 1, 10, 1);
                            currentEndDate = new DateTime(now.Year - 1, 12, 31);
                        }
                        else
                        {
                            currentStartDate = new DateTime(now.Year, (currentQuarter - 1) * 3 + 1, 1);
                            currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                        }
                        break;
                    case DashboardFilterBy.ThisQuarter:
                        // One-based here: August gives (8-1)/3+1 = 3, so the range starts July 1
                        // and ends September 30.
                        var thisQuarter = (now.Month - 1) / 3 + 1;
                        currentStartDate = new DateTime(now.Year, (thisQuarter - 1) * 3 + 1, 1);
                        currentEndDate = currentStartDate.AddMonths(3).AddDays(-1);
                        break;
                    case DashboardFilterBy.ThisYear:
                        currentStartDate = new DateTime(now.Year, 1, 1);
                        currentEndDate = new DateTime(now.Year, 12, 31);
                        break;
                    default:
                        // Filter values with no case here produce an empty object instead of a
                        // default range.
                        return buildingObject;
                }
            }
            else
            {
                // Neither a start date nor a filter was supplied, so there is nothing to compute.
                return buildingObject;
            }

            // جلب بيانات التقييمات ضمن النطاق الحالي مع ربط الطلبيات والمطابخ
            var reviewsQuery = _context.CustomerOrderReviews.AsNoTracking()
                .Where(r => r.CreatedAt.Date >= currentStartDate && r.CreatedAt.Date <= currentEndDate);

            // Orders are left unfiltered; the inner join below keeps only orders referenced by
            // in-range reviews, and reviews with no matching order are dropped.
            var ordersQuery = _context.Orders.AsNoTracking();

            // Still a deferred query; it is executed twice, once for the per-kitchen daily
            // grouping and once for the all-kitchen daily averages.
            var reviewOrderQuery = reviewsQuery.Join(
                ordersQuery,
                r => r.OrderId,
                o => o.Id,
                (r, o) => new
                {
                    KitchenId = o.KitchenId,
                    CreatedAt = r.CreatedAt,
                    Rating = r.Rating
                });

            // حساب عدد الأيام في الفترة الحالية
            var numDays = (int)(currentEndDate - currentStartDate).TotalDays + 1;

            // تجميع بيانات التقييمات: بحيث نحصل على متوسط التقييم لكل مطبخ لكل يوم
            var tempGrouped = await reviewOrderQuery
                .GroupBy(x => new { x.CreatedAt.Date, x.KitchenId })
                .Select(g => new
                {
                    Date = g.Key.Date,
                    KitchenId = g.Key.KitchenId,
                    AverageRating = g.Average(x => (decimal)x.Rating)
                })
                .ToListAsync(cancellationToken);

            // بناء قاموس يحتوي على أعلى 5 مطابخ لكل يوم
            var dailyTop5KitchensDict = tempGrouped
                .GroupBy(x => x.Date)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(x => x.AverageRating)
                          .Take(5)
                          .ToList()
                );

            // بناء قائمة بمعرفات المطابخ المرشحة من الجميع (بدون تصفية حسب اليوم)
            var kitchenIds = tempGrouped.Select(d => d.KitchenId).Distinct().ToList();
            // Names are fetched for every kitchen seen on any day; ids absent from this lookup are
            // shown as "Unknown" in every series.
            var kitchenNamesDict = await _context.Kitchens
                .Where(k => kitchenIds.Contains(k.Id))
                .Select(k => new { k.Id, k.Name })
                .ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

            // بناء قائمة البيانات اليومية بحيث تشمل كل الأيام في النطاق الحالي (حتى لو لم توجد تقييمات ليوم معين)
            var daysList = Enumerable.Range(0, numDays)
                .Select(i => currentStartDate.AddDays(i))
                .ToList();

            // One entry per day of the range, keyed by the same yyyy-MM-dd string used later to
            // pick jsonData, so days with no reviews still appear with an empty list.
            var formattedData = daysList.Select(date => new
            {
                date = date.ToString("yyyy-MM-dd"),
                // jsonData يتضمن فقط أفضل 5 مطابخ لهذا اليوم، وإذا لم تتوفر بيانات في أي يوم فسيكون jsonData فارغاً
                jsonData = dailyTop5KitchensDict.TryGetValue(date, out var topList)
                                ? topList.Select(k => new
                                {
                                    KitchenName = kitchenNamesDict.ContainsKey(k.KitchenId)
                                                        ? kitchenNamesDict[k.KitchenId]
                                                        : "Unknown",
                                    KitchenId = k.KitchenId,
                                    AverageRating = k.AverageRating
                                }).Cast<Object>().ToList()
                                : new List<Object>()
            }).ToList();

            // متوسط التقييم لكل يوم (على مستوى كل المطابخ)
            var ratingData = await reviewOrderQuery
                .GroupBy(x => x.CreatedAt.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    AverageRating = g.Average(x => (decimal)x.Rating)
                })
                .ToListAsync(cancellationToken);

            // حساب monthlyData (متوسط التقييم لكل مطبخ لكل شهر)
            var monthlyData = tempGrouped
                .GroupBy(t => new { t.Date.Year, t.Date.Month })
                .Select(g => new
                {
                    Date = new DateTime(g.Key.Year, g.Key.Month, 1),
                    AverageRating = g.Average(x => x.AverageRating),
                    Top = g.GroupBy(x => x.KitchenId)
                           .Select(k => new
                           {
                               KitchenId = k.Key,
                               AverageRating = k.Average(x => x.AverageRating)
                           })
                           .OrderByDescending(x => x.AverageRating)
                           .Take(5)
                           .ToList()
                })
                .ToList();

            // حساب weeklyTrendData و monthlyTrendData

            // نحسب عدد الأشهر في الفترة الحالية
            int monthsCount = ((currentEndDate.Year - currentStartDate.Year) * 12)
                              + (currentEndDate.Month - currentStartDate.Month) + 1;
            // monthsCount counts calendar months touched by the range, e.g. Nov 15 2023 to Feb 10
            // 2024 gives 1*12 + (2-11) + 1 = 4.
            DateTime startMonth = new DateTime(currentStartDate.Year, currentStartDate.Month, 1);

            // بناء قائمة الأشهر مع البيانات
            var monthlyTrendData = Enumerable.Range(0, monthsCount)
                .Select(i =>
                {
                    // Monthly averages are means of per-kitchen daily averages, so each
                    // kitchen-day weighs the same whatever its review count.
                    DateTime m = startMonth.AddMonths(i);
                    // بيانات هذا الشهر من monthlyData
                    var monthData = monthlyData.FirstOrDefault(d => d.Date == m);
                    // Months with no reviews are dropped rather than zero-filled, so this series
                    // can have gaps, and its labels are bare three-letter month names without the
                    // year.
                    if (monthData == null)
                        return null;
                    return new
                    {
                        Date = m.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture),
                        AverageRating = monthData.AverageRating,
                        Top = monthData.Top.Select(k => new
                        {
                            KitchenName = kitchenNamesDict.ContainsKey(k.KitchenId)
                                                ? kitchenNamesDict[k.KitchenId]
                                                : "Unknown",
                            KitchenId = k.KitchenId,
                            AverageRating = k.AverageRating
                        }).Cast<Object>().ToList()
                    };
                })
                .Where(x => x != null)
                .ToList();

            // حساب weeklyTrendData: تقسيم الفترة الحالية إلى أسابيع متتالية
            int totalWeeks = (numDays + 6) / 7;
            // Weeks are counted from the range start, not from a calendar weekday: 31 days gives
            // (31+6)/7 = 5 buckets, the last covering days 29–31.
            var weeklyTrendData = Enumerable.Range(0, totalWeeks)
                .Select(i =>
                {
                    DateTime weekStart = currentStartDate.AddDays(i * 7);
                    DateTime weekEndCandidate = weekStart.AddDays(6);
                    // Clamps the final bucket so it never extends past the range end.
                    if (weekEndCandidate > currentEndDate)
                        weekEndCandidate = currentEndDate;
                    // بيانات الأيام الواقعة ضمن هذه الفترة
                    var weekRows = tempGrouped.Where(t => t.Date >= weekStart && t.Date <= weekEndCandidate).ToList();
                    // Unlike the monthly series, empty weeks are kept and reported with a rating
                    // of 0 and an empty kitchen list.
                    var week = weekRows.Count == 0 ? null : new
                    {
                        AverageRating = weekRows.Average(x => x.AverageRating),
                        Top = weekRows.GroupBy(x => x.KitchenId)
                               .Select(k => new
                               {
                                   KitchenId = k.Key,
                                   AverageRating = k.Average(x => x.AverageRating)
                               })
                               .OrderByDescending(x => x.AverageRating)
                               .Take(5)
                               .ToList()
                    };
                    // The `month` label uses the current culture for month abbreviations, while
                    // the monthly series formats with the invariant culture.
                    return new
                    {
                        month = $"{weekStart:MMM dd} - {weekEndCandidate:MMM dd}",
                        date = weekStart.ToString("yyyy-MM-dd"),
                        averageRating = week?.AverageRating ?? 0m,
                        jsonData = week == null
                                        ? new List<Object>()
                                        : week.Top.Select(k => new
                                        {
                                            KitchenName = kitchenNamesDict.ContainsKey(k.KitchenId)
                                                                ? kitchenNamesDict[k.KitchenId]
                                                                : "Unknown",
                                            KitchenId = k.KitchenId,
                                            AverageRating = k.AverageRating
                                        }).Cast<Object>().ToList()
                    };
                })
                .ToList();

            // اختيار بيانات المخطط حسب طول الفترة: يومية، أسبوعية أو شهرية
            if (numDays <= 29 && dto.StartDate.HasValue)
            {
                // Per-day averages here come from ratingData, which averages raw reviews across
                // all kitchens, so they are weighted per review; First always succeeds because
                // formattedData is built from the same daysList.
                buildingObject.data = new
                {
                    chartData = daysList.Select(date =>
                    {
                        var label = date.ToString("yyyy-MM-dd");
                        return new
                        {
                            date = label,
                            averageRating = ratingData.FirstOrDefault(r => r.Date == date)?.AverageRating ?? 0m,
                            jsonData = formattedData.First(f => f.date == label).jsonData
                        };
                    }).ToList()
                };
            }
            else if (numDays <= 29 && dto.FilterBy.HasValue)
            {
                // Same daily shape for named filters; a 29-day February under ThisMonth lands
                // here, while 30- and 31-day months fall through to the weekly branch.
                buildingObject.data = new
                {
                    chartData = daysList.Select(date =>
                    {
                        var label = date.ToString("yyyy-MM-dd");
                        return new
                        {
                            date = label,
                            averageRating = ratingData.FirstOrDefault(r => r.Date == date)?.AverageRating ?? 0m,
                            jsonData = formattedData.First(f => f.date == label).jsonData
                        };
                    }).ToList()
                };
            }
            else if (numDays >= 30 && numDays <= 89)
            {
                // Ranges of 30–89 days are reported as weekly buckets.
                buildingObject.data = new { chartData = weeklyTrendData };
            }
            else if (numDays >= 90)
            {
                // Ranges of 90 days or more are reported monthly; every quarter filter (90–92
                // days) and ThisYear end up here.
                buildingObject.data = new { chartData = monthlyTrendData };
            }

            // A range that matches none of the branches above returns without a `data` property.
            return buildingObject;
        }
    }
}
