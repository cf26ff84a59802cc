/*
 * Holds Password and ConfirmPassword; nothing here compares the two.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class UserPasswordChangeDto
    {
        public string ConfirmPassword { get; set; }
        public string Password { get; set; }
    }
}
