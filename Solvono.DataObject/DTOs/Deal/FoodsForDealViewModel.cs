/*
 * Food listed for deals, with description, image, GST percentage and its size variants nested as a
 * list.
 */
namespace Solvono.DataObject.DTOs.Deal
{
    public class FoodsForDealViewModel
    {
        public string Description { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public List<DealFoodSizeVariantViewModel> SizeVariants { get; set; }
    }
}
