/*
 * Holds two strings, OTP and phone, without any behaviour.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class VerifySMSDto
    {
        public string OTP { get; set; }
        public string phone { get; set; }
    }
}
