/*
 * Stores one document path for a kitchen, with a UTC creation time set at construction.
 */
namespace Solvono.DataObject.Entities
{
    public class KitchenDocuments
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public string Path { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
