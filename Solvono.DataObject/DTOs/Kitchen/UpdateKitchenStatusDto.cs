/*
 * Names a kitchen and the user status to give it.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UpdateKitchenStatusDto
    {
        /// <summary>
        /// This is the only constructor, so callers must pass all three values, and there is no
        /// parameterless form; the setters still allow later changes.
        /// </summary>
        public UpdateKitchenStatusDto(Guid id, string name, UserStatus status)
        {
            Id = id;
            Name = name;
            Status = status;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public UserStatus Status { get; set; }
    }
}
