/*
 * Details of one food size variant: name, base Amount, discount with its type, GST percentage,
 * free delivery flag and images. Unlike DealVariantDetailsViewModel, it carries no ids.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class VariantDetailsViewModel
    {
        public string FoodName { get; set; }
        public GlobalEnums.DiscountType DiscountType { get; set; }
        public decimal Discount { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public bool Is_FreeDelivery { get; set; }
        public string SizeVariantName { get; set; }
        public decimal Amount { get; set; }
        public List<VariantDetailsImagesViewModel> Images { get; set; }
    }
}
