/*
 * Holds one titled option in a food item section with a decimal Amount attached.
 */
namespace Solvono.DataObject.Entities
{
    public class FoodItemSectionOption
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public FoodItemSection FoodItemSection { get; set; }
        public Guid FoodItemSectionId { get; set; }
        public string Title { get; set; }
    }
}
