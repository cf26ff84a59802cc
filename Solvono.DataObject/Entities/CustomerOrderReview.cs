/*
 * Records a customer's int rating and comment, optionally tied to a kitchen and an order, with a
 * reported flag and the likes and replies attached to it.
 */
namespace Solvono.DataObject.Entities
{
    public class CustomerOrderReview
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public bool IsReported { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid? KitchenId { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public ICollection<CustomerReviewToOrder_Like> CustomerReviewToOrder_Likes { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder> ReplyTo_CustomerReviewToOrders { get; set; }
        /// <summary>
        /// A plain int here, while CustomerRiderReview uses the Rating enum instead.
        /// </summary>
        public int Rating { get; set; }
        public string Comment { get; set; }
    }
}
