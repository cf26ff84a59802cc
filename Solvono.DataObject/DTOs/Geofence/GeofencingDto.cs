/*
 * New geofence input without an Id: name, points, distance bands, and three decimal commission
 * values for kitchen, rider and service fee.
 */
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofencingDto
    {
        public List<CoordinateVM> Coordinates { get; set; }
        public List<AddDeliveryDistanceChargesDto> Distance { get; set; }
        public decimal KitchenCommission { get; set; }
        public string Name { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
