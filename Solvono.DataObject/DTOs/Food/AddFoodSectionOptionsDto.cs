/*
 * Batch of option definitions targeting one food section id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodSectionOptionsDto
    {
        public List<FoodItemSectionOptionDto> foodItemSectionOptionDtos { get; set; }
        public Guid FoodSectionId { get; set; }
    }
}
