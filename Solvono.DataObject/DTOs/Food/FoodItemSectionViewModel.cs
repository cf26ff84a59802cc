/*
 * Stored food section returned with its options, required and priced flags and type string,
 * mirroring FoodItemSectionDto plus an Id.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionViewModel
    {
        public List<FoodItemSectionOptionViewModel> foodItemSectionOptions { get; set; }
        public bool HasPrice { get; set; }
        public Guid Id { get; set; }
        public bool IsRequired { get; set; }
        public string sectionType { get; set; }
        public string Title { get; set; }
    }
}
