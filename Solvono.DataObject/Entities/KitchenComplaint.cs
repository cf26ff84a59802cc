/*
 * Links one customer to one kitchen in a complaint row, with no text or date of its own.
 */
namespace Solvono.DataObject.Entities
{
    public class KitchenComplaint
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
    }
}
