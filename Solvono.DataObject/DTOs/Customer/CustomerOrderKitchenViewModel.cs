/*
 * Order summary as seen by a kitchen, with money breakdown, timing and status text. Items is a
 * single string beside the numeric OrderItemsCount, and DeliveryType and Status are strings here
 * rather than enums.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerOrderKitchenViewModel
    {
        public DateTime CompletedTime { get; set; }
        public string DeliveryType { get; set; }
        public decimal DiscountAmount { get; set; }
        public double Distance { get; set; }
        public decimal GrandTotal { get; set; }
        public string Items { get; set; }
        public string KitchenName { get; set; }
        public string Notes { get; set; }
        public Guid OrderId { get; set; }
        public int OrderItemsCount { get; set; }
        public string OrderNumber { get; set; }
        public DateTime PrepartionTime { get; set; }
        public decimal ServiceFees { get; set; }
        public string Status { get; set; }
        public decimal Subtotal { get; set; }
        /// <summary>
        /// TotalAmount is an int, unlike the decimal Subtotal and GrandTotal above.
        /// </summary>
        public int TotalAmount { get; set; }
        public Guid UserId { get; set; }
    }
}
