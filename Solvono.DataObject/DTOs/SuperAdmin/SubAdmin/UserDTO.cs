/*
 * Describes a user by email, name and time zone, with the role id and role name kept side by side.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class UserDTO
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public string TimeZone { get; set; }
    }
}
