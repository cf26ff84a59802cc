/*
 * An admin-side promotion row with the same core fields as the app model, plus the owning kitchen
 * and pre-formatted date strings. StartDate and EndDate are nullable here, so a promotion without
 * dates serializes nulls instead of DateTime.MinValue.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Promotions;

namespace Solvono.DataObject.DTOs.SuperAdmin.Promotion
{
    public class PromotionViewModel
    {
        public int ClaimsCount { get; set; }
        public string CodeName { get; set; }
        public string Description { get; set; }
        public decimal Discount { get; set; }
        public DateTime? EndDate { get; set; }
        public string FormattedEndDate { get; set; }
        public string FormattedStartDate { get; set; }
        public PromoForUsers ForUsers { get; set; }
        public Guid Id { get; set; }
        public bool Is_Percentage { get; set; }
        public PromotionKitchenViewModel Kitchen { get; set; }
        public decimal MinBasketValue { get; set; }
        public string PromoCode { get; set; }
        public int PromoQuantity { get; set; }
        public DateTime? StartDate { get; set; }
        public GlobalEnums.OfferStatus Status { get; set; }
    }
}
