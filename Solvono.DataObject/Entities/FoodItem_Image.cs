/*
 * Stores one image path for a food item, linked by FoodItemId.
 */
namespace Solvono.DataObject.Entities
{
    public class FoodItem_Image
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public FoodItem FoodItem { get; set; }
        public Guid FoodItemId { get; set; }
        public string Path { get; set; }
    }
}
