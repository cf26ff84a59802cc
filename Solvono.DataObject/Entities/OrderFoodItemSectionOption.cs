/*
 * Records one option picked within an ordered item's section, copying its title and unit price and
 * keeping the FoodItemSectionOptionId it was taken from.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderFoodItemSectionOption
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid FoodItemSectionOptionId { get; set; }
        public OrderFoodItemSection OrderFoodItemSection { get; set; }
        public Guid OrderFoodItemSectionId { get; set; }
        public decimal UnitPrice { get; set; }
        public string Title { get; set; }
    }
}
