/*
 * Data holder for an Email and Password pair, and nothing more.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class AdminUserLoginDto
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
