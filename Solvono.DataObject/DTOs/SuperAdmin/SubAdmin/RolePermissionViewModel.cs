/*
 * Pairs a role's id, name and boolean status with its per-module permissions, listed as
 * ModulePermissionViewModel entries.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RolePermissionViewModel
    {
        public List<ModulePermissionViewModel> Permissions { get; set; }
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public bool Status { get; set; }
    }
}
