/*
 * Stores a notification for one kitchen, optionally linked to an order, and adds image, URL,
 * target, destination and channel fields beyond those on the customer and rider notifications.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class AppKitchenNotification
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Set to UTC now at construction, whereas ModifiedAt has no default and reads
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string Details { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public NotificationPushStatus Push { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public bool Is_Read { get; set; }
        public string ImageUrl { get; set; }
        public string TargetUrl { get; set; }
        public Guid? TargetId { get; set; }
        public string TargetType { get; set; }
        public string Url { get; set; }
        public string Channel { get; set; }
        public string DestinationType { get; set; }
        public Guid? DestinationId { get; set; }
        public DateTime ModifiedAt { get; set; }
    }
}
