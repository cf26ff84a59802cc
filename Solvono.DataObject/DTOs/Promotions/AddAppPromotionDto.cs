/*
 * Requests a new app promotion with code, title, description, audience, dates, discount, quantity
 * and minimum basket value.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Promotions
{
    public class AddAppPromotionDto
    {
        public string CodeName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// An int here, while OrderPromoViewModel and AppPromotion_StatusViewModel hold Discount as
        /// decimal.
        /// </summary>
        public int Discount { get; set; }
        public DateTime EndDate { get; set; }
        public PromoForUsers ForUsers { get; set; }
        public bool Is_Percentage { get; set; }
        public decimal MinBasketValue { get; set; }
        public int PromoQuantity { get; set; }
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
    }
}
