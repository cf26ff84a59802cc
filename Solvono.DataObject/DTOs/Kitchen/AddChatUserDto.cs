/*
 * Pairs a user Id with a UserChatMode value from GlobalEnums.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddChatUserDto
    {
        public UserChatMode ChatMode { get; set; }
        public Guid UserId { get; set; }
    }
}
