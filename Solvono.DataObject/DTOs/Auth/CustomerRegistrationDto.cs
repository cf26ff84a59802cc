/*
 * Holds registration fields that are all strings. AlternativeSignUpJson is plain text that a
 * consumer must parse, and nothing here compares Password with ConfirmPassword.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class CustomerRegistrationDto
    {
        public string AlternativeSignUpJson { get; set; }
        public string ConfirmPassword { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string TimeZone { get; set; }
    }
}
