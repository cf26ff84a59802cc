/*
 * Holds decimal commission values for kitchens, riders and the service fee, with timestamps that
 * have no defaults.
 */
namespace Solvono.DataObject.Entities
{
    public class DefaultCommissions
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public decimal KitchenCommission { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
