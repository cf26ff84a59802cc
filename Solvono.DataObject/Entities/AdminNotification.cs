/*
 * Records a notification addressed to one user, with title, details, type, push status, int status
 * and an optional reference id.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class AdminNotification
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// No default here, so it reads DateTime.MinValue until set; ReadAt below is nullable and
        /// stays null until set.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public string Details { get; set; }
        public NotificationPushStatus Push { get; set; }
        public DateTime? ReadAt { get; set; }
        public Guid? ReferenceId { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public int Status { get; set; }
    }
}
