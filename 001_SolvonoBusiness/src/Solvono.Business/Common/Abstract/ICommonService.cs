/*
 * Declares geofence helpers around kitchens: async lookups by kitchen or geofence id for zone
 * data, service-fee commission and reorder data, and synchronous matching between kitchens and
 * geofences. The synchronous members receive their geofences or kitchens as arguments, so callers
 * load those lists first and pass them in.
 */
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Business.Common.Abstract
{
    public interface ICommonService
    {

        Task<KitchenDeliveryTypeWithServiceFeeViewModel> GetKitchensReOrderData_GeofenceZoneDataAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a bare decimal rather than a ResponseDto, so no status or message travels with
        /// the value.
        /// </summary>
        Task<decimal> GetKitchensGeofenceServiceFeeCommissionAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        Task<KitchenZoneDataViewModel> GetKitchensGeofenceZoneDataAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        Task<ResponseDto<List<KitchensWithInGeofenceVM>>> GetKitchensWithinGeofence(Guid geofenceId, CancellationToken cancellationToken = default);
        List<GeofenceKitchenViewModel> GetKitchensInsideGeofence(GeofenceViewModel geofence, List<GeofenceKitchenViewModel> kitchens);
        /// <summary>
        /// These three lookups differ only in result shape: a single geofence, every matching
        /// geofence, or the nearest one.
        /// </summary>
        GeofenceViewModel GetGeofenceForKitchen(GeofenceKitchenViewModel kitchen, List<GeofenceViewModel> geofences);
        List<GeofenceViewModel> GetGeofenceListForKitchen(GeofenceKitchenViewModel kitchen, List<GeofenceViewModel> geofences);
        GeofenceViewModel GetNearestGeofenceForKitchen(GeofenceKitchenViewModel kitchen, List<GeofenceViewModel> geofences);
    }
}
