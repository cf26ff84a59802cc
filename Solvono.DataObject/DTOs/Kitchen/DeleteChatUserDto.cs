/*
 * Array of chat Ids to delete, with a UserChatMode value as UserType.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DeleteChatUserDto
    {
        public Guid[] ChatIds { get; set; }
        public UserChatMode UserType { get; set; }
    }
}
