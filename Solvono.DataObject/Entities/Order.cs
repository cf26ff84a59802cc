/*
 * Records one customer order: the customer, kitchen, and optional rider and address it links to,
 * its money figures, status and timestamps, and the food items, time requests, notifications,
 * reviews and wallet transactions attached to it. Each navigation property carries the linked
 * object, and the Guid property next to it carries that object's key.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Order
    {
        /// <summary>
        /// Id gets a new Guid at construction, so an Order has a key before it is ever saved.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// CreatedAt and UpdatedAt have no initializer, so they hold DateTime's default value until
        /// something sets them.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public Customer Customer { get; set; }
        public CustomerAddress CustomerAddress { get; set; }
        /// <summary>
        /// CustomerAddressId, PromotionId, RiderId and DealId are nullable, so an order can exist
        /// with no address, promotion, rider or deal set, while CustomerId and KitchenId always
        /// hold a value.
        /// </summary>
        public Guid? CustomerAddressId { get; set; }
        public Guid CustomerId { get; set; }
        public DateTime? DeletedAt { get; set; }
        public decimal DeliveryFee { get; set; }
        public decimal Discount { get; set; }
        public decimal GrandTotal { get; set; }
        public string InvoiceNo { get; set; }
        public Kitchen Kitchen { get; set; }
        /// <summary>
        /// The kitchen, rider and service fee percentages are stored on the order itself, next to
        /// the amounts they apply to.
        /// </summary>
        public decimal KitchenFeePercentage { get; set; }
        public Guid KitchenId { get; set; }
        public PaymentTransaction PaymentTransaction { get; set; }
        public Guid? PromotionId { get; set; }
        public Rider Rider { get; set; }
        public decimal RiderFeePercentage { get; set; }
        public Guid? RiderId { get; set; }
        public decimal ServiceFeePercentage { get; set; }
        public OrderStatus Status { get; set; }
        public decimal SubTotal { get; set; }
        public int CookingTime { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// None of the collection properties has an initializer, so each is null until it is
        /// assigned or loaded; iterating one without a null check throws.
        /// </summary>
        public ICollection<OrderFoodItems> OrderFoodItems { get; set; }
        public ICollection<OrderTimeRequest> OrderTimeRequests { get; set; }
        public OrderDeal OrderDeal { get; set; }
        public ICollection<AppKitchenNotification> AppKitchenNotifications { get; set; }
        public ICollection<AppCustomerNotification> AppCustomerNotifications { get; set; }
        public ICollection<AppRiderNotification> AppRiderNotifications { get; set; }
        public CustomerOrderReview CustomerOrderReview { get; set; }
        public CustomerRiderReview CustomerRiderReview { get; set; }
        public RiderCustomerReview RiderCustomerReview { get; set; }
        public ICollection<WalletTransaction> WalletTransactions { get; set; }
        public Promotion Promotion { get; set; }
        public string CancelReason { get; set; }
        public Guid? DealId { get; set; }
        public OrderDeliverBy DeliverBy { get; set; }
        public string PaymentOption { get; set; }
        public string SpecialInstructions { get; set; }
        public string TrackingCode { get; set; }
        public decimal Amount { get; set; }
        public decimal CustomerCharges { get; set; }
        public double? OrderRating { get; set; }
        public string OrderReview { get; set; }
        public string OrderReviewImages { get; set; }
        public DateTime? AssignedAt { get; set; }
        /// <summary>
        /// AssignTimeoutMinutes is a plain int, so it is 0 unless set.
        /// </summary>
        public int AssignTimeoutMinutes { get; set; }
        public DateTime? ReportResolvedAt { get; set; }
        public DateTime? OrderCompletionTime { get; set; }
        public string DeliveredImage { get; set; }
        public DateTime? OutForDeiveryTime { get; set; }
        public decimal RiderRevenueFromOrder { get; set; }
        public string RejectReason { get; set; }
        /// <summary>
        /// CancelledBy is nullable, so an order can carry no CancelledBy value at all.
        /// </summary>
        public CancelledBy? CancelledBy { get; set; }
    }
}
