/*
 * Pairs a record Id with a boolean status value to apply to it.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class StatusUpdateDeliveryDistanceChargesDto
    {
        public Guid Id { get; set; }
        public bool status { get; set; }
    }
}
