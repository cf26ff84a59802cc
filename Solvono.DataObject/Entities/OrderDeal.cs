/*
 * Stores the discount a deal gives one order, linked back to it through OrderId.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderDeal
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Discount { get; set; }
        public Order Order { get; set; }
        public Guid OrderId { get; set; }
    }
}
