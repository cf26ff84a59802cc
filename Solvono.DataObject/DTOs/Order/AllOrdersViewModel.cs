/*
 * Summarises one order for a list: who placed it, the rider, its food lines, money totals, payment
 * and status.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class AllOrdersViewModel
    {
        public DateTime CreatedAt { get; set; }
        public GlobalEnums.OrderDeliverBy DeliverBy { get; set; }
        public string DeliverFrom { get; set; }
        public string DeliverTo { get; set; }
        /// <summary>
        /// DeliveryFee, GrandTotal and SubTotal are stored side by side, and nothing here computes
        /// GrandTotal from the others.
        /// </summary>
        public decimal DeliveryFee { get; set; }
        public decimal GrandTotal { get; set; }
        public Guid Id { get; set; }
        public string InvoiceNo { get; set; }
        public bool IsPaid { get; set; }
        public OrderBy OrderBy { get; set; }
        public IEnumerable<OrderDetailsFoodItemViewModel> OrderFoodItems { get; set; }
        public string PaymentOption { get; set; }
        /// <summary>
        /// An int while the other amounts are decimal, so filling it from a decimal needs an
        /// explicit cast that drops any fraction.
        /// </summary>
        public int PaymentTax { get; set; }
        public string RejectedReason { get; set; }
        public OrderRiderViewModel Rider { get; set; }
        public string SpecialInstructions { get; set; }
        public GlobalEnums.OrderStatus Status { get; set; }
        public decimal SubTotal { get; set; }
        public int TotalItems { get; set; }
    }
}
