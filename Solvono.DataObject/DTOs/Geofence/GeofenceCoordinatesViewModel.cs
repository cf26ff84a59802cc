/*
 * Geofence point with double Latitude and Longitude under full names.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceCoordinatesViewModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
