/*
 * Order data for a notification. It holds the order's number and code, amounts, payment and order
 * type, kitchen and destination locations in plain and Arabic variants, and nested kitchen and
 * customer objects.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderNotificationDetailsViewModel
    {
        public DateTime OrderDate { get; set; }
        public decimal OrderAmount { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// OrderId and Id are separate properties set independently.
        /// </summary>
        public Guid OrderId { get; set; }
        /// <summary>
        /// Held as a string, while OrderAmount, GrandTotal and ShowOrderPrice are decimals.
        /// </summary>
        public string ActualOrderValueFromCustomer { get; set; }
        public string ArabicOrderCode { get; set; }
        public OrderNotificationDropToViewModel Customer { get; set; }
        public string CustomerName { get; set; }
        public decimal DeliveryFee { get; set; }
        public decimal GrandTotal { get; set; }
        public Guid Id { get; set; }
        public string InvoiceNo { get; set; }
        public bool IsInstant { get; set; }
        public OrderNotificationKitchenViewModel Kitchen { get; set; }
        public string KitchenArabicLocation { get; set; }
        public string KitchenArabicName { get; set; }
        public string KitchenLocation { get; set; }
        public string KitchenName { get; set; }
        public string OrderCode { get; set; }
        public string OrderDestArabicLocation { get; set; }
        public string OrderDestLocation { get; set; }
        public string OrderPaymentType { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// OrderWay is an int while OrderType beside it is a string.
        /// </summary>
        public int OrderWay { get; set; }
        /// <summary>
        /// The schedule start is kept as a string, unlike the DateTime OrderDate.
        /// </summary>
        public string ScheduleStartFrom { get; set; }
        public decimal ShowOrderPrice { get; set; }
        public string StepStatus { get; set; }
    }
}
