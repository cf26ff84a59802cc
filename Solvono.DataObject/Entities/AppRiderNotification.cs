/*
 * Stores a notification for one rider, with an optional order link, title, details, type, push
 * status and read flag.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class AppRiderNotification
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// UTC construction time; the Id default likewise gives each new object a fresh Guid unless
        /// one is assigned.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string Details { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public NotificationPushStatus Push { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public bool IsRead { get; set; }
    }
}
