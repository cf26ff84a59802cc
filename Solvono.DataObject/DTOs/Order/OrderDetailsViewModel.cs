/*
 * Gives the full view of one order: customer, kitchen, rider, food lines, money amounts, payment,
 * review state and status.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsViewModel
    {
        public DateTime CreatedAt { get; set; }
        public OrderDetailsCustomerViewModel Customer { get; set; }
        public GlobalEnums.OrderDeliverBy DeliverBy { get; set; }
        public decimal DeliveryFee { get; set; }
        /// <summary>
        /// Discount, Tax, DeliveryFee, SubTotal and GrandTotal are separate stored values. No
        /// member here sums them, so keeping them consistent rests with whoever fills this object.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal GrandTotal { get; set; }
        public Guid Id { get; set; }
        public string InvoiceNo { get; set; }
        public bool IsPaid { get; set; }
        public OrderDetailsKitchenViewModel Kitchen { get; set; }
        public IEnumerable<OrderDetailsFoodItemViewModel> OrderFoodItems { get; set; }
        public bool OrderReviewed { get; set; }
        public string PaymentOption { get; set; }
        public OrderDetailsRiderViewModel Rider { get; set; }
        public string SpecialInstructions { get; set; }
        public GlobalEnums.OrderStatus Status { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Tax { get; set; }
    }
}
