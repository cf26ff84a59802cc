/*
 * Reads kitchens whose owning user is active, newest first, and projects each one to its id, name,
 * coordinate text, first image and creation time. The top-picks method returns every such kitchen
 * together with the list's length. The geofence method loads the same rows without tracking and
 * then filters them in memory. It parses the comma-separated coordinate text and keeps kitchens
 * inside an inclusive latitude and longitude box, so every active kitchen is loaded before the box
 * is applied.
 */
using Solvono.DataObject.DataContext;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Helpers;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        public async Task<(List<KitchenTopPicksViewModel>, int)> GetKitchensTopPicksAsync()
        {
            var query = _context.Kitchens
                .Include(x => x.User)
                .Include(x => x.KitchenImages) as IQueryable<Kitchen>;

            // Only kitchens whose user has the Active status are kept, so deactivated owners'
            // kitchens never appear.
            query = query.Where(kitchen => kitchen.User.Status == global::Solvono.DataObject.Models.UserStatus.Active);

            var topKitchens = await query
                .OrderByDescending(x => x.CreatedAt)
                .Select(kitchen => new KitchenTopPicksViewModel
                {
                    Id = kitchen.Id,
                    Name = kitchen.Name,
                    LongitudeLatitude = kitchen.LongitudeLatitude,
                    Image = kitchen.KitchenImages != null ? kitchen.KitchenImages.Select(x => new { Id = x.Id, Path = x.Path }).FirstOrDefault() : null,
                    CreatedAt = kitchen.CreatedAt,
                })
                .ToListAsync();

            // No paging is applied, so the count is simply the number of rows returned.
            int totalItems = topKitchens.Count();

            return (topKitchens, totalItems);
        }

        public async Task<List<KitchensWithInGeofenceVM>> GetKitchenByGeofenceIdAsync(double minLat, double maxLat, double minLng, double maxLng, CancellationToken cancellationToken)
        {
            var query = _context.Kitchens
                .Include(x => x.User)
                .Include(x => x.KitchenImages) as IQueryable<Kitchen>;

            // The rows are only projected and returned, so change tracking is switched off.
            query = query.Where(kitchen => kitchen.User.Status == global::Solvono.DataObject.Models.UserStatus.Active).AsNoTracking();

            var kitchenList = await query
                 .OrderByDescending(x => x.CreatedAt)
                .Select(kitchen => new
                {
                    Id = kitchen.Id,
                    Name = kitchen.Name,
                    LongitudeLatitude = kitchen.LongitudeLatitude,
                    Image = kitchen.KitchenImages != null ? kitchen.KitchenImages.Select(x => new { Id = x.Id, Path = x.Path }).FirstOrDefault() : null,
                    CreatedAt = kitchen.CreatedAt,
                })
                .ToListAsync(cancellationToken);

            // The filter runs on the loaded list because the coordinates are plain text that must
            // be split and parsed.
            var result = kitchenList
                .Where(k =>
                {
                    if (string.IsNullOrWhiteSpace(k.LongitudeLatitude))
                        return false;

                    // For "12.5,77.3", latitude is 12.5 and longitude is 77.3; with a box of 10–15
                    // latitude and 70–80 longitude, the kitchen is kept.
                    var latLng = k.LongitudeLatitude.Split(',');
                    // Values with no comma, or with more than one comma, are dropped.
                    if (latLng.Length != 2)
                        return false;

                    if (!double.TryParse(latLng[0], out var latitude) || !double.TryParse(latLng[1], out var longitude))
                        return false;

                    // Both bounds are inclusive, so a kitchen exactly on an edge is kept.
                    return latitude >= minLat && latitude <= maxLat &&
                           longitude >= minLng && longitude <= maxLng;
                })
                .Select(k =>
                {
                    // Only entries that passed the filter reach this point, so both parts parse,
                    // and the TryParse results can be ignored here.
                    var latLng = k.LongitudeLatitude.Split(',');
                    double.TryParse(latLng[0], out var latitude);
                    double.TryParse(latLng[1], out var longitude);

                    KitchenImageVM kitchenImageVM = k.Image == null ? null : new()
                    {
                        Id = k.Image.Id,
                        Path = k.Image.Path,
                    };

                    return new KitchensWithInGeofenceVM
                    {
                        Id = k.Id,
                        Name = k.Name,
                        MinLat = latitude,
                        MaxLat = longitude,
                        Image = kitchenImageVM,
                        CreatedAt = k.CreatedAt,
                    };
                })
                .ToList();

            return result;
        }
    }
}
