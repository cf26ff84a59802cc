/*
 * Reads a rider's profile, statistics and trips from the EF Core context without change tracking
 * and shapes them into view models. The profile method runs three separate queries: the rider with
 * its account, the rider's trips with driver account and vehicle, and the rider's invoices. It
 * then combines them in memory. The statistics method only derives promo totals from counters on a
 * rider object the caller has already loaded. The paging method filters and orders trips, counts
 * them before taking a page, and then attaches invoice images with a second query limited to that
 * page's trip ids.
 */
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Trip;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Spec;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Repository for riders; every query here runs on the _context inherited from
    /// GenericRepository.
    /// </summary>
    public class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        // 1. الحصول على بيانات الراكب مع كل التفاصيل
        public async Task<RiderWithDetailsViewModel> GetRiderWithDetailsAsync(int riderId)
        {
            // Account is included because the final view model reads name, phone and join date
            // from it.
            var rider = await _context.Riders
                .AsNoTracking()
                .Include(r => r.Account)
                .Where(r => r.Id == riderId)
                .FirstOrDefaultAsync();

            // An unknown rider id yields null, and no trip or invoice queries are run, so callers
            // must handle null.
            if (rider == null)
                return null;

            // جلب رحلات الراكب مع بيانات السائق والمركبة (استعلام منفصل)
            var tripsQuery = _context.Trips
                .AsNoTracking()
                .Where(t => t.RiderId == riderId)
                .Include(t => t.Driver)
                    .ThenInclude(d => d.Account)
                .Include(t => t.Driver)
                    .ThenInclude(d => d.Vehicle)
                .OrderByDescending(t => t.CreatedAt);

            // Trips are materialized once, newest first, so the mapping and both status counts
            // below work on this same in-memory list.
            var trips = await tripsQuery.ToListAsync();

            // Addresses is one pipe-separated string, so "A|B|C" becomes three entries and a null
            // value becomes an empty list; a missing driver or account gives the fallback name
            // label.
            var tripDtos = trips.Select(t => new TripBasicViewModel
            {
                Id = t.Id,
                Date = t.CreatedAt.ToString("yyyy-MM-dd"),
                Time = t.CreatedAt.ToString("HH:mm"),
                Addresses = t.Addresses?.Split('|').ToList() ?? new List<string>(),
                TripCost = t.TripFee,
                DriverProfitAmount = t.DriverProfitAmount,
                AppProfitAmount = t.SolvonoProfitAmount,
                DriverName = t.Driver?.Account != null
                    ? $"{t.Driver.Account.FirstName} {t.Driver.Account.LastName}".Trim()
                    : "غير معروف",
                DriverPhone = t.Driver?.Account?.PhoneNumber,
                DriverCarType = t.Driver?.Vehicle?.Type != null ? t.Driver.Vehicle.Type.ToString() : null,
                DriverCarModel = t.Driver?.Vehicle?.Model,
                DriverCarColor = t.Driver?.Vehicle?.Color
            }).ToList();

            var completed = trips.Count(t => t.Status == TripStatus.Completed);
            // Only Cancelled trips count as rejected, so trips in any other status fall in neither
            // count and the two counts can sum to less than the total.
            var rejected = trips.Count(t => t.Status == TripStatus.Cancelled);

            // 4. تجميع الفواتير
            var invoicesQuery = _context.Invoices
                .AsNoTracking()
                .Where(i => i.RiderId == riderId);

            // This takes every invoice of the rider, with no link to a specific trip and no
            // ordering.
            var invoices = await invoicesQuery
                .Select(i => new InvoiceBaseDTO
                {
                    Date = i.CreatedAt.ToString("yyyy-MM-dd"),
                    Amount = i.Amount,
                    InvoiceImage = i.ImageUrl
                })
                .ToListAsync();

            // 5. بناء الـ ViewModel النهائي
            var riderViewModel = new RiderWithDetailsViewModel
            {
                Id = rider.Id,
                FirstName = rider.Account.FirstName,
                LastName = rider.Account.LastName,
                Phone = rider.Account.PhoneNumber,
                ProfileImage = rider.ProfileImage,
                JoinDate = rider.Account.CreatedAt,
                RidesCount = trips.Count,
                CompletedRides = completed,
                RejectedRides = rejected,
                TripsCount = trips.Count,
                UnderReview = false,
                Trips = tripDtos,

                TripsDetails = new TripsDetailsDTO
                {
                    TotalTrips = trips.Count,
                    CompletedTrips = completed,
                    RejectedTrips = rejected,
                    Invoices = invoices
                }
            };

            // The same trip total is repeated in RidesCount, TripsCount and
            // TripsDetails.TotalTrips, and UnderReview is always false here.
            return riderViewModel;
        }

        // 2. الحصول على إحصائيات الراكب
        public async Task<RiderStatisticsDto> GetRiderStatisticsAsync(Rider rider)
        {
            // Each "available" figure is remaining plus used, so 3 remaining and 2 used report 5
            // available and 2 used; no database access is needed.
            int premierAvailable = rider.PremierPromosAvailable + rider.PremierPromosUsed;
            int premierUsed = rider.PremierPromosUsed;
            int regularAvailable = rider.RegularPromosAvailable + rider.RegularPromosUsed;
            int regularUsed = rider.RegularPromosUsed;

            return new RiderStatisticsDto
            {
                ReferralCode = rider.ReferralCode,
                Points = rider.Points,
                PointsToFirstRedemption = rider.PointsToFirstRedemption,
                ReferralCount = rider.ReferralCount,

                ReferralPointsToFirstRedemption = rider.ReferralPointsToFirstRedemption,

                PremierPromosAvailable = premierAvailable,
                PremierPromosUsed = premierUsed,
                RegularPromosAvailable = regularAvailable,
                RegularPromosUsed = regularUsed
            };
        }

        // 4. الحصول على الرحلات مع ترقيم الصفحات ودعم الفاتورة
        public async Task<(List<RiderTripsPageDto> Data, int TotalCount)> GetPagedTripsWithInvoiceAsync( int riderId,int? status, PaginationFilter validFilter)
        {
            // PageNumber is one-based: page 3 with size 10 skips 20 rows, and page 1 skips none.
            int skip = (validFilter.PageNumber - 1) * validFilter.PageSize;

            // A null status returns trips of all statuses; otherwise status is compared with the
            // enum's integer value.
            var baseQuery = _context.Trips
                .AsNoTracking()
                .Where(t => t.RiderId == riderId && (!status.HasValue || (int)t.Status == status.Value)).Include(x=>x.Driver).ThenInclude(x=>x.Account)
                .Include(x=>x.Driver).ThenInclude(x=>x.Vehicle)
                .OrderByDescending(t => t.CreatedAt);

            // The total is counted over the filtered query before paging, so it reflects all
            // matching trips rather than just this page.
            var totalCount = await baseQuery.CountAsync();

            var tripsPage = await baseQuery
                .Skip(skip)
                .Take(validFilter.PageSize)
                .ToListAsync();

            // الحصول على الفواتير المرتبطة بهذه الرحلات فقط
            var tripIds = tripsPage.Select(t => t.Id).ToList();
            // The lookup is limited to this page's trip ids and keyed by TripId, so each trip must
            // have at most one invoice, because ToDictionaryAsync throws on a repeated key.
            var invoices = await _context.Invoices
                .AsNoTracking()
                .Where(i => i.RiderId == riderId && tripIds.Contains(i.TripId.Value))
                .Select(i => new { i.TripId, i.ImageUrl })
                .ToDictionaryAsync(i => i.TripId, i => i.ImageUrl);

            var resultList = new List<RiderTripsPageDto>();
            // Id is a running row position across pages, not the trip id: page 2 with size 10
            // numbers rows from 11.
            var index = skip + 1;
            foreach (var trip in tripsPage)
            {
                // Trips without an invoice get a null image.
                var invoiceImage = invoices.TryGetValue(trip.Id, out var img) ? img : null;

                // Pickup is the first pipe segment, and Destinations holds every segment including
                // the pickup; UnderReview is true only when the status name is "Requested".
                resultList.Add(new RiderTripsPageDto
                {
                    Id = index,
                    Date = trip.CreatedAt.ToString("yyyy-MM-dd"),
                    Time = trip.CreatedAt.ToString("HH:mm"),
                    TripCost = trip.TripFee,
                    DriverProfitAmount = trip.DriverProfitAmount,
                    AppProfitAmount = trip.SolvonoProfitAmount,
                    PickupLocationText = trip.Addresses.Split("|")[0],
                    Destinations = trip.Addresses.Split("|") ,
                    DriverName = trip.Driver?.Account != null
                        ? $"{trip.Driver.Account.FirstName} {trip.Driver.Account.LastName}".Trim()
                        : "غير معروف",
                    DriverPhone = trip.Driver?.Account?.PhoneNumber,
                    DriverCarType = trip.Driver?.Vehicle?.Type != null ? trip.Driver.Vehicle.Type.ToString() : null,
                    DriverCarModel = trip.Driver?.Vehicle?.Model,
                    DriverCarColor = trip.Driver?.Vehicle?.Color,
                    UnderReview = trip.Status.ToString() == "Requested",
                    Status = (int)trip.Status,
                    InvoiceImage = invoiceImage
                });
                index++;
            }

            // Returns the page rows together with the filtered total for computing page counts.
            return (resultList, totalCount);
        }
    }
}
