/*
 * Groups a role id with the list of per-module permission flags that apply to it.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RolePermissionDto
    {
        public List<ModulePermissionDto> Permissions { get; set; }
        public Guid RoleId { get; set; }
    }
}
