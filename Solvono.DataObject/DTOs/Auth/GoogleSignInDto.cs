/*
 * Holds DeviceToken, IdToken, PhoneNumber and TimeZone as strings, without any logic.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class GoogleSignInDto
    {
        public string DeviceToken { get; set; }
        public string IdToken { get; set; }
        public string PhoneNumber { get; set; }
        public string TimeZone { get; set; }
    }
}
