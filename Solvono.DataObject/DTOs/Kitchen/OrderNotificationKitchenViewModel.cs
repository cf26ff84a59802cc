/*
 * Describes a kitchen inside an order notification: its address, distance and location as text,
 * display details, a nested rating and push settings.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderNotificationKitchenViewModel
    {
        public string Address { get; set; }
        public string Distance { get; set; }
        public string Geolocation { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null by default, since nothing here creates the nested rating object.
        /// </summary>
        public OrderKitchenRatingViewModel Rating { get; set; }
        public string DeviceToken { get; set; }
        public bool Send_Push { get; set; }
    }
}
