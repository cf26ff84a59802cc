/*
 * Records a chat between a kitchen and a customer whose reference is typed User rather than
 * Customer, with a ChatDeleteFor value and a creation time that has no default.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class KitchenCustomerChat
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ChatDeleteFor ChatDeleteFor { get; set; }
        public DateTime CreatedAt { get; set; }
        public User Customer { get; set; }
        public Guid CustomerId { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
    }
}
