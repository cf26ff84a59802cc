/*
 * All sections, with their options, belonging to one food item id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionsWithOptionsViewModel
    {
        public Guid FoodItemId { get; set; }
        public List<FoodItemSectionViewModel> foodItemSections { get; set; }
    }
}
