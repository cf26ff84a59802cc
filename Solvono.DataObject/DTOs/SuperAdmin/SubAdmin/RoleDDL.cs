/*
 * Holds a role's id, name and boolean status as one flat record.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RoleDDL
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Status { get; set; }
    }
}
