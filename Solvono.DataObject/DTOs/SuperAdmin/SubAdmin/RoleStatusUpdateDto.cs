namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class RoleStatusUpdateDto
    {
        public Guid Id { get; set; }
        public string status { get; set; }
    }
}
