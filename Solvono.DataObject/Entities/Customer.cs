/*
 * Represents a customer account tied to one user, with names, phone, image, biography and device
 * token, and acts as the hub for the customer's orders, favourites, addresses, notifications,
 * reviews, likes, replies, complaints and claimed promotions. A second user reference, BlockBy,
 * with a nullable id and a reason string, records a blocking user when one is set.
 */
namespace Solvono.DataObject.Entities
{
    public class Customer
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Biography { get; set; }
        public string DeviceToken { get; set; }
        public string Image { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Defaults to UTC construction time; UpdatedAt below has no default and reads
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public ICollection<Order> Orders { get; set; }
        public ICollection<FavouriteFood> FavouriteFoods { get; set; }
        public ICollection<FavouriteKitchen> FavouriteKitchens { get; set; }
        public ICollection<AppCustomerNotification> AppCustomerNotifications { get; set; }
        public ICollection<CustomerOrderReview> CustomerOrderReviews { get; set; }
        /// <summary>
        /// Two separate review collections whose type names reverse the word order; both point back
        /// to this customer.
        /// </summary>
        public ICollection<CustomerRiderReview> CustomerRiderReviews { get; set; }
        public ICollection<RiderCustomerReview> RiderCustomerReviews { get; set; }
        public ICollection<CustomerReviewToOrder_Like> CustomerReviewToOrder_Likes { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder> ReplyTo_CustomerReviewToOrders { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder_Like> ReplyTo_CustomerReviewToOrder_Likes { get; set; }
        public ICollection<KitchenComplaint> KitchenComplaints { get; set; }
        public ICollection<RiderComplaint> RiderComplaints { get; set; }
        public ICollection<ClaimedPromotions> ClaimedPromotions { get; set; }
        /// <summary>
        /// Nullable id, so a customer with no blocking user carries null here.
        /// </summary>
        public User BlockBy { get; set; }
        public Guid? BlockById { get; set; }
        public ICollection<CustomerAddress> CustomerAddresses { get; set; }
        public string BlockReason { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
    }
}
