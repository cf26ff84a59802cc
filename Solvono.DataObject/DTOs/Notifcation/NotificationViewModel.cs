/*
 * Describes one notification for display, with its read state, deep link, source and type.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class NotificationViewModel
    {
        public DateTime CreatedAt { get; set; }
        public string Deeplink { get; set; }
        public string Details { get; set; }
        public Guid Id { get; set; }
        public bool IsRead { get; set; }
        /// <summary>
        /// Nullable, so a notification can exist without an order.
        /// </summary>
        public Guid? OrderId { get; set; }
        public string Source { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
