namespace Solvono.DataObject.DTOs.Geofence
{
    public class GeofencingDto
    {
        public string Coordinates { get; set; }
        public string Distance { get; set; }
        public decimal KitchenCommission { get; set; }
        public string Name { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
