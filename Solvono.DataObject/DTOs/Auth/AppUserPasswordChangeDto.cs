/*
 * Holds Password, ConfirmPassword and PreviousPassword strings; nothing here checks them.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class AppUserPasswordChangeDto
    {
        public string ConfirmPassword { get; set; }
        public string Password { get; set; }
        public string PreviousPassword { get; set; }
    }
}
