/*
 * Describes one ordered food line with its size, quantity, unit price, tax percentage and chosen
 * sections.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsFoodItemViewModel
    {
        public string FoodItemName { get; set; }
        public IEnumerable<OrderDetailsSectionViewModel> FoodItemSection { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public int Quantity { get; set; }
        public string SizeVariantName { get; set; }
        public decimal UnitPrice { get; set; }
    }
}
