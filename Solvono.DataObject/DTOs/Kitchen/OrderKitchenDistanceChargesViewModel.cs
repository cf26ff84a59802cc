/*
 * One band with decimal From and To bounds and its Price.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderKitchenDistanceChargesViewModel
    {
        public decimal From { get; set; }
        public decimal To { get; set; }
        public decimal Price { get; set; }
    }
}
