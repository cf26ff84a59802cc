/*
 * Carries a role id together with the name to give that role.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RoleUpdateDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
