/*
 * A record of a status change for one rider, built through its constructor.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    public class UpdateRiderStatusDto
    {
        /// <summary>
        /// The only constructor takes all three values, so a parameterless new
        /// UpdateRiderStatusDto() does not compile; the setters stay public.
        /// </summary>
        public UpdateRiderStatusDto(Guid id, string name, GlobalEnums.UserStatus status)
        {
            Id = id;
            Name = name;
            Status = status;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public GlobalEnums.UserStatus Status { get; set; }
    }
}
