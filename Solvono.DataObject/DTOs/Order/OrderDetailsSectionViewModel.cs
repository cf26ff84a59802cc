/*
 * Holds a section title with the options chosen under it.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsSectionViewModel
    {
        public IEnumerable<OrderDetailsSectionOptionViewModel> FoodItemSectionOptions { get; set; }
        public string Title { get; set; }
    }
}
