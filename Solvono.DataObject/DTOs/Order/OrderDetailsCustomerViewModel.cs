/*
 * Holds a customer's name, phone and address for order details.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsCustomerViewModel
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }
}
