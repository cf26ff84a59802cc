/*
 * Stores decimal ActiveOrders and PendingOrder values for one kitchen, together with the time the
 * record was created.
 */
namespace Solvono.DataObject.Entities
{
    public class Refund
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal ActiveOrders { get; set; }
        public DateTime CreatedAt { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public decimal PendingOrder { get; set; }
    }
}
