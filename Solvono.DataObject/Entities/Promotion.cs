/*
 * Defines a promotion created by a user: its code, title, description, picture, start and end
 * dates, minimum basket value, quantity, OfferStatus, who it is for, and the claims made against
 * it.
 */
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Promotion
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string CodeName { get; set; }
        /// <summary>
        /// CreatedAt defaults to the UTC time at construction, unlike StartDate and EndDate, which
        /// must be set explicitly.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public decimal Discount { get; set; }
        /// <summary>
        /// Discount and DiscountPercentage are separate fields, and Is_Percentage is the flag
        /// stored alongside them.
        /// </summary>
        public decimal DiscountPercentage { get; set; }
        public DateTime EndDate { get; set; }
        public Kitchen Kitchen { get; set; }
        /// <summary>
        /// KitchenId is nullable, so a promotion can exist without a kitchen.
        /// </summary>
        public Guid? KitchenId { get; set; }
        public decimal MinBasketValue { get; set; }
        public string PictureUri { get; set; }
        public string PromoCode { get; set; }
        public OfferStatus Status { get; set; }
        public string Title { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public ICollection<ClaimedPromotions> ClaimedPromotions { get; set; }
        public PromoForUsers ForUsers { get; set; }
        public DateTime StartDate { get; set; }
        public string Description { get; set; }
        public bool Is_Percentage { get; set; }
        public int PromoQuantity { get; set; }
    }
}
