/*
 * Promotion offered to customers: code, image, title, description, a Discount with an
 * Is_Percentage flag beside it, and a minimum basket value.
 */
namespace Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto
{
    public class CustomerPromotionViewModel
    {
        public Guid Id { get; set; }
        public string ImageUrl { get; set; }
        public string PromoCode { get; set; }
        public bool Is_Percentage { get; set; }
        public decimal Discount { get; set; }
        public decimal MinBasketValue { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
