/*
 * Batch of section definitions targeting one food item id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodItemSectionsDto
    {
        public Guid FoodItemId { get; set; }
        public List<FoodItemSectionDto> foodItemSectionDtos { get; set; }
    }
}
