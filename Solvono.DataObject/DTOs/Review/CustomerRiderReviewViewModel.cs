/*
 * Describes a rider to review on a customer's order, with order details, rider contact and rating.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class CustomerRiderReviewViewModel
    {
        public string Image { get; set; }
        public string KitchenName { get; set; }
        public string OrderNum { get; set; }
        public string OrderType { get; set; }
        public decimal Price { get; set; }
        public string RiderEmail { get; set; }
        public Guid RiderId { get; set; }
        public string RiderName { get; set; }
        public string RiderNumberString { get; set; }
        /// <summary>
        /// Nullable, so an absent rating can be null, distinct from zero.
        /// </summary>
        public double? Rating { get; set; }
        public int RatedBy { get; set; }
        public Guid Id { get; set; }
    }
}
