namespace Solvono.DataObject.DTOs.Order
{
    public class OrdersForSearchRidersViewModel
    {
        public string DemandLevel { get; set; }
        public string MaxRiders { get; set; }
        public Guid OrderId { get; set; }
        public string RadiusInKm { get; set; }
    }
}
