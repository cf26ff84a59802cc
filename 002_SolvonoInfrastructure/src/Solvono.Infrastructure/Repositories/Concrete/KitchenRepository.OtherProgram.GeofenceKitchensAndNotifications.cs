/*
 * Two kitchen-side queries: choosing the active kitchens that belong to a geofence's bounding box,
 * and paging a kitchen's notifications. The geofence method loads every geofence with its
 * coordinates and every active kitchen into memory, then parses each kitchen's comma-separated
 * location text and filters there. The notification pager builds its query from an optional filter
 * and ordering, counts it, and passes it to GetNotificationsWithNestedSelect for paging and
 * projection.
 */
using DataObject.Entities.Notification;
using Solvono.DataObject.DTOs.AccountManager.Dashboard;
using Solvono.DataObject.DTOs.AccountManager.Kitchens;
using Solvono.DataObject.DTOs.Admin;
using Solvono.DataObject.DTOs.App.Kitchen.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Kitchen.Geofence;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.DTOs.SuperAdmin.User.Response;
using Solvono.DataObject.DTOs.Vendor.Order;
using Solvono.DataObject.DTOs.Vendor.PromotionCode;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Entities.DiscountCode;
using Solvono.DataObject.Entities.OrderAgg;
using Solvono.DataObject.Entities.Registrations;
using Solvono.DataObject.Entities.SupportTicket;
using Solvono.DataObject.OrderAgg;
using Solvono.Infrastructure.Data.SqlServer;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.Http;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Utilities.APIResponse;
using Solvono.Shared.Utilities.Validation;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Box bounds are inclusive, and the result keeps the kitchen query's newest-first order.
        /// </summary>
        public async Task<List<KitchensWithInGeofenceVM>> GetKitchensWithInGeofenceAsync(
     double minLat, double maxLat, double minLng, double maxLng, CancellationToken cancellationToken)
        {
            // Calculate the center of the current geofence
            double currentGeofenceCentroidLat = (minLat + maxLat) / 2;
            // This centre is later compared with exact double equality against geofence centroids,
            // which are plain averages of their vertices.
            double currentGeofenceCentroidLng = (minLng + maxLng) / 2;

            // Fetch the geofences with their coordinates
            var geofences = await _context.Geofences
                .Include(g => g.Coordinates)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // Calculate the centroids of geofences
            var geofenceCentroids = geofences.Select(geofence => new
            {
                Id = geofence.Id,
                CentroidLat = geofence.Coordinates.Average(c => c.Lattitude),
                CentroidLng = geofence.Coordinates.Average(c => c.Longitude)
            }).ToList();

            // Fetch active kitchens, newest first
            var query = _context.Kitchens
                .Include(x => x.User)
                .Include(x => x.KitchenImages)
                .AsNoTracking()
                .Where(kitchen => kitchen.User.Status == Shared.Enums.GlobalEnums.UserStatus.Active)
                .OrderByDescending(x => x.CreatedAt);

            // Only id, name, location text, first image and creation time are fetched. The filter
            // below needs the location as text, so it runs in memory.
            var kitchensWithProductCounts = await query.Select(kitchen => new
            {
                kitchen.Id,
                kitchen.Name,
                kitchen.LongitudeLatitude,
                Image = kitchen.KitchenImages != null ? kitchen.KitchenImages.Select(x => new
                {
                    x.Id,
                    x.Path
                }).FirstOrDefault() : null,
                kitchen.CreatedAt,
            }).ToListAsync(cancellationToken);

            // Filter kitchens that are within any geofence
            var kitchensWithInGeofence = kitchensWithProductCounts.Where(kitchen =>
            {
                // The first part is read as latitude and the second as longitude.
                var parts = kitchen.LongitudeLatitude.Split(',');
                // Ensure there are exactly 2 parts (lat, lng)
                if (parts.Length != 2)
                {
                    // Locations without exactly one comma are excluded.
                    return false;
                }

                // Parse and validate kitchen latitude and longitude
                double kitchenLat, kitchenLng;
                // Each part must parse with double.TryParse in the current culture, or the kitchen
                // is excluded.
                if (!double.TryParse(parts[0], out kitchenLat) || !double.TryParse(parts[1], out kitchenLng))
                {
                    return false;
                }

                // Check if kitchen is inside the current geofence
                bool isInsideCurrentGeofence = kitchenLat >= minLat && kitchenLat <= maxLat && kitchenLng >= minLng && kitchenLng <= maxLng;

                // If the kitchen is inside the current geofence, no need to check the other geofences
                if (isInsideCurrentGeofence)
                {
                    return true;
                }

                // Check if the kitchen is closer to the current geofence centroid than any other geofence centroid (having same calibration)
                return geofenceCentroids.Any(geofence =>
                    geofence.CentroidLat == currentGeofenceCentroidLat && geofence.CentroidLng == currentGeofenceCentroidLng &&
                    Math.Sqrt(Math.Pow(kitchenLat - currentGeofenceCentroidLat, 2) + Math.Pow(kitchenLng - currentGeofenceCentroidLng, 2)) <
                    Math.Sqrt(Math.Pow(kitchenLat - geofence.CentroidLat, 2) + Math.Pow(kitchenLng - geofence.CentroidLng, 2)));
            })
            .Select(kitchen => new KitchensWithInGeofenceVM
            {
                Id = kitchen.Id,
                Name = kitchen.Name,
                LongitudeLatitude = kitchen.LongitudeLatitude,
                Image = kitchen.Image,
                CreatedAt = kitchen.CreatedAt
            })
            .ToList();

            return kitchensWithInGeofence;
        }

        /// <summary>
        /// Filter and ordering are both optional here. Without an ordering, rows come back in
        /// whatever order the database returns them.
        /// </summary>
        public async Task<(List<KitchenNotificationsViewModel>, int)> PaginateKitchenNotificationNestedClass(
            bool asNoTracking,
            Expression<Func<AppKitchenNotification, bool>> queryFilter,
            Func<IQueryable<AppKitchenNotification>, IOrderedQueryable<AppKitchenNotification>> orderBy,
            PaginationFilter validFilter,
            CancellationToken cancellationToken)
        {
            var query = _context.AppKitchenNotifications.AsQueryable();

            if (asNoTracking)
                query = query.AsNoTracking();

            if (queryFilter != null)
                query = query.Where(queryFilter);

            // Counted after filtering but before ordering and paging, so it is the total number of
            // matching notifications.
            int count = await query.CountAsync(cancellationToken);

            if (orderBy != null)
                query = (IQueryable<AppKitchenNotification>)orderBy(query);

            return (await GetNotificationsWithNestedSelect(query, validFilter, cancellationToken), count);
        }

        /// <summary>
        /// Pages are 1-based: page 3 with a size of 10 skips 20 rows and takes the next 10.
        /// </summary>
        private async Task<List<KitchenNotificationsViewModel>> GetNotificationsWithNestedSelect(
            IQueryable<AppKitchenNotification> query,
            PaginationFilter validFilter,
            CancellationToken cancellationToken)
        {
            // The projection runs in the database, so only the five listed fields are read.
            return await query
                .Select(notification => new KitchenNotificationsViewModel
                {
                    Id = notification.Id,
                    Title = notification.Title,
                    Message = notification.Message,
                    CreatedAt = notification.CreatedAt,
                    ManagedBy = notification.ManagedBy
                })
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);
        }
    }
}
