/*
 * Defines a named tax percentage created by a user, with an active flag and its creation and
 * update times.
 */
namespace Solvono.DataObject.Entities
{
    public class Tax
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public decimal Percentage { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
