/*
 * Summarises an order for tracking: invoice number, status, kitchen and rider names, grand total
 * and creation time.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Order
{
    public class TrackOrderViewModel
    {
        public Guid OrderId { get; set; }
        public string InvoiceNo { get; set; }
        public OrderStatus Status { get; set; }
        public string KitchenName { get; set; }
        public string RiderName { get; set; }
        public decimal GrandTotal { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
