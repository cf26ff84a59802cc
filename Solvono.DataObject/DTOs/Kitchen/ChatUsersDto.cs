/*
 * Wraps a single UserChatMode value from the GlobalEnums enums.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class ChatUsersDto
    {
        public UserChatMode ChatMode { get; set; }
    }
}
