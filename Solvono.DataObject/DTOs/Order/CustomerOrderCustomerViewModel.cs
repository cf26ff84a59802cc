/*
 * Holds a customer's identifier string, full name, email and two phone contacts for an order.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderCustomerViewModel
    {
        public string CustomerOrderCustomerIdentifier { get; set; }
        public string EmailAddress { get; set; }
        public string FullName { get; set; }
        public string Mobile { get; set; }
        public string WhatsApp { get; set; }
    }
}
