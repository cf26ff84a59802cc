/*
 * Stores one image path for a kitchen, with a UTC creation time set at construction.
 */
namespace Solvono.DataObject.Entities
{
    public class KitchenImage
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public string Path { get; set; }
    }
}
