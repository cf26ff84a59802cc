namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceVM
    {
        public string Coordinates { get; set; }
        public string Distance { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
