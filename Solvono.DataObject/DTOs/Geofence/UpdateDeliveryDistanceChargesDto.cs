namespace Solvono.DataObject.DTOs.Geofence
{
    public class UpdateDeliveryDistanceChargesDto
    {
        public string From { get; set; }
        public Guid Id { get; set; }
        public decimal Price { get; set; }
        public string To { get; set; }
    }
}
