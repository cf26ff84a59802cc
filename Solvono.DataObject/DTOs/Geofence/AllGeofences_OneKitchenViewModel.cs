/*
 * Geofences together with a single kitchen's summary in one response.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class AllGeofences_OneKitchenViewModel
    {
        public List<GeofenceViewModel> Geofences { get; set; }
        public GeofenceKitchensViewModel Kitchen { get; set; }
    }
}
