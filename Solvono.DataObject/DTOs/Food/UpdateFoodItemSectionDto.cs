/*
 * Section update keyed by Id; HasPrice and IsRequired are nullable, and options travel as
 * FoodItemSectionOptionDto items without ids.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class UpdateFoodItemSectionDto
    {
        public List<FoodItemSectionOptionDto> FoodItemSectionOptionDtos { get; set; }
        public bool? HasPrice { get; set; }
        public Guid Id { get; set; }
        public bool? IsRequired { get; set; }
        public string SectionType { get; set; }
        public string Title { get; set; }
    }
}
