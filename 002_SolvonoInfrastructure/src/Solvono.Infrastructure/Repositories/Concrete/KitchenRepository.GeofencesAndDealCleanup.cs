using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
#if OTHER_PROGRAM // the mapper GetPagedKitchensAsync calls
using Solvono.Infrastructure.Mapper;
#endif
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
#if OTHER_PROGRAM
using Solvono.Shared.Models.Common;
#endif
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
#if OTHER_PROGRAM // needs a mapper (Solvono.Infrastructure.Mapper) this program doesn't have; GetAllKitchenWithCountAsync is the member the services call
    public async Task<(List<KitchenDetailDto> kitchens, int totalCount)> GetPagedKitchensAsync(PaginationFilter validFilter, bool asNoTracking, Expression<Func<Kitchen, bool>>? queryFilter, Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderBy, CancellationToken cancellationToken)
    {
        IQueryable<Kitchen> kitchensQuery = _context.Kitchens;
        if (queryFilter is not null)
            kitchensQuery = kitchensQuery.Where(queryFilter);
        var kitchensTotalCount = await kitchensQuery.CountAsync(cancellationToken);
        kitchensQuery = orderBy(kitchensQuery);
        if (asNoTracking)
            kitchensQuery = kitchensQuery.AsNoTracking();

        kitchensQuery = kitchensQuery.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize);
        var kitchens = await kitchensQuery.Select(k => k.ToKitchenDetailDto()).ToListAsync(cancellationToken);
        return (kitchens, kitchensTotalCount);
    }
#endif
    public async Task<AllGeofencesViewModel> GetAllGeofences(CancellationToken cancellationToken)
    {
        return new AllGeofencesViewModel
        {
            Geofences = await _context.Geofences
            .Where(g => g.Coordinates != null)
            .Select(g => new GeofenceViewModel
            {
                Id = g.Id,
                Name = g.Name,
                Coordinates = g.Coordinates.OrderBy(c => c.Id)
                    .Select(c => new GeofenceCoordinatesViewModel
                    {
                        Latitude = c.Lattitude,
                        Longitude = c.Longitude
                    }).ToList()
            }).ToListAsync(cancellationToken)
        };
    }
    public async Task<string[]> DeleteFoodDeletedDealsAsync(Guid KitchenId, CancellationToken cancellationToken)
    {
        var dealIds = await _context.DealFoods
        .Where(d => d.Deal.KitchenId == KitchenId && !_context.SizeVariants.Any(sv => sv.Id == d.FoodSizeVariantId))
        .Select(df => df.DealId)
        .Distinct()
        .ToListAsync(cancellationToken);


        if (dealIds.Any())
        {
            // Delete DealFoods related to the deals
            await _context.DealFoods.Where(df => dealIds.Contains(df.DealId)).ExecuteDeleteAsync(cancellationToken);
            // Delete the Deals
            var imagePaths = await _context.Deals.Where(d => dealIds.Contains(d.Id)).Select(d => d.Image).ToArrayAsync(cancellationToken);
            await _context.Deals.Where(d => dealIds.Contains(d.Id)).ExecuteDeleteAsync(cancellationToken);
            return imagePaths;
        }

        return [];
    }
#if OTHER_PROGRAM // a Messages table this program doesn't have
    public async Task DeleteKitchenMessagesAsync(Guid[] messagesIds, CancellationToken cancellationToken)
    {
        await _context.Messages.Where(m => messagesIds.Contains(m.Id)).ExecuteDeleteAsync(cancellationToken);
    }
#endif
}
