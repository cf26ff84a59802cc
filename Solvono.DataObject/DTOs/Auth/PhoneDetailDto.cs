/*
 * Holds PhoneNumber, otp, UserSignupAs and an IsVerified flag; every field except the flag is a
 * string.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class PhoneDetailDto
    {
        public bool IsVerified { get; set; }
        public string otp { get; set; }
        public string PhoneNumber { get; set; }
        public string UserSignupAs { get; set; }
    }
}
