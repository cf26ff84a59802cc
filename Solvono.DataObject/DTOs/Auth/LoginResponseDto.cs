/*
 * Holds Token and RefreshToken, plus UserData typed dynamic so that any object fits.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class LoginResponseDto
    {
        public string RefreshToken { get; set; }
        public string Token { get; set; }
        public dynamic UserData { get; set; }
    }
}
