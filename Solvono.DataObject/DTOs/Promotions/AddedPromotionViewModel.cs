/*
 * Holds the id and promo code of a created promotion.
 */
namespace Solvono.DataObject.DTOs.Promotions
{
    public class AddedPromotionViewModel
    {
        public Guid Id { get; set; }
        public string PromoCode { get; set; }
    }
}
