using Solvono.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
         public async Task<KitchenDeliveryTypeWithServiceFeeViewModel> GetKitchensDeliveryTypeWithServiceFeeAsync(Guid KitchenId,CancellationToken cancellationToken)
            {
            var kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery = await _context.Kitchens.Where(k=>k.Id== KitchenId).AsNoTracking().Select(k=> new { kitchenLongitudeLatitude = k.LongitudeLatitude , DeliveryType=k.DeliveryType,FreeDelivery=k.FreeDelivery }).FirstOrDefaultAsync(cancellationToken);    
               
                if(kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery==null || string.IsNullOrEmpty(kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery.kitchenLongitudeLatitude))
                return new KitchenDeliveryTypeWithServiceFeeViewModel();

                
                var kitchen = kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery.kitchenLongitudeLatitude;
                KitchenDeliveryTypeWithServiceFeeViewModel KitchenDeliveryTypeWithServiceFee=new KitchenDeliveryTypeWithServiceFeeViewModel();
                var splitted = kitchen.Trim().Split(',');
                double kitchenLatitude = double.Parse(splitted[0]);
                double kitchenLongitude = double.Parse(splitted[1]);
                
                var geoFenceByDestinationPoint = await _context.Geofences
                                                               .Include(k => k.Coordinates.OrderBy(c => c.Id))
                                                               .Where(c => c.Status == Status.Active)
                                                               .ToListAsync(cancellationToken);


                var pathLatLongCollection = geoFenceByDestinationPoint.Where(geofence => ZoneVerifyHelper.IsInsidePolygon(geofence.Coordinates.Select(cc => (cc.Lattitude, cc.Longitude)).ToList(), kitchenLatitude, kitchenLongitude)).Select(geofence => new
                {
                    GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                    Distance = ZoneVerifyHelper.HaversineDistance(kitchenLatitude, kitchenLongitude, geofence.Coordinates.Average(c => c.Lattitude), geofence.Coordinates.Average(c => c.Longitude))
                }).OrderBy(x => x.Distance);
                var customerGeofence = pathLatLongCollection.FirstOrDefault();

               if(customerGeofence!=null)
                {
                    KitchenDeliveryTypeWithServiceFee.ServiceFeeCommission = customerGeofence.GeofenceServiceFeeCommission;
                    KitchenDeliveryTypeWithServiceFee.DeliveryType = kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery.DeliveryType;
                    KitchenDeliveryTypeWithServiceFee.FreeDelivery = kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery.FreeDelivery;
                }
                // the kitchen's own delivery type holds whether or not a zone is found
                KitchenDeliveryTypeWithServiceFee.DeliveryType = kitchenLongitudeLatitudePlusDeliveryTypePlusFreeDelivery.DeliveryType;

                return KitchenDeliveryTypeWithServiceFee;

            }
              
#if OTHER_PROGRAM // stays out: another program's (AppCustomerNotification.Notification, IsSeen, CreatedDate); called by nothing
        public async Task<(List<NotificationViewModel> notificationViewModel, int count)> GetPagedCustomerNotificationsForSpecificCustomerWithFilterResponse(PaginationFilter validFilter,
                                                                                                                                                               Expression<Func<AppCustomerNotification, bool>>? queryFilter,
                                                                                                                                                               Func<IQueryable<AppCustomerNotification>, IOrderedQueryable<AppCustomerNotification>>? orderBy,
                                                                                                                                                               CancellationToken cancellationToken,
                                                                                                                                                               bool asNoTracking)
        {

            var customerNotificationQueryable = _context.AppCustomerNotifications.AsQueryable();

            if (asNoTracking)
            {
                customerNotificationQueryable = customerNotificationQueryable.AsNoTracking();
            }

            if (queryFilter != null)
            {
                customerNotificationQueryable = customerNotificationQueryable.Where(queryFilter);
            }

            if (orderBy != null)
            {
                customerNotificationQueryable = orderBy(customerNotificationQueryable);
            }

            var totalRecords = await customerNotificationQueryable.CountAsync(cancellationToken);

            var customerNotificationsViewModel = await customerNotificationQueryable.OrderByDescending(p => p.CreatedDate)
                        .Select(c => new NotificationViewModel()
                        {
                            Title = c.Notification.Title,
                            Message = c.Notification.Message,
                            Source = c.Notification.Source,
                            Type = c.Notification.Type,
                            IsSeen = c.IsSeen,
                            DataId = c.Notification.DataId,
                            Deeplink = c.Notification.Deeplink,
                            Id = c.Id,
                            SentAt = c.CreatedDate
                        })
                        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                        .Take(validFilter.PageSize)
                        .ToListAsync(cancellationToken);


            foreach (var customerNotificationsViewModelitem in customerNotificationsViewModel)
            {
                if (string.IsNullOrEmpty(customerNotificationsViewModelitem.Message))
                {
                    customerNotificationsViewModelitem.Message = string.Empty;
                }
            }

            return (customerNotificationsViewModel, totalRecords);
        }
#endif
    }
}
