/*
 * Holds Email, Password and ConfirmPassword; nothing here checks that the passwords agree.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class ChangePasswordDto
    {
        public string ConfirmPassword { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
