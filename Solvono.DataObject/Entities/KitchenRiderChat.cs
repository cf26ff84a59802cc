/*
 * Records a chat between a kitchen and a rider typed User rather than Rider, with a ChatDeleteFor
 * value and its message list; CreatedAt has no default.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class KitchenRiderChat
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ChatDeleteFor ChatDeleteFor { get; set; }
        public DateTime CreatedAt { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public ICollection<KitchenRiderChatHistory> KitchenRiderChatHistories { get; set; }
        public User Rider { get; set; }
        public Guid RiderId { get; set; }
    }
}
