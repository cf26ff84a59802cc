/*
 * Geofences together with the delivery details of one kitchen for a reorder.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class AllGeofences_KitchenReOrderDetailsViewModel
    {
        public List<GeofenceViewModel> Geofences { get; set; }
        public GeofenceKitchenReOrderDetailsViewModel Kitchen { get; set; }
    }
}
