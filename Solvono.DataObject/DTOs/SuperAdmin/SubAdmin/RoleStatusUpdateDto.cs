/*
 * Carries a role id and the boolean status to set on that role.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RoleStatusUpdateDto
    {
        public Guid Id { get; set; }
        public bool status { get; set; }
    }
}
