/*
 * Gathers what a rider notification about an order can show: kitchen, customer and rider blocks,
 * order codes and numbers, money amounts, plain and Arabic locations and names, contacts,
 * scheduling and status.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Order
{
    public class RiderOrderNotificationDetailsViewModel
    {
        public string shift { get; set; }
        public OrderNotificationKitchenViewModel Kitchen { get; set; }
        /// <summary>
        /// Customer and Rider share the OrderNotificationDropToViewModel type, and each carries its
        /// own device token and push flag.
        /// </summary>
        public OrderNotificationDropToViewModel Customer { get; set; }
        public OrderNotificationDropToViewModel Rider { get; set; }
        /// <summary>
        /// OrderFoods is a list and can repeat ids, while foods is a HashSet that keeps each id
        /// once. Nothing here keeps the two in step.
        /// </summary>
        public List<Guid> OrderFoods { get; set; }
        public decimal DeliveryFee { get; set; }
        public string InvoiceNo { get; set; }
        public GlobalEnums.OrderStatus OrderStatus { get; set; }
        public HashSet<Guid> foods { get; set; }
        /// <summary>
        /// Longitute and Latitute are text, like the coordinates in the nested blocks.
        /// </summary>
        public string Longitute { get; set; }
        public string Latitute { get; set; }
        public string MapUrl { get; set; }
        public string KitchenAddress { get; set; }
        public string KitchenPhoneNo { get; set; }
        public DateTime OrderDate { get; set; }
        public string DeliveryAddress { get; set; }
        public decimal OrderAmount { get; set; }
        public decimal RiderFee { get; set; }
        public Guid KitchenId { get; set; }
        /// <summary>
        /// Nullable, unlike KitchenId and CustomerId, so it can hold no rider at all.
        /// </summary>
        public Guid? RiderId { get; set; }
        /// <summary>
        /// Text, while OrderAmount and ShowOrderPrice are decimals.
        /// </summary>
        public string ActualOrderValueFromCustomer { get; set; }
        public string ArabicOrderCode { get; set; }
        public string ClientName { get; set; }
        public string ClientPhone { get; set; }
        public string ClientProfilePictureUrl { get; set; }
        public string ClientWhatsAppNumber { get; set; }
        public Guid CustomerId { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Id and OrderId are separate Guids, and nothing here sets one from the other.
        /// </summary>
        public Guid Id { get; set; }
        public bool IsInstant { get; set; }
        public string KitchenArabicLocation { get; set; }
        public string KitchenArabicName { get; set; }
        public string KitchenImage { get; set; }
        public string KitchenLocation { get; set; }
        public string KitchenName { get; set; }
        public string KitchenPhone { get; set; }
        public string KitchenWhatsAppNumber { get; set; }
        public string OrderCode { get; set; }
        public string OrderDestArabicLocation { get; set; }
        public string OrderDestLocation { get; set; }
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string OrderPaymentType { get; set; }
        public string OrderType { get; set; }
        public int OrderWay { get; set; }
        /// <summary>
        /// DateOnly holds the day alone, and ScheduleStartFrom keeps the start as separate text.
        /// </summary>
        public DateOnly ScheduledDate { get; set; }
        public string ScheduleStartFrom { get; set; }
        public decimal ShowOrderPrice { get; set; }
        public string StepStatus { get; set; }
    }
}
