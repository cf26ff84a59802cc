namespace Solvono.DataObject.DTOs.Rider
{
    public class KitchenNearRidersDto
    {
        public string DemandLevel { get; set; }
        public string MaxRiders { get; set; }
        public Guid OrderId { get; set; }
        public string RadiusInKm { get; set; }
    }
}
