using Solvono.DataObject.Entities;

namespace Solvono.DataObject.DTOs.Auth
{
    public class LoginResponseDto
    {
        public string RefreshToken { get; set; }
        public string Token { get; set; }
        public object UserData { get; set; }
    }
}
