/*
 * A kitchen chat Id and chat mode with a list of ChattingDto messages.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenUserChattingDto
    {
        public UserChatMode ChatMode { get; set; }
        public List<ChattingDto> Chatting { get; set; }
        public Guid KitcheChatId { get; set; }
    }
}
