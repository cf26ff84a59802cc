/*
 * One notification for a kitchen: title, message and description, read flag, channel, image and
 * links, and an optional destination and target, each given by a type and a nullable Id.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenNotificationsViewModel
    {
        public DateTime ModifiedAt { get; set; }
        /// <summary>
        /// Nullable, so a notification can have no destination; TargetId below works the same way.
        /// </summary>
        public Guid? DestinationId { get; set; }
        public string DestinationType { get; set; }
        public string Channel { get; set; }
        public bool HasRead { get; set; }
        public string Url { get; set; }
        public string TargetType { get; set; }
        public Guid? TargetId { get; set; }
        public string TargetUrl { get; set; }
        public string ImageUrl { get; set; }
        public string Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string ManagedBy { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
    }
}
