/*
 * Kitchen listing row with an order count, ratings broken down by star level, favourite and follow
 * flags, stock and food flags, opening and closing times as UTC strings, and tax fields.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenWithOrderCountDto
    {
        public string Address { get; set; }
        /// <summary>
        /// Kept as strings, not as DateTime or TimeSpan values.
        /// </summary>
        public string ClosesAtUtc { get; set; }
        public DateTime CreatedAt { get; set; }
        public string DietaryOptions { get; set; }
        public bool FreeDelivery { get; set; }
        public bool HasFood { get; set; }
        public bool HasStock { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public int ImageGalleryCount { get; set; }
        public string Info { get; set; }
        public bool IsFavourite { get; set; }
        public bool IsFollowed { get; set; }
        public string KitchenActiveStatus { get; set; }
        /// <summary>
        /// Id and KitchenId are both present and are set independently.
        /// </summary>
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string Logo { get; set; }
        public string LongitudeLatitude { get; set; }
        public decimal MinimumOrderingAmountTry { get; set; }
        public string Name { get; set; }
        public string OpensAtUtc { get; set; }
        public int OrderCount { get; set; }
        public string PhoneNumber { get; set; }
        public string RateCounts { get; set; }
        public int RatedByUsers { get; set; }
        /// <summary>
        /// Rating is a double, separate from the int per-star counts below and the RateCounts
        /// string; nothing here computes one from the others.
        /// </summary>
        public double Rating { get; set; }
        public int RatingFive { get; set; }
        public int RatingFour { get; set; }
        public int RatingOne { get; set; }
        public int RatingThree { get; set; }
        public int RatingTwo { get; set; }
        public string TaxIdentity { get; set; }
        public string TaxOffice { get; set; }
    }
}
