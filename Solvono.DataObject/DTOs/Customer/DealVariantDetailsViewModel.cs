/*
 * Pricing detail for one food size variant within a deal: base Amount, a Discount with its
 * DiscountType, GST percentage and variant images. The food and the size variant each appear as
 * both an id and a display name.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class DealVariantDetailsViewModel
    {
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public GlobalEnums.DiscountType DiscountType { get; set; }
        public Guid FoodItemId { get; set; }
        public string FoodName { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public List<VariantDetailsImagesViewModel> Images { get; set; }
        public Guid SizeVariantId { get; set; }
        public string SizeVariantName { get; set; }
    }
}
