/*
 * Geofence returned for display: points, a double Distance, and its distance charge bands as view
 * models.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceViewModel
    {
        public List<GeofenceCoordinatesViewModel> Coordinates { get; set; }
        public double Distance { get; set; }
        public List<DeliveryDistanceChargesViewModel> DistanceCharges { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
