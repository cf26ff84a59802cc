namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerPushNotificationViewModel
    {
        public string Customer { get; set; }
        public string Kitchen { get; set; }
    }
}
