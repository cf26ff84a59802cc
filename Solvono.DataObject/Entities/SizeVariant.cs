/*
 * Names one size of a food item and stores a decimal Amount for that size.
 */
namespace Solvono.DataObject.Entities
{
    public class SizeVariant
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public FoodItem FoodItem { get; set; }
        public Guid FoodItemId { get; set; }
        public string Name { get; set; }
    }
}
