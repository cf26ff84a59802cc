/*
 * Describes a banner with title, description, image and file name, linked to a user, optionally
 * tied to a kitchen through the nullable KitchenId, and bounded by a start and end date.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Banner
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; }
        public string Filename { get; set; }
        public string Image { get; set; }
        public Guid? KitchenId { get; set; }
        /// <summary>
        /// StartDate and EndDate have no defaults, so both read as DateTime.MinValue until set.
        /// </summary>
        public DateTime StartDate { get; set; }
        public Status Status { get; set; }
        public string Title { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public Kitchen Kitchen { get; set; }
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
    }
}
