/*
 * Holds DeviceToken, IdToken and PhoneNumber strings, with no logic.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class AppleSignInDto
    {
        public string DeviceToken { get; set; }
        public string IdToken { get; set; }
        public string PhoneNumber { get; set; }
    }
}
