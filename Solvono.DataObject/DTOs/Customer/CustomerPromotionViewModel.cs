namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerPromotionViewModel
    {
        public decimal DiscountPercentage { get; set; }
        public DateTime EndDate { get; set; }
        public string KitchenImageUri { get; set; }
        public string KitchenName { get; set; }
        public string PictureUri { get; set; }
        public string Title { get; set; }
    }
}
