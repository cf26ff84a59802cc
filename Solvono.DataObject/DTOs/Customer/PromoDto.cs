/*
 * Promo code text paired with one kitchen id.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class PromoDto
    {
        public string PromoCode { get; set; }
        public Guid KitchenId { get; set; }
    }
}
