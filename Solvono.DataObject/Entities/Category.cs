/*
 * Groups food items under a named category with an image, belonging to one kitchen; CreatedAt
 * defaults to UTC construction time while UpdatedAt has no default.
 */
namespace Solvono.DataObject.Entities
{
    public class Category
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public ICollection<FoodItem> FoodItems { get; set; }
        public string Image { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
