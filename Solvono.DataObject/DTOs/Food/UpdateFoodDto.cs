namespace Solvono.DataObject.DTOs.Food
{
    public class UpdateFoodDto
    {
        public Guid CategoryId { get; set; }
        public string Description { get; set; }
        public int Discount { get; set; }
        public decimal DiscountType { get; set; }
        public string GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Images { get; set; }
        public string Ingredients { get; set; }
        public bool Is_FreeDelivery { get; set; }
        public bool Is_OutofStock { get; set; }
        public string ItemAvailability { get; set; }
        public string Keywords { get; set; }
        public string MenuType { get; set; }
        public string Name { get; set; }
    }
}
