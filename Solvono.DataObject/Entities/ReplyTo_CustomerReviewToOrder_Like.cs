/*
 * Records one like on a review reply. CustomerId and KitchenId are both nullable, so the liker can
 * be stored as either a customer or a kitchen.
 */
namespace Solvono.DataObject.Entities
{
    public class ReplyTo_CustomerReviewToOrder_Like
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid? CustomerId { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid? KitchenId { get; set; }
        public ReplyTo_CustomerReviewToOrder ReplyTo_CustomerReviewToOrder { get; set; }
        public Guid ReplyTo_CustomerReviewToOrderId { get; set; }
    }
}
