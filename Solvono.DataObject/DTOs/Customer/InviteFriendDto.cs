/*
 * Invitation request carrying only the friend's email address.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class InviteFriendDto
    {
        public string Email { get; set; }
    }
}
