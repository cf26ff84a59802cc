/*
 * Holds a promo's terms: audience, date range, discount, a percentage flag and a minimum basket
 * value.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderPromoViewModel
    {
        public PromoForUsers ForUsers { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Is_Percentage { get; set; }
        public decimal Discount { get; set; }
        public decimal MinBasketValue { get; set; }
    }
}
