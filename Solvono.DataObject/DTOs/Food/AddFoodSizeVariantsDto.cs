/*
 * Batch of size variant definitions targeting one food item id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodSizeVariantsDto
    {
        public Guid FoodItemId { get; set; }
        public List<FoodSizeVariantDto> foodSizeVariantDtos { get; set; }
    }
}
