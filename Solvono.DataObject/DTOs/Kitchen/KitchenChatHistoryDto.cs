/*
 * Identifies a kitchen chat by KitcheChatId together with a UserChatMode value.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenChatHistoryDto
    {
        public UserChatMode ChatMode { get; set; }
        public Guid KitcheChatId { get; set; }
    }
}
