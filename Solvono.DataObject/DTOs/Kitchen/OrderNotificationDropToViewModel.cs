/*
 * Holds one party's address, location text and id, plus a device token and a Send_Push flag for
 * push delivery.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderNotificationDropToViewModel
    {
        public string Address { get; set; }
        public string Geolocation { get; set; }
        public Guid Id { get; set; }
        public string DeviceToken { get; set; }
        public bool Send_Push { get; set; }
    }
}
