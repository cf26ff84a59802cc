/*
 * Marks a like on a customer order review; CustomerId and KitchenId are both nullable, so a like
 * row can carry either, both or neither.
 */
namespace Solvono.DataObject.Entities
{
    public class CustomerReviewToOrder_Like
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid? CustomerId { get; set; }
        public CustomerOrderReview CustomerOrderReview { get; set; }
        public Guid CustomerOrderReviewId { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid? KitchenId { get; set; }
    }
}
