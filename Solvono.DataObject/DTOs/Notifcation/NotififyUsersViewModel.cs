/*
 * Holds one recipient's email, name and device token, with one flag each for email, push and SMS.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class NotififyUsersViewModel
    {
        public string DeviceToken { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public bool Send_Email { get; set; }
        public bool Send_Push { get; set; }
        public bool Send_SMS { get; set; }
    }
}
