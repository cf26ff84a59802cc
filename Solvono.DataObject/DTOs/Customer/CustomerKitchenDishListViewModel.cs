/*
 * One dish line with price and subtotal; Quantity is a string, so it must be parsed before any
 * arithmetic.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerKitchenDishListViewModel
    {
        public Guid KitchenDishId { get; set; }
        public decimal Price { get; set; }
        public string Quantity { get; set; }
        public decimal Subtotal { get; set; }
    }
}
