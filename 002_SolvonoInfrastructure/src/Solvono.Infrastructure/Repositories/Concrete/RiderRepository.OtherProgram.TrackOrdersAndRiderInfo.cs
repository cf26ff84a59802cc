/*
 * Runs the rider-facing read queries against the EF Core context: pending orders a rider could
 * claim, paged notifications, paged documents, and a full rider profile. Each method builds an
 * IQueryable and projects it into view models, so only the chosen columns are loaded. The two
 * filter methods share one pattern. They apply an optional predicate and fall back to a default
 * order when none is given. They count the ordered query first and then page it with
 * ApplyPagination. Notification timestamps are shifted into the rider's own time zone through
 * _timeZoneHelper while they are projected.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// Returns orders the rider may still accept, each with its remaining seats and the seconds
        /// left before its five-minute offer window closes.
        /// </summary>
        public async Task<List<TrackOrdersViewModel>> TrackNewOrdersAsync(Guid riderId, CancellationToken cancellationToken)
        {
            var rider = await _context.Riders
                .FirstOrDefaultAsync(x => x.Id == riderId && x.DeletedAt == null, cancellationToken);

            // When no non-deleted rider matches, rider?.Status is null, which is not Available, so
            // an unknown rider also gets an empty list rather than an exception.
            if (rider?.Status != RiderStatus.Available || rider?.Area == null || rider?.ServiceId == null)
                return new List<TrackOrdersViewModel>();


            // An order qualifies only if every one of these holds: it is Pending, its pickup city
            // equals the rider's Area, and its service matches the rider's. It also needs a free
            // slot, and a null MaxRiders means unlimited. The rider must not already be assigned
            // to it and must not have a Missed log for it. For example, with MaxRiders 3 and two
            // riders assigned, the order is included with RemainingRiders 1.
            // ExpirationTimeInSeconds is measured against DateTime.UtcNow, so it is meaningful
            // only if CreatedAt is stored in UTC.
            var orders = await _context.Orders
                 .AsNoTracking()
                 .Where(o =>
                     o.Status == OrderStatusEnum.Pending &&
                     o.PickUpCity == rider.Area &&
                     o.ServiceId == rider.ServiceId &&
                     (o.MaxRiders == null || o.Riders.Count() < o.MaxRiders) &&
                     !o.Riders.Any(r => r.Id == riderId) &&
                     o.OrderLogs.Any(log => log.RiderId == riderId && log.Status == OrderStatusEnum.Missed) == false)
                 .Select(o => new TrackOrdersViewModel
                 {
                     Id = o.Id,
                     OrderNumber = o.OrderNumber,
                     PickUpCity = o.PickUpCity,
                     DeliveryCity = o.DeliveryCity,
                     RiderFees = o.RiderFees,
                     CreatedAt = o.CreatedAt,
                     Lat = o.Lat,
                     Lng = o.Lng,
                     MaxRiders = o.MaxRiders,
                     Distance = o.Distance,
                     RemainingRiders = o.MaxRiders - o.Riders.Count(),
                     ExpirationTimeInSeconds = (o.CreatedAt.AddMinutes(5) - DateTime.UtcNow).TotalSeconds
                 })
                 .ToListAsync(cancellationToken);

            // Expiry is checked in memory after loading: an order created 2 minutes ago has about
            // 180 seconds left and stays, while one created 6 minutes ago has about -60 and is
            // dropped.
            return orders.Where(z=>z.ExpirationTimeInSeconds > 0).ToList();


        }

        /// <summary>
        /// Pages notifications and returns the current page together with the total number of
        /// matches. A null filter matches every notification.
        /// </summary>
        public async Task<(List<RiderNotificationsViewModel> Notifications, int Total)> FilterNotificationsAsync(bool asNoTracking, System.Linq.Expressions.Expression<Func<AppRiderNotification, bool>>? queryFilter, Func<IQueryable<AppRiderNotification>, IOrderedQueryable<AppRiderNotification>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
        {
            IQueryable<AppRiderNotification> query = _context.AppRiderNotifications
                 .ApplyTracking(asNoTracking)
                 .Include(k => k.Rider)
                 .Include(k => k.Order)
                 .Where(queryFilter ?? (k => true));

            // Without a caller-supplied ordering, the newest notifications come first. An ordering
            // is needed before paging so that page boundaries stay stable.
            query = orderBy is null ? query.OrderByDescending(k => k.CreatedAt) : orderBy(query);
            // The total is counted before paging, so it reflects all matching rows rather than the
            // size of the page.
            int total = await query.CountAsync(cancellationToken);

            // When nothing matches, this returns early and skips the second query.
            if (total == 0)
                return (new List<RiderNotificationsViewModel>(), total);

            // ReadAt and CreatedAt are converted to the rider's user time zone when one is set.
            // Otherwise the stored values are returned unchanged, and an unread notification keeps
            // a null ReadAt.
            List<RiderNotificationsViewModel> notifications = await query
                .ApplyPagination(validFilter)
                .Select(n => new RiderNotificationsViewModel
                {
                    Id = n.Id,
                    OrderId = n.OrderId,
                    Type = n.Type,
                    Title = n.Title,
                    Details = n.Details,
                    ReadAt = n.ReadAt != null && n.Rider.User.TimeZone != null ? _timeZoneHelper.ConvertUtcToUserLocalTime(n.Rider.User.TimeZone!, n.ReadAt.Value) :
                    n.ReadAt,
                    CreatedAt = n.Rider.User.TimeZone != null ? _timeZoneHelper.ConvertUtcToUserLocalTime(n.Rider.User.TimeZone!, n.CreatedAt) : n.CreatedAt
                })
                .ToListAsync(cancellationToken);

            return (notifications, total);
        }

        /// <summary>
        /// Builds the profile of a non-deleted rider from user, service, bank, vehicle, document
        /// and order data. FirstAsync throws when no such rider exists.
        /// </summary>
        public async Task<RiderViewModel> GetRiderInfoAsync(Guid riderId, bool asNoTracking , CancellationToken cancellationToken)
        {
            var myData = await _context.Riders
                .ApplyTracking(asNoTracking)
                .Include(x => x.Service)
                .Include(x => x.Documents)
                .Include(x => x.Orders)
                .Where(x => x.Id == riderId && x.DeletedAt == null)
                .Select(t => new
                {
                    t.Id,
                    t.NationalId,
                    t.CompanyId,
                    t.CompanyUserNumber,
                    t.LicenseNumber,
                    t.Age,
                    t.IsVerified,

                    t.VehicalType,
                    t.User.FirstName,
                    t.User.LastName,
                    t.User.PhoneNumber,
                    t.User.ImgUrl,
                    t.User.Address,
                    t.User.City,

                    t.ServiceId,
                    t.Service.NameEn,
                    t.Service.NameAr,

                    t.CreatedAt,
                    t.Salary,
                    t.LastLogin,
                    t.LastLogout,
                    t.Status,
                    Documents = t.Documents.Select(d => new RiderDocumntsDto
                    {
                        riderId = t.Id,
                        Url = d.Url,
                        IsApproved = d.IsApproved,
                        DocumentType = d.DocumentType,
                        DocumentStatus = d.DocumentStatus
                    }).ToList(),
                    t.BankData!.BankName,
                    t.BankData!.AccNumber,
                    t.BankData!.AccHolderName,
                    VehicalData = new
                    {
                        t.VehicalData!.Model,
                        t.VehicalData!.Number,
                        t.VehicalData!.interiorColour,
                        t.VehicalData!.PlateLetters,
                        t.VehicalData!.VehicleType
                    },
                    RiderFees = t.Orders.Select(x => x.RiderFees)
                })
                .FirstAsync(cancellationToken);

            // Null text fields become empty strings and timestamps are formatted with ToString.
            // TotalCash is the sum of RiderFees over all of the rider's orders, whatever their
            // status. For example, fees of 10 and 15 give 25, and RiderOrderFees lists those same
            // values.
            return new RiderViewModel()
            {
                Id = myData.Id,
                NationalIdSerial = myData.NationalId ?? "",
                CompanyId = myData.CompanyId ?? "",
                CompanyUserNumber = myData.CompanyUserNumber ?? "",
                LicenseNumbere = myData.LicenseNumber ?? "",
                Age = myData.Age ?? "",
                IsVerified = myData.IsVerified,

                VehicalType = Enum.GetName(typeof(VehicalType), (VehicalType)myData.VehicalType!),
                FirstName = myData.FirstName,
                LastName = myData.LastName,
                PhoneNumber = myData.PhoneNumber,
                ImgUrl = myData.ImgUrl ?? "",
                City = myData.City ?? "",
                Address = myData.Address ?? "",
                TotalCash = myData.RiderFees.Sum(),

                ServiceId = myData.ServiceId,
                ServiceName = myData.NameEn,
                ServiceNameAr = myData.NameAr,

                CreatedAt = myData.CreatedAt?.ToString(),
                Salary = myData.Salary ?? "",
                LastLogin = myData.LastLogin?.ToString(),
                LastLogout = myData.LastLogout?.ToString(),
                Status = (int)myData.Status!,
                Documents = myData.Documents,
                BankName = myData.BankName!,
                AccNumber = myData.AccNumber!,
                AccHolderName = myData.AccHolderName!,
                Model = myData.VehicalData.Model,
                VehicalNumber = myData.VehicalData.Number!,
                interiorColour = myData.VehicalData.interiorColour!,
                PlateLetters = myData.VehicalData.PlateLetters!,
                VehicleType = myData.VehicalData.VehicleType,
                RiderOrderFees = myData.RiderFees.ToList()
            };
        }

        /// <summary>
        /// Pages rider documents and returns the page together with the total count, using the same
        /// flow as the notification query. A null filter matches every document.
        /// </summary>
        public async Task<(List<DocumentViewModel> documents, int total)> FilterDocumentsAsync(bool asNoTracking, System.Linq.Expressions.Expression<Func<RiderDocuments, bool>>? queryFilter, Func<IQueryable<RiderDocuments>, IOrderedQueryable<RiderDocuments>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
        {
            IQueryable<RiderDocuments> query = _context.RiderDocuments
                .ApplyTracking(asNoTracking)
                .Include(k => k.Rider)
                .Where(queryFilter ?? (k => true));

            // The default ordering is by DocumentStatus, descending.
            query = orderBy is null ? query.OrderByDescending(k => k.DocumentStatus) : orderBy(query);
            // The count covers every matching document before paging is applied.
            int total = await query.CountAsync(cancellationToken);

            if (total == 0)
                return (new List<DocumentViewModel>(), total);
            // Only the type, status, URL and approval flag are projected, so the rider data loaded
            // by Include does not reach the result.
            List<DocumentViewModel> documents = await query
                 .ApplyPagination(validFilter)
                 .Select(n => new DocumentViewModel
                 {
                     DocumentType = n.DocumentType,
                     DocumentStatus = n.DocumentStatus,
                     Url = n.Url,
                     IsApproved = n.IsApproved
                 })
                 .ToListAsync(cancellationToken);

            return (documents, total);

        }
    }
}
