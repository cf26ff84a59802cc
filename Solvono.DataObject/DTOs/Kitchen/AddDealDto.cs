namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddDealDto
    {
        public decimal DiscountType { get; set; }
        public string FoodSizeVariantIds { get; set; }
        public DateTime From { get; set; }
        public string Image { get; set; }
        public string ItemAvailability { get; set; }
        public string Name { get; set; }
        public string To { get; set; }
    }
}
