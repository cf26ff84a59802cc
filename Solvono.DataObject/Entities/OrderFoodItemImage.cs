/*
 * Pairs a food item's Guid with an image path, and has no Id of its own.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderFoodItemImage
    {
        public Guid FoodItemId { get; set; }
        public string Path { get; set; }
    }
}
