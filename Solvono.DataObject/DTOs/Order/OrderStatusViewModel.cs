/*
 * Carries an order status with the customer id, the invoice number and push settings for reaching
 * the customer.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderStatusViewModel
    {
        public bool Send_Push { get; set; }
        public string DeviceToken { get; set; }
        public Guid CustomerId { get; set; }
        public GlobalEnums.OrderStatus status { get; set; }
        public string InvoiceNo { get; set; }
    }
}
