/*
 * Wraps the list of geofences in a single response object.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class AllGeofencesViewModel
    {
        public List<GeofenceViewModel> Geofences { get; set; }
    }
}
