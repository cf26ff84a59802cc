/*
 * Holds an order's price and delivery fee as decimals, and a total amount as an int.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderPaymentViewModel
    {
        public decimal DeliveryFee { get; set; }
        public decimal OrderPrice { get; set; }
        public int TotalAmount { get; set; }
    }
}
