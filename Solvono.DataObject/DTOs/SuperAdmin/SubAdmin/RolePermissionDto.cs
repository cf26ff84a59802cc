namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RolePermissionDto
    {
        public string Permissions { get; set; }
        public Guid RoleId { get; set; }
    }
}
