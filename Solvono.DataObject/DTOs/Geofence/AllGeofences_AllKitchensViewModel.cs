/*
 * Geofences together with a list of kitchens in one response.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class AllGeofences_AllKitchensViewModel
    {
        public List<GeofenceViewModel> Geofences { get; set; }
        public List<GeofenceKitchensViewModel> Kitchens { get; set; }
    }
}
