/*
 * Stores a notification for one customer, optionally tied to an order through the nullable
 * OrderId, with title, details, type, push status and a read flag.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class AppCustomerNotification
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public string Details { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public NotificationPushStatus Push { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Stamped with the UTC time at which the object is constructed.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public bool IsRead { get; set; }
    }
}
