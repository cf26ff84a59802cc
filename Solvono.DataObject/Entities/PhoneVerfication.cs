/*
 * Holds an OTP sent to a phone number, whether it has been verified, when it was created, and the
 * UserSignupAs string given at signup.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class PhoneVerfication
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public bool IsVerified { get; set; }
        public string OTP { get; set; }
        public string PhoneNumber { get; set; }
        public string UserSignupAs { get; set; }
    }
}
