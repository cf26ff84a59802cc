/*
 * Array of message Ids to delete, with the user's chat mode.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DeleteChatMessagesDto
    {
        public Guid[] MessagesIds { get; set; }
        public UserChatMode UserType { get; set; }
    }
}
