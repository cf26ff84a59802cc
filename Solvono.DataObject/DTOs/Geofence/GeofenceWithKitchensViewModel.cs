/*
 * One geofence's points plus the kitchens listed with it.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceWithKitchensViewModel
    {
        public List<GeofenceCoordinatesViewModel> Coordinates { get; set; }
        public Guid Id { get; set; }
        public List<GeofenceKitchensViewModel> Kitchens { get; set; }
    }
}
