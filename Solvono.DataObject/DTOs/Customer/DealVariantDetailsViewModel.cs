namespace Solvono.DataObject.DTOs.Customer
{
    public class DealVariantDetailsViewModel
    {
        public decimal Amount { get; set; }
        public int Discount { get; set; }
        public decimal DiscountType { get; set; }
        public Guid FoodItemId { get; set; }
        public string FoodName { get; set; }
        public string GstTaxPercentage { get; set; }
        public List<VariantDetailsImagesViewModel> Images { get; set; }
        public Guid SizeVariantId { get; set; }
        public string SizeVariantName { get; set; }
    }
}
