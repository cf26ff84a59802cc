/*
 * Stored geofence returned with an Id, creation time as a string and a status from the shared
 * Status enum. It also carries the same name, points, distance bands and commissions as
 * GeofencingDto.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofencingVM
    {
        public List<CoordinateVM> Coordinates { get; set; }
        public string CreatedAt { get; set; }
        public List<AddDeliveryDistanceChargesDto> Distance { get; set; }
        public Guid Id { get; set; }
        public decimal KitchenCommission { get; set; }
        public string Name { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
        public GlobalEnums.Status Status { get; set; }
    }
}
