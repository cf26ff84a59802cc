/*
 * Reports a promotion's id, discount and percentage flag, quantity, minimum basket value, offer
 * status and claim count.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Promotions
{
    public class AppPromotion_StatusViewModel
    {
        public Guid Id { get; set; }
        public bool Is_Percentage { get; set; }
        public decimal Discount { get; set; }
        public int PromoQuantity { get; set; }
        public decimal MinBasketValue { get; set; }
        public GlobalEnums.OfferStatus Status { get; set; }
        public int ClaimsCount { get; set; }
    }
}
