/*
 * Holds two NotififyUsersViewModel entries, one labelled Customer and one Kitchen.
 */
using Solvono.DataObject.DTOs.Notifcation;

namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerPushNotificationViewModel
    {
        public NotififyUsersViewModel Customer { get; set; }
        public NotififyUsersViewModel Kitchen { get; set; }
    }
}
