/*
 * Holds an id with a push flag and the device token to reach.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class ReviewNotificationViewModel
    {
        public Guid Id { get; set; }
        public bool Send_Push { get; set; }
        public string DeviceToken { get; set; }
    }
}
