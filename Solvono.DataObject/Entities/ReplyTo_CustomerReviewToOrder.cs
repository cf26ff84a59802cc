/*
 * Holds a reply to a customer's order review, with its message, time and likes. CustomerId and
 * KitchenId are both nullable, so a reply's author can be recorded as a customer or as a kitchen.
 */
namespace Solvono.DataObject.Entities
{
    public class ReplyTo_CustomerReviewToOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid? CustomerId { get; set; }
        public CustomerOrderReview CustomerOrderReview { get; set; }
        public Guid CustomerOrderReviewId { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid? KitchenId { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder_Like> ReplyTo_CustomerReviewToOrder_Likes { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Message { get; set; }
    }
}
