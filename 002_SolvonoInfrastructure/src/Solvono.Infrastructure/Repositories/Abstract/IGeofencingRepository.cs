/*
 * Declares the data contract for geofences, built on the generic repository for Geofence. It
 * covers reads that relate geofences to kitchens, commission lookups for one geofence, and single
 * and paged geofence queries that take a timezone. It also lists delivery distance charges, checks
 * whether one exists, and deletes by id. Finally, it reads and updates the default commissions.
 */
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IGeofencingRepository : IGenericRepository<Geofence>
    {
        Task<AllGeofences_KitchenReOrderDetailsViewModel> GetAllGeofences_KitchenReOrderDetailsAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        Task<decimal> GetGeofenceServiceCommissionAsync(Guid GeofenceId, CancellationToken cancellationToken = default);
        Task<KitchenZoneDataViewModel> GetGeofenceCommissionsAsync(Guid GeofenceId, CancellationToken cancellationToken = default);
        Task<AllGeofences_AllKitchensViewModel> GetAllGeofences_AllKitchensAsync(CancellationToken cancellationToken= default);
        Task<AllGeofences_OneKitchenViewModel> GetAllGeofences_WithOneKitchenAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        Task<GeofenceWithKitchensViewModel> GetGeofenceWithKitchensAsync(Guid geofenceId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a timezone string along with the id, as the paged GetAllGeofencing does, and its
        /// cancellation token has no default.
        /// </summary>
        Task<GeofencingVM> GetGeofence(Guid Id, string Timezone, CancellationToken cancellationToken);
        Task<(List<GeofencingVM>, int)> GetAllGeofencing(
            string Timezone,
            Expression<Func<Geofence, bool>> filter,
            Func<IQueryable<Geofence>, IOrderedQueryable<Geofence>> orderBy,
            PaginationFilter validFilter, bool asNoTracking = true,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Filters and orders DeliveryDistanceCharge rows instead of Geofence rows and takes no
        /// PaginationFilter, so it returns a plain list with no int beside it.
        /// </summary>
        Task<List<DeliveryDistanceChargesViewModel>> GetDeliveryDistanceChargesAsync(Expression<Func<DeliveryDistanceCharge, bool>> queryFilter,
            Func<IQueryable<DeliveryDistanceCharge>, IOrderedQueryable<DeliveryDistanceCharge>> orderBy, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<bool> AnyDeliveryChargeExistsAsync(Guid Id, CancellationToken cancellationToken = default);
        Task DeleteDeliveryChargesAsync(Guid Id, CancellationToken cancellationToken = default);

        Task<DefaultCommissions> GetDefaultCommissionAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Reports the update's outcome as a bool; the matching read returns the DefaultCommissions
        /// entity itself, not a view model.
        /// </summary>
        Task<bool> UpdateDefaultCommissionAsync(UpdateDefaultCommissionsDto updateDefaultCommissionsDto, CancellationToken cancellationToken);
    }
}
