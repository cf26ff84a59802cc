/*
 * Stores one question and answer pair with a user id and a UTC creation time set at construction.
 */
namespace Solvono.DataObject.Entities
{
    public class FAQ
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Question { get; set; }
        public string Answer { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public Guid UserId { get; set; }
    }
}
