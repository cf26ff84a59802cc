/*
 * Holds an order id with a search radius in kilometres, a rider cap and a demand level.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrdersForSearchRidersViewModel
    {
        public string DemandLevel { get; set; }
        public int MaxRiders { get; set; }
        public Guid OrderId { get; set; }
        public double RadiusInKm { get; set; }
    }
}
