/*
 * Holds only a push flag and the device token to reach.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class TimeReqeustAcceptKitchen
    {
        public bool Send_Push { get; set; }
        public string DeviceToken { get; set; }
    }
}
