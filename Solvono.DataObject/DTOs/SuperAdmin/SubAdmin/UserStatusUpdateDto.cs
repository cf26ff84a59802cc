/*
 * Carries a user id and the status to set, held as an int, whereas RoleStatusUpdateDto uses a
 * boolean.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.SubAdmin
{
    public class UserStatusUpdateDto
    {
        public Guid Id { get; set; }
        public int status { get; set; }
    }
}
