/*
 * Geofence keyed by Id with a name, a point list and distance bands typed as
 * AddDeliveryDistanceChargesDto.
 */
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceVM
    {
        public List<CoordinateVM> Coordinates { get; set; }
        public List<AddDeliveryDistanceChargesDto> Distance { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
