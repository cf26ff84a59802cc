/*
 * Records one option section chosen for an ordered food item, keeping its title, the Guid of the
 * FoodItemSection it came from, and the options picked within it.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderFoodItemSection
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public OrderFoodItems OrderFoodItems { get; set; }
        public Guid OrderFoodItemId { get; set; }
        public ICollection<OrderFoodItemSectionOption> OrderFoodItemSectionOptions { get; set; }
        public string Title { get; set; }
        public Guid FoodItemSectionId { get; set; }
    }
}
