/*
 * One point as separate double Lat and Lng values.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class CoordinateVM
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }
}
