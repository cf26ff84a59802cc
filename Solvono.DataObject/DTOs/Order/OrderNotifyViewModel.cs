/*
 * Groups the notification settings of an order's customer, kitchen and rider in one object.
 */
using Solvono.DataObject.DTOs.Notifcation;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderNotifyViewModel
    {
        public NotififyUsersViewModel Customer { get; set; }
        public NotififyUsersViewModel Kitchen { get; set; }
        public NotififyUsersViewModel Rider { get; set; }
    }
}
