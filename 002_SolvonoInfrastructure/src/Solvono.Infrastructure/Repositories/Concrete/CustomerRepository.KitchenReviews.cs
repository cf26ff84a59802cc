using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<(List<CustomerSideKitchenReviewsViewModel>, int)> GetKitchenReviewsAsync(Guid CustomerId, Expression<Func<CustomerOrderReview, bool>> queryFilter, Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var ApplyMapping = _context.CustomerOrderReviews
                .Where(queryFilter ?? (k => true))
                .ApplyTracking(asNoTracking)
                .Include(r => r.Order).Include(r => r.Customer).ThenInclude(r => r.User).Include(r => r.Customer).ThenInclude(r => r.CustomerReviewToOrder_Likes);


            orderBy = orderBy ?? (query => query.OrderByDescending(k => k.CreatedAt));

            var query = orderBy(ApplyMapping);

            var Rowcount = await query.CountAsync(cancellationToken);
            if (Rowcount == 0)
                return (new List<CustomerSideKitchenReviewsViewModel>(), Rowcount);

            var data = await query.ApplyPagination(validFilter)
                .Select(k => new CustomerSideKitchenReviewsViewModel
                {
                    Id = k.Id,
                    CustomerId = k.CustomerId,
                    Rating = k.Rating,
                    Comment = k.Comment,
                    CreatedAt = k.CreatedAt,
                    Name = k.Customer.User.Name,
                    Image = !string.IsNullOrEmpty(k.Customer.Image) ? _objectStorageService.GetObject(k.Customer.Image, 30) : null,
                    Likes = k.CustomerReviewToOrder_Likes.Count(),
                    IsLiked = k.CustomerReviewToOrder_Likes.Any(k => k.CustomerId != CustomerId),
                    IsLikedByMe = k.CustomerReviewToOrder_Likes.Any(k => k.CustomerId == CustomerId),
                    HasReplies = k.ReplyTo_CustomerReviewToOrders.Any()
                }).ToListAsync(cancellationToken);
            return (data, Rowcount);
        }

#if OTHER_PROGRAM // stays out: another program's (Kitchen.FixedDeliveryFees, PickupLocation); built from DorviVio.Infrastructure/.../CustomerRepository.cs
        public async Task<KitchenDeliveryTypeWithServiceFeeViewModel> GetKitchenDeliveryTypeWithServiceFee(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            var details = await _context.Kitchens
                .Where(x => x.Id == KitchenId)
                .Select(x => new
                {
                    fee = x.FixedDeliveryFees.FirstOrDefault(k => k.GeofenceZone.SubZone == x.PickupLocation.SubZone) == null ? 0
                    : x.FixedDeliveryFees.FirstOrDefault(k => k.GeofenceZone.SubZone == x.PickupLocation.SubZone).Fees, // Safely get the fee or return 0 if the subzone is not found
                    kitchenTransportationType = x.Settings.DeliveryType,
                    kitchenVolumeTransportationType = x.Settings.DeliveryTypeByVolume,
                    fixedFeeTransportationType = x.Settings.DeliveryTypeByFixed,
                    kitchenPickupLocation = x.PickupLocation.SubZone,
                    kitchenLatitude = x.PickupLocation.Latitude,
                    kitchenLongitude = x.PickupLocation.Longitude
                })
                .FirstOrDefaultAsync(k => k.kitchenTransportationType != null);

            var kitschenToReturn = details == null ?
                new KitchenDeliveryTypeWithServiceFeeViewModel
                {
                    KitchenId = KitchenId,
                    Fees = 0,
                    kitchenTransportationType = GlobalEnums.DeliveryType.Automatic,
                } : new KitchenDeliveryTypeWithServiceFeeViewModel
                {
                    KitchenId = KitchenId,
                    Fees = details.fee,
                    kitchenTransportationType = details.kitchenTransportationType,
                };
            if (kitschenToReturn.kitchenTransportationType == GlobalEnums.DeliveryType.FixedFee)
            {
                if (details.fixedFeeTransportationType != null)
                {
                    kitschenToReturn.Fees = (double)details.fixedFeeTransportationType;
                }
            }
            else if (kitschenToReturn.kitchenTransportationType == GlobalEnums.DeliveryType.BasedOnZone)
            {
                if (details.kitchenPickupLocation != null)
                {
                    if (details.kitchenLatitude != null && details.kitchenLongitude != null)
                    {
                        var geofences = details.kitchenLatitude != null && details.kitchenLongitude != null ?
                           await _context.Geofences.Include(k => k.GeofenceZone)
                            .Where(k => k.GeofenceZone.Type == GlobalEnums.GeofenceZoneType.Sub_zone_based_fee)
                            .ToListAsync(cancellationToken)
                            : null;

                        if (geofences != null)
                        {
                            var geofenceFound = geofences.FirstOrDefault(geofence =>
                                    GeoLocation.IsPointWithinGeofence(
                                        details.kitchenLatitude ?? 0,
                                        details.kitchenLongitude ?? 0,
                                        geofence.CenterLatitude, geofence.CenterLongitude, geofence.RadiusKM));
                            kitschenToReturn.ServiceFeeInKM = geofenceFound?.Fees ?? 0;
                            kitschenToReturn.Fees = 0;
                        }
                    }

                }
            }
            return kitschenToReturn;
        }
#endif
    }
}
