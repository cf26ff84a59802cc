/*
 * One customisation section of a reorder item, with its type, required and priced flags, and its
 * selectable options.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class ReOrderFoodItemSectionViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string SectionType { get; set; }
        public bool IsRequired { get; set; }
        public bool HasPrice { get; set; }
        public List<ReOrderSectionOptionViewModel> Options { get; set; }
    }
}
