/*
 * Names a role, records the Guid of whoever created it and whether it is active, and links it to
 * its users and its per-module permission rows.
 */
namespace Solvono.DataObject.Entities
{
    public class Role
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid? CreatedBy { get; set; }
        public string Name { get; set; }
        public ICollection<RoleModulePermission> RoleModulePermissions { get; set; }
        public ICollection<User> Users { get; set; }
        public bool IsActive { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
