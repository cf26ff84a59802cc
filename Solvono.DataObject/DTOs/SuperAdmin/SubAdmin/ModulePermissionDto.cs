/*
 * Carries one module's permission switches for a role, one boolean per action or action pair, plus
 * the module id, module name and role id; RolePermissionDto holds a list of these.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class ModulePermissionDto
    {
        public bool IsAccept_Reject { get; set; }
        public bool IsActive_InActive { get; set; }
        public bool IsBlock_UnBlock { get; set; }
        public bool IsCreate_Update { get; set; }
        public bool IsDelete { get; set; }
        public bool IsVerify_Unverify { get; set; }
        public bool IsView { get; set; }
        public Guid ModuleId { get; set; }
        public string ModuleName { get; set; }
        public Guid RoleId { get; set; }
    }
}
