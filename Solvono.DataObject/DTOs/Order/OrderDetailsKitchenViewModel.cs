/*
 * Holds only the kitchen name shown in order details.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsKitchenViewModel
    {
        public string Name { get; set; }
    }
}
