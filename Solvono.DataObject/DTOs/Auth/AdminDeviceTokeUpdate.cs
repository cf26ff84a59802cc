/*
 * Data holder with one settable Token string and no behaviour.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class AdminDeviceTokeUpdate
    {
        public string Token { get; set; }
    }
}
