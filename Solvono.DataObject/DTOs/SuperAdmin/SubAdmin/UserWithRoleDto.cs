/*
 * Flattens a user and their role into one record: user id, name, email, time zone and int status
 * alongside the role id and role name.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class UserWithRoleDto
    {
        public string Email { get; set; }
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public int Status { get; set; }
        public string TimeZone { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
    }
}
