/*
 * Section flattened to a single option: the section's own fields plus one OptionTitle and
 * OptionAmount instead of an option list.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class CreateOrderFoodItemSectionViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string SectionType { get; set; }
        public bool IsRequired { get; set; }
        public bool HasPrice { get; set; }
        public string OptionTitle { get; set; }
        public decimal OptionAmount { get; set; }
    }
}
