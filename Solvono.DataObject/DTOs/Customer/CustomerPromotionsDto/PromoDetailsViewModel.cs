/*
 * Discount terms of one promotion: Is_Percentage tells whether Discount is a percent or an amount,
 * and a minimum basket value is given.
 */
namespace Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto
{
    public class PromoDetailsViewModel
    {
        public Guid Id { get; set; }
        public bool Is_Percentage { get; set; }
        public decimal Discount { get; set; }
        public decimal MinBasketValue { get; set; }
    }
}
