namespace Solvono.DataObject.DTOs.SuperAdmin.Geofencing
{
    /// <summary>
    /// Kitchen entry for a geofence listing with name, image and creation time; the location is
    /// held in two strings, LatLng and LongitudeLatitude.
    /// </summary>
    public class KitchensWithInGeofenceVM
    {
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string LatLng { get; set; }
        public string LongitudeLatitude { get; set; }
        public DateTime MaxLat { get; set; }
        public DateTime MinLat { get; set; }
        public string Name { get; set; }
    }
}
