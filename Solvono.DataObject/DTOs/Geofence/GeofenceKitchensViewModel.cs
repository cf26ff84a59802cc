/*
 * Kitchen listed with geofences, with creation time, image, LatLng string and a bool Status rather
 * than an enum.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceKitchensViewModel
    {
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string LatLng { get; set; }
        public string Name { get; set; }
        public bool Status { get; set; }
    }
}
