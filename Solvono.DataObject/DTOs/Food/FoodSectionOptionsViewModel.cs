/*
 * Options of one food section, grouped under its section id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodSectionOptionsViewModel
    {
        public Guid FoodSectionId { get; set; }
        public List<FoodItemSectionOptionViewModel> sectionOptions { get; set; }
    }
}
