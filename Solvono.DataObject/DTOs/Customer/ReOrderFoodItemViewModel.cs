/*
 * Food line prepared for reordering: identity, image, chosen size variant with its Amount,
 * discount settings, GST percentage, quantity, instructions and sections. The using static import
 * lets DiscountType name the shared enum without the GlobalEnums prefix.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class ReOrderFoodItemViewModel
    {
        public Guid FoodItemId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public decimal Discount { get; set; }
        public DiscountType DiscountType { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Guid SizeVariantId { get; set; }
        public string SizeVariantName { get; set; }
        public decimal Amount { get; set; }
        public int Quantity { get; set; }
        public string SpecialInstructions { get; set; }
        public List<ReOrderFoodItemSectionViewModel> Sections { get; set; }
    }
}
