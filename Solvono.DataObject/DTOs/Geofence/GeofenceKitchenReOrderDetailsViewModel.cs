/*
 * Kitchen delivery details for reorders: delivery type enum, free delivery flag, and location as
 * one LatLng string.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofenceKitchenReOrderDetailsViewModel
    {
        public GlobalEnums.DeliveryType DeliveryType { get; set; }
        public bool FreeDelivery { get; set; }
        public Guid Id { get; set; }
        public string LatLng { get; set; }
    }
}
