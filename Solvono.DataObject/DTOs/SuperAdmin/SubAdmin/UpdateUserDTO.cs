/*
 * Carries a user id with the name and role id to assign to it.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class UpdateUserDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid RoleId { get; set; }
    }
}
