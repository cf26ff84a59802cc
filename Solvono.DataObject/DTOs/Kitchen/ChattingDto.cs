/*
 * One message string tagged with a UserChatMode value.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class ChattingDto
    {
        public UserChatMode Mode { get; set; }
        public string Message { get; set; }
    }
}
