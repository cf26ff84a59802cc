/*
 * Joins one role to one module and holds one flag per action, the same seven actions that Module
 * has Can_ flags for. A role's rights across modules are therefore a set of these rows, one per
 * module.
 */
namespace Solvono.DataObject.Entities
{
    public class RoleModulePermission
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool IsVerify_UnVerify { get; set; }
        public bool Is_Accept_Reject { get; set; }
        public bool Is_Active_InActive { get; set; }
        public bool Is_Block_UnBlock { get; set; }
        public bool Is_Create_Update { get; set; }
        public bool Is_Delete { get; set; }
        public bool Is_View { get; set; }
        public Module Module { get; set; }
        public Guid ModuleId { get; set; }
        public Role Role { get; set; }
        public Guid RoleId { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
