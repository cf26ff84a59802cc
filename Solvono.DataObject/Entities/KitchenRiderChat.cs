using System.ComponentModel.DataAnnotations.Schema;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class KitchenRiderChat
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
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
