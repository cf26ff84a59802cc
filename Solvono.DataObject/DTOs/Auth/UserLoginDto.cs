/*
 * Holds Email, Password and a DeviceToken string, with no logic.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class UserLoginDto
    {
        public string DeviceToken { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
