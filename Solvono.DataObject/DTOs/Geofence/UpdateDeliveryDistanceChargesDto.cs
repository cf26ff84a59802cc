/*
 * Id plus nullable From, To and Price decimals, so any of them can be left null.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class UpdateDeliveryDistanceChargesDto
    {
        public decimal? From { get; set; }
        public Guid Id { get; set; }
        public decimal? Price { get; set; }
        public decimal? To { get; set; }
    }
}
