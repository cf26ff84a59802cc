/*
 * Holds one latitude and longitude point of a geofence, keyed by an int Id rather than a Guid.
 */
namespace Solvono.DataObject.Entities
{
    public class Coordinate
    {
        public int Id { get; set; }
        public Geofence Geofence { get; set; }
        public Guid GeofenceId { get; set; }
        public double Lattitude { get; set; }
        public double Longitude { get; set; }
    }
}
