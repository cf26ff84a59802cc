/*
 * Read-side queries for riders and their orders, vehicles, reviews, documents, notifications and
 * time zones, all built on the class's EF Core `_context`, plus one call that stages document rows
 * for insert. Paged list methods follow one pattern: optionally turn off change tracking, apply
 * the caller's filter and sort, count the whole filtered set, then skip and take one page and
 * project it into a view model. Single-item lookups return null when nothing matches, and several
 * offer an `asNoTracking` switch between read-only results and tracked entities that the caller
 * can change and save. Detail views also use `_objectStorageService` to turn stored image keys
 * into image values.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// Returns one page of orders as `RiderOrdersViewModel` together with the number of orders
        /// that pass `queryFilter` before paging, so callers can work out the page count.
        /// </summary>
        public async Task<(List<RiderOrdersViewModel>, int)> GetRiderOrdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<Order> query = _context.Orders;
            // With `asNoTracking` true, the context does not track the returned orders; this suits
            // the read-only projection built below.
            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }
            if (queryFilter != null)
            {
                query = query.Where(queryFilter);
            }
            // Newest orders come first by default; a caller-supplied `orderBy` is then applied on
            // top of this sort.
            query = query.OrderByDescending(x => x.CreatedAt);
            if (orderBy != null)
            {
                query = orderBy(query);
            }

            // The count runs synchronously on the filtered, sorted query before `Skip`/`Take`, so
            // it is the total across all pages, not the size of this page.
            int totalCount = query.Count();
            // Page offset example: PageNumber 3 and PageSize 10 skip 20 rows and take the next 10.
            // `OrderReviewImages` is a comma-joined string split with `StringSplitOptions.None`,
            // so "a,,b" yields three entries, one of them empty. `IsReported` is true only for
            // `OrderStatus.EscalatedDieSupport`. `RiderProfileImageKey` is null when the order has
            // no rider.
            List<RiderOrdersViewModel> result = await query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize)
                .Select(o => new RiderOrdersViewModel
                {
                    Id = o.Id,
                    TrackingCode = o.TrackingCode,
                    CreatedAt = o.CreatedAt,
                    Customer = new RiderOrderCustomerViewModel
                    {
                        Id = o.Customer!.Id,
                        ProfileImageKey = o.Customer!.User.ProfileImageKey,
                        Name = $"{o.Customer.User.FirstName} {o.Customer.User.LastName}"
                    },
                    Status = o.Status.ToString(),
                    Amount = o.Amount,
                    DeliveryCharges = o.DeliveryFee,
                    CustomerCharges = o.CustomerCharges,
                    OrderRating = o.OrderRating,
                    OrderReview = o.OrderReview,
                    OrderReviewImages = o.OrderReviewImages != null ? o.OrderReviewImages.Split(',', StringSplitOptions.None).ToList() : null,
                    AssignedAt = o.AssignedAt,
                    IsReported = o.Status == OrderStatus.EscalatedDieSupport,
                    ReportResolvedAt = o.ReportResolvedAt,
                    RiderProfileImageKey = o.Rider!=null?o.Rider.Image:null
                })
                .ToListAsync(cancellationToken);
            // Page rows come first and the unpaged total second.
            return (result, totalCount);
        }
        /// <summary>
        /// Builds the full rider profile, but it matches on `UserId` (the `RiderId` argument is
        /// compared with the rider's user id) and only when the user's status is Active. The body
        /// has no `await` and runs `FirstOrDefault` synchronously, so the result is null when no
        /// active rider matches. The flat vehicle fields (`vehicalType`, `VehicleModel`,
        /// `VehicleNumber`, `LicenseNumber`) each come from the first vehicle row and are null when
        /// the rider has none. Each non-empty `Image`, `Front` and `Back` key is passed with 30 to
        /// `_objectStorageService.GetObject`; an empty key gives null. `AverageRating` casts each
        /// `Rating` enum to int and then to decimal, and the `Any()` guard returns 0 for a rider
        /// with no reviews. The five `Ratings` counts split the same review set by value.
        /// </summary>
        public async Task<RiderWithDetailsViewModel> GetRiderWithLoginDetailsAsync(Guid RiderId, CancellationToken cancellationToken = default)
        {
            return _context.Riders.Select(rider => new RiderWithDetailsViewModel
            {
                Id = rider.Id,
                UserId = rider.UserId,
                IsAvailable = rider.IsAvailable,
                Status = rider.User.Status,
                FirstName = rider.FirstName,
                MiddleName = rider.MiddleName,
                LastName = rider.LastName,
                Email = rider.User.Email!,
                PhoneNumber = rider.User.PhoneNumber,
                ProfileImageKey = rider.User.ProfileImageKey,
                Address = rider.Address,
                Biography = rider.Biography,
                LongitudeLatitude = rider.LongitudeLatitude,
                TimeZone = rider.User.TimeZone,
                vehicalType = rider.RiderVehicles!.Select(vehicle => vehicle.VehicalType.ToString()).FirstOrDefault(),
                VehicleModel = rider.RiderVehicles!.Select(vehicle => vehicle.VehicleModel).FirstOrDefault(),
                VehicleNumber = rider.RiderVehicles!.Select(vehicle => vehicle.VehicleNumber).FirstOrDefault(),
                LicenseNumber = rider.RiderVehicles!.Select(vehicle => vehicle.LicenseNumber).FirstOrDefault(),
                RiderDocuments = rider.Documents!.Select(document => new RiderDocumentViewModel { Id = document.Id, Image = document.Image }).ToList(),
                Address1 = rider.Address1,
                Address2 = rider.Address2,
                Street = rider.Street,
                Apartment = rider.Apartment,
                PostCode = rider.PostCode,
                City = rider.City,
                State = rider.State,
                Country = rider.Country,
                Image = !string.IsNullOrEmpty(rider.Image) ? _objectStorageService.GetObject(rider.Image, 30) : null,
                Front = !string.IsNullOrEmpty(rider.Front) ? _objectStorageService.GetObject(rider.Front, 30) : null,
                Back = !string.IsNullOrEmpty(rider.Back) ? _objectStorageService.GetObject(rider.Back, 30) : null,
                FoodHandlersPermit = rider.FoodHandlersPermit,
                SocialSecurityNumber = rider.SocialSecurityNumber,
                InsuranceCard = rider.InsuranceCard,
                IsInsuredBy = rider.IsInsuredBy,
                Is_Online = rider.Is_Online,
                Send_Email = rider.User.Send_Email,
                Send_SMS = rider.User.Send_SMS,
                Send_Push = rider.User.Send_Push,
                DeviceToken = rider.DeviceToken,
                CreatedAt = rider.CreatedAt,
                Balance = rider.User.Wallet!.Balance,
                CountReviews = rider.CustomerRiderReviews.Count(),
                AverageRating = rider.CustomerRiderReviews.Any() ? rider.CustomerRiderReviews.Average(review => (decimal)(int)review.Rating) : 0,
                Ratings = new RatingsDto
                {
                    TotalOnes = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.One),
                    TotalTwo = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Two),
                    TotalThree = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Three),
                    TotalFour = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Four),
                    TotalFive = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Five)
                },
                Vehicles = rider.RiderVehicles!.Select(vehicle => new RiderVehicleDetailsViewModel
                {
                    Id = vehicle.Id,
                    RiderId = vehicle.RiderId,
                    VehicleType = vehicle.VehicalType,
                    VehicleModel = vehicle.VehicleModel,
                    VehicleNumber = vehicle.VehicleNumber,
                    VehicleArea = vehicle.VehicleArea,
                    VehicleImageKey = vehicle.VehicleImageKey,
                    IsInsuranceCompleted = vehicle.IsInsuranceCompleted,
                    IsLisenceCompleted = vehicle.IsLisenceCompleted
                }).ToList(),
                Documents = rider.Documents!.Select(document => new RiderDocumentsDetailViewModel
                {
                    Title = document.Title,
                    Image = document.Image,
                }).ToList()
            }).FirstOrDefault(x => x.UserId == RiderId && x.Status == UserStatus.Active)!;
        }

        /// <summary>
        /// Shorter login profile, matched on the rider's own `Id` (not `UserId`) and only for an
        /// Active user. It runs synchronously and returns null when nothing matches. Here the names
        /// come from the linked user rather than the rider row, `vehicalType` keeps the enum value
        /// instead of a string, and the rating fields follow the same rules as the full profile
        /// above.
        /// </summary>
        public async Task<RiderDetailsViewModel> GetRiderLoginDetailsAsync(Guid RiderId, CancellationToken cancellationToken = default)
        {
            return _context.Riders.Select(rider => new RiderDetailsViewModel
            {
                Id = rider.Id,
                UserId = rider.UserId,
                FirstName = rider.User.FirstName,
                LastName = rider.User.LastName,
                Email = rider.User.Email!,
                PhoneNumber = rider.User.PhoneNumber,
                ProfileImageKey = rider.User.ProfileImageKey,
                Status = rider.User.Status,
                vehicalType = rider.RiderVehicles!.Select(vehicle => vehicle.VehicalType).FirstOrDefault(),
                VehicleModel = rider.RiderVehicles!.Select(vehicle => vehicle.VehicleModel).FirstOrDefault(),
                VehicleNumber = rider.RiderVehicles!.Select(vehicle => vehicle.VehicleNumber).FirstOrDefault(),
                LicenseNumber = rider.RiderVehicles!.Select(vehicle => vehicle.LicenseNumber).FirstOrDefault(),
                RiderDocuments = rider.Documents!.Select(document => new RiderDocumentViewModel { Id = document.Id, Image = document.Image }).ToList(),
                Balance = rider.User.Wallet!.Balance,
                CountReviews = rider.CustomerRiderReviews.Count(),
                AverageRating = rider.CustomerRiderReviews.Any() ? rider.CustomerRiderReviews.Average(review => (decimal)(int)review.Rating) : 0,
                Ratings = new RatingsDto
                {
                    TotalOnes = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.One),
                    TotalTwo = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Two),
                    TotalThree = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Three),
                    TotalFour = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Four),
                    TotalFive = rider.CustomerRiderReviews.Count(review => review.Rating == Rating.Five)
                }
            }).FirstOrDefault(x => x.Id == RiderId && x.Status == UserStatus.Active)!;
        }

        /// <summary>
        /// Returns every vehicle row that matches `filter`, sorted by `orderBy` when one is given.
        /// Without a filter it returns every vehicle of every rider, and without `orderBy` it uses
        /// no explicit order.
        /// </summary>
        public async Task<List<RiderVehicle>> GetRiderVehiclesAsync(Expression<Func<RiderVehicle, bool>>? filter = null, Func<IQueryable<RiderVehicle>, IOrderedQueryable<RiderVehicle>>? orderBy = null, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<RiderVehicle> query = _context.RiderVehicles ;

            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }

            if (filter != null)
            {
                query = query.Where(filter);
            }

            if (orderBy != null)
            {
                query = orderBy(query);
            }

            return await query.ToListAsync(cancellationToken);
        }
        /// <summary>
        /// Projects only the rider `Id` for the given user id, so no full rider entity is loaded.
        /// </summary>
        public async Task<Guid?> GetRiderIdByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            return await _context.Riders.AsNoTracking().Where(c => c.UserId == UserId).Select(c => c.Id).FirstOrDefaultAsync(cancellationToken);
        }
        /// <summary>
        /// Turns a comma-separated id string into a list of orders. Example: " id1 ,junk,,id2"
        /// drops the empty entry while splitting, trims spaces, discards "junk" because it fails
        /// `Guid.TryParse`, and looks up id1 and id2. Repeated ids do no harm because the lookup
        /// uses `Contains`. The returned orders are tracked.
        /// </summary>
        public async Task<List<Order>> GetOrdersByOrderIdsAsync(string orderPickIds, CancellationToken cancellationToken = default)
        {
            // A null, empty or whitespace-only string returns an empty list and sends no query to
            // the database.
            if (string.IsNullOrWhiteSpace(orderPickIds))
                return new List<Order>();

            var ids = orderPickIds
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(id => Guid.TryParse(id.Trim(), out var guid) ? guid : (Guid?)null)
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .ToList();

            return await _context.Orders
                .Where(o => ids.Contains(o.Id))
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// True only when the rider exists, its user is Active and the rider's `IsAvailable` flag
        /// is set; a missing rider gives false.
        /// </summary>
        public async Task<bool> IsRiderAvailableAsync(Guid RiderId, CancellationToken cancellationToken = default)
        {
            bool IsRiderAvailable= await _context.Riders.AsNoTracking().AnyAsync(r=>r.Id == RiderId && r.User.Status == UserStatus.Active && r.IsAvailable ,cancellationToken);

            return IsRiderAvailable;
        }
        /// <summary>
        /// Runs three separate count queries one after another on `Orders` for this rider.
        /// `Delivered` counts Completed orders, `Rejected` counts Cancelled orders, and
        /// `TotalRequests` counts orders in any status, so it includes the other two.
        /// </summary>
        public async Task<RiderDashboardCountsViewModel> GetDashboardCountsAsync(Guid RiderId, CancellationToken cancellationToken = default)
        {
            var model = new RiderDashboardCountsViewModel()
            {
                Delivered = await _context.Orders.Where(o => o.RiderId == RiderId && o.Status == OrderStatus.Completed).CountAsync(),
                Rejected = await _context.Orders.Where(o => o.RiderId == RiderId && o.Status==OrderStatus.Cancelled).CountAsync(),
                TotalRequests = await _context.Orders.Where(o => o.RiderId == RiderId).CountAsync()
            };

            return model;
        }
        /// <summary>
        /// Looks up the rider by `UserId` with no related data loaded; returns null when no rider
        /// has that user id.
        /// </summary>
        public async Task<Rider> GetRiderAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {

            Rider rider;
            if (asNoTracking)
            {
                rider = await _context.Riders.AsNoTracking().FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            else
            {
                rider = await _context.Riders.FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            return rider;
        }

        /// <summary>
        /// Averages only orders that have a rating, so unrated orders do not pull the mean down:
        /// ratings 4, 5 and null give 4.5. With no rated orders the nullable average is null and
        /// the method returns 0.
        /// </summary>
        public async Task<double> GetRiderRatingAsync(Guid Id, CancellationToken cancellationToken)
        {
            return await _context.Orders.AsNoTracking().Where(r => r.RiderId == Id && r.OrderRating !=null)
                .Select(o => o.OrderRating)
                .AverageAsync(cancellationToken) ?? 0;
        }

        /// <summary>
        /// Returns the minutes left before the rider's latest live assignment times out, or 0. Only
        /// orders in the five rider-progress statuses that have an `AssignedAt` are considered.
        /// </summary>
        public async Task<double> IsAlreadyDeliveringOrderAsync(Guid RiderId, CancellationToken cancellationToken)
        {
            var liveStatuses = new List<OrderStatus>
                {
                    OrderStatus.RiderInitialRequest,
                    OrderStatus.RiderReceivedOrder,
                    OrderStatus.RiderCollectingOrder,
                    OrderStatus.RiderCollectedOrder,
                    OrderStatus.RiderDeliveringOrder
                };

            // Only the timeout and assignment time are loaded; the remaining-time arithmetic below
            // runs in memory against the current UTC time.
            var liveOrders = await _context.Orders
                .Where(o =>
                    o.RiderId == RiderId &&
                    o.AssignedAt != null &&
                    liveStatuses.Contains(o.Status)
                ).Select(s => new { s.AssignTimeoutMinutes, s.AssignedAt }).ToListAsync(cancellationToken);

            // For each order, remaining = AssignTimeoutMinutes minus minutes since assignment.
            // Example: a 10-minute timeout assigned 4 minutes ago leaves 6; with another order at
            // -2 the maximum is 6. The cast to `double?` makes `Max` return null, not throw, when
            // the list is empty, and `?? 0` turns that null into 0.
            var latestTimeout = liveOrders
                .Max(o => (double?)(o.AssignTimeoutMinutes - (DateTimeOffset.UtcNow - o.AssignedAt!.Value).TotalMinutes)) ?? 0;


            // An expired assignment gives a negative number, which is clamped to 0, so callers get
            // 0 both when there is no live order and when every timeout has passed.
            return Math.Max(latestTimeout, 0);
        }

        /// <summary>
        /// Checks whether a rider-to-customer review already exists for this exact rider, order and
        /// customer; all three ids must match.
        /// </summary>
        public async Task<bool> GetReviewToCustomerExistsAsync(Guid RiderId, Guid OrderId, Guid CustomerId, CancellationToken cancellationToken = default)
        {
            bool exist = await _context.RiderCustomerReviews.AsNoTracking().AnyAsync(r => r.RiderId == RiderId && r.OrderId == OrderId && r.CustomerId == CustomerId, cancellationToken);
            return exist;
        }
        /// <summary>
        /// Only adds the document rows to the context; nothing is written until the context's
        /// changes are saved.
        /// </summary>
        public async Task AddRiderDocumentImages(List<RiderDocuments> images, CancellationToken cancellationToken)
        {
            await _context.RiderDocuments.AddRangeAsync(images, cancellationToken);
        }
        /// <summary>
        /// The notification comes back tracked, so a caller can change it and save; returns null
        /// when the id is unknown.
        /// </summary>
        public async Task<AppRiderNotification> GetNotificationAsync(Guid notificationId, CancellationToken cancellationToken = default)
        {
            var Notification = await _context.AppRiderNotifications.FirstOrDefaultAsync(n => n.Id == notificationId, cancellationToken);
            return Notification;
        }
        /// <summary>
        /// Returns every customer review of the rider with the given `Id`, or an empty list when
        /// there are none.
        /// </summary>
        public async Task<List<CustomerRiderReview>> GetRiderReviewsAsync(Guid Id,bool asNoTracking=true, CancellationToken cancellationToken = default)
        {
            List<CustomerRiderReview> order;
            if (asNoTracking)
            {
                order = await _context.CustomerRiderReviews.AsNoTracking().Where(r => r.RiderId == Id).ToListAsync(cancellationToken);
            }
            else
            {
                order = await _context.CustomerRiderReviews.Where(r => r.RiderId == Id).ToListAsync(cancellationToken);
            }
            return order;
        }

        /// <summary>
        /// Looks up the rider by `UserId` and loads its `User` and `RiderVehicles` with it; the
        /// tracked variant lets a caller edit these and save them.
        /// </summary>
        public async Task<Rider> GetUserWithRiderAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            Rider rider;
            if (asNoTracking)
            {
                rider = await _context.Riders.AsNoTracking().Include(u => u.User).Include(r=>r.RiderVehicles).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            else
            {
                rider = await _context.Riders.Include(u => u.User).Include(u=>u.RiderVehicles).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            return rider;
        }

        /// <summary>
        /// Same lookup by `UserId` as the method above, but also loads `Documents`.
        /// </summary>
        public async Task<Rider> GetRiderDetailsByUserIdAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            Rider rider;
            if (asNoTracking)
            {
                rider = await _context.Riders.AsNoTracking().Include(u => u.User).Include(u => u.RiderVehicles).Include(r=>r.Documents).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            else
            {
                rider = await _context.Riders.Include(u => u.User).Include(u => u.RiderVehicles).Include(r => r.Documents).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
            }
            return rider;
        }
        /// <summary>
        /// Paged rider list that follows the same filter, count, skip and take steps as the order
        /// list above. `orderBy` is called without a null check, so callers must always pass one.
        /// The total is counted before paging. `Rider` holds only the user's first name, and
        /// `RiderId`/`Id` and `CreatedDate`/`CreatedAt` are pairs that carry the same values.
        /// </summary>
        public async Task<(List<RiderViewModel>, int)> GetRidersWithCountAsync(Expression<Func<Rider, bool>> queryFilter, Func<IQueryable<Rider>, IOrderedQueryable<Rider>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<Rider> query = _context.Riders;
            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }
            if (queryFilter != null)
            {
                query = query.Where(queryFilter);
            }

            query = orderBy(query);

            int totalCount = query.Count();
            List<RiderViewModel> result = await query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize)
                .Select(r => new RiderViewModel
                {
                    RiderId = r.Id,
                    Id = r.Id,
                    CreatedDate = r.CreatedAt,
                    CreatedAt = r.CreatedAt,
                    Rider = r.User.FirstName,
                    Status = r.User.Status.ToString(),
                    IsActive= r.User.Status==UserStatus.Active,
                    ProfileImageKey = r.User.ProfileImageKey,
                    ProcessTime = r.PickTime,
                }).ToListAsync(cancellationToken);
            return (result, totalCount);
        }

        /// <summary>
        /// Counts riders that match the optional filter, or all riders when it is null. Any
        /// exception, including one raised by cancellation, is caught and reported as a count of 0.
        /// </summary>
        public async Task<int> CountPendingAsync(Expression<Func<Rider, bool>>? filter = null, CancellationToken cancellationToken = default)
        {
            try
            {
                IQueryable<Rider> query = _context.Riders.AsNoTracking();

                if (filter != null)
                {
                    query = query.Where(filter);
                }

                return await query.CountAsync(cancellationToken);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Projects one rider into `RiderViewModel` and matches on `RiderId` after the projection.
        /// Unlike the paged list, `Rider` here joins first and last name with a space. Returns null
        /// when no rider has that id.
        /// </summary>
        public async Task<RiderViewModel> GetRider(Guid riderId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {

            var riderData = await _context.Riders
                .Select(r => new RiderViewModel
                {
                    RiderId = r.Id,
                    Id = r.Id,
                    CreatedDate = r.CreatedAt,
                    CreatedAt = r.CreatedAt,
                    Rider = r.User.FirstName+ " "+r.User.LastName,
                    Status = r.User.Status.ToString(),
                    IsActive = r.User.Status == UserStatus.Active,
                    ProfileImageKey = r.User.ProfileImageKey,
                    ProcessTime = r.PickTime,
                }).FirstOrDefaultAsync(k => k.RiderId == riderId);
            return riderData;
        }

        /// <summary>
        /// Looks up by the rider's own `Id`, not by user id, and loads the linked `User`; returns
        /// null when no rider matches.
        /// </summary>
        public async Task<Rider> GetRiderWithUserAsync(Guid riderId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            Rider rider;
            if (asNoTracking)
            {
                rider =await _context.Riders.AsNoTracking().Include(u => u.User).FirstOrDefaultAsync(k => k.Id == riderId,cancellationToken);
            }
            else
            {
                rider = await _context.Riders.Include(u => u.User).FirstOrDefaultAsync(k => k.Id == riderId, cancellationToken);
            }
            return rider;
        }
        /// <summary>
        /// Returns the first rider-search row for the order, with no explicit order among several
        /// rows, or null when the order has none.
        /// </summary>
        public async Task<OrderRiderSearch> GetOrderSearchRiderAsync(Guid OrderId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            OrderRiderSearch orderRider;
            if (asNoTracking)
            {
                orderRider = await _context.OrderRiderSearches.AsNoTracking().Where(r => r.OrderId == OrderId).FirstOrDefaultAsync(cancellationToken);
            }
            else
            {
                orderRider = await _context.OrderRiderSearches.Where(r => r.OrderId == OrderId).FirstOrDefaultAsync(cancellationToken);
            }
            return orderRider;
        }

        /// <summary>
        /// Reads only the `TimeZone` column of the user with this id; despite the `!`, the value is
        /// null when no such user exists.
        /// </summary>
        public async Task<string> GetRiderTimeZoneAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            var timeZoneName = await _context.Users
                                   .Where(u => u.Id == UserId)
                                   .Select(u => u.TimeZone)
                                   .FirstOrDefaultAsync(cancellationToken);
            return timeZoneName!;
        }
    }
}
