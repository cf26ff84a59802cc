/*
 * One previous order line with kitchen, food and size variant ids, quantity and instructions, plus
 * the current availability of the item and of each section.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class PreviousOrderSizeVariantsViewModel
    {
        public Guid KitchenId { get; set; }
        public Guid FoodItemId { get; set; }
        public Guid SizeVariantId { get; set; }
        public int Quantity { get; set; }
        public string SpecialInstructions { get; set; }
        public bool IsAvailableNow { get; set; }
        public List<PrevOrderSectionViewModel> Sections { get; set; }
    }
}
