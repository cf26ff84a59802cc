/*
 * Kitchen location alone, as one combined LongitudeLatitude string.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceKitchenViewModel
    {
        public string LongitudeLatitude { get; set; }
    }
}
