/*
 * Section definition for a food item, with required and priced flags, a type string and its
 * options nested.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionDto
    {
        public bool IsRequired { get; set; }
        public bool HasPrice { get; set; }
        public string SectionType { get; set; }
        public string Title { get; set; }
        public List<FoodItemSectionOptionDto> FoodItemSectionOptionDtos { get; set; }
    }
}
