/*
 * Holds two strings, phone and UserSignupAs, with no behaviour.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class PhoneDto
    {
        public string phone { get; set; }
        public string UserSignupAs { get; set; }
    }
}
