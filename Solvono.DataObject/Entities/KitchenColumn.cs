/*
 * Holds one boolean per named kitchen field, stored per user id; KitchenId here is a bool switch,
 * not a link to a kitchen.
 */
namespace Solvono.DataObject.Entities
{
    public class KitchenColumn
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Commission { get; set; }
        public bool KitchenId { get; set; }
        public bool Name { get; set; }
        public bool OwnerName { get; set; }
        public bool Revenue { get; set; }
        public bool TotalOrders { get; set; }
        public Guid UserId { get; set; }
        public bool formattedCreatedAt { get; set; }
        public bool solvonoNumber { get; set; }
    }
}
