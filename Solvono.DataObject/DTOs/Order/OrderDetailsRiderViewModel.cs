/*
 * Holds only the rider name shown in order details.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsRiderViewModel
    {
        public string Name { get; set; }
    }
}
