/*
 * Stores one message in a kitchen-customer chat with a UserChatMode value and its own
 * ChatDeleteFor value, stamped with UTC construction time.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class KitchenCustomerChatHistory
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ChatDeleteFor ChatDeleteFor { get; set; }
        public KitchenCustomerChat KitchenCustomerChat { get; set; }
        public Guid KitchenCustomerChatId { get; set; }
        public string Message { get; set; }
        public UserChatMode Mode { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
