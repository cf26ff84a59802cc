namespace Solvono.DataObject.DTOs.SuperAdmin.Promotion
{
    /// <summary>
    /// Create input for a kitchen promotion with a code, a date window, a usage quantity and a
    /// minimum basket value.
    /// </summary>
    public class PromotionDto
    {
        public DateTime EndDate { get; set; }
        public DateTime StartDate { get; set; }
        public int PromoQuantity { get; set; }
        public decimal MinBasketValue { get; set; }
        /// <summary>
        /// Is_Percentage sits beside both DiscountPercentage and Discount, and the class keeps both
        /// values whatever the flag says.
        /// </summary>
        public bool Is_Percentage { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal Discount { get; set; }
        public string PromoCode { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string CodeName { get; set; }
        public Guid KitchenId { get; set; }
    }
}
