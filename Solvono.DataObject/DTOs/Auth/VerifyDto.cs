/*
 * Holds Email and OTP strings plus an OtpType value from GlobalEnums.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Auth
{
    public class VerifyDto
    {
        public string Email { get; set; }
        public string OTP { get; set; }
        public GlobalEnums.OtpType OtpType { get; set; }
    }
}
