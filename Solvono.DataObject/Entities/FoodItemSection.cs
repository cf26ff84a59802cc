/*
 * Groups a food item's options under a titled section, with flags for whether the section is
 * required and whether its options carry a price.
 */
namespace Solvono.DataObject.Entities
{
    public class FoodItemSection
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public FoodItem FoodItem { get; set; }
        public Guid FoodItemId { get; set; }
        public ICollection<FoodItemSectionOption> FoodItemSectionOptions { get; set; }
        public bool HasPrice { get; set; }
        public bool IsRequired { get; set; }
        public string SectionType { get; set; }
        public string Title { get; set; }
    }
}
