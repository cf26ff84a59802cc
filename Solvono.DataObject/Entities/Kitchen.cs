/*
 * Represents a kitchen owned by one user, holding owner names, address parts, coordinates in one
 * string, licence and permit text, delivery type, payment and dine-in options and a language
 * field. It is the hub for the kitchen's categories, images, documents, timings, promotions,
 * orders, favourites, notifications, reviews, likes, replies, complaints and refunds. Two extra
 * user references record a verifying and a blocking user, each with a nullable id, so a kitchen
 * with neither carries nulls.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Kitchen
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Apartment { get; set; }
        /// <summary>
        /// ApprovalReason is separate from VerifiedReason further down; both are free text and
        /// neither is tied to the other here.
        /// </summary>
        public string ApprovalReason { get; set; }
        public string AdditionalNotes { get; set; }
        public string Biography { get; set; }
        public User BlockBy { get; set; }
        public Guid? BlockById { get; set; }
        public string BlockReason { get; set; }
        public ICollection<Category> Categories { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Per-kitchen decimal commission, distinct from the commission values held on Geofence and
        /// DefaultCommissions.
        /// </summary>
        public decimal Commisiion { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Defaults to UTC construction time; UpdatedAt below has no default.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DeliveryType DeliveryType { get; set; }
        public string DeviceToken { get; set; }
        public bool DineIn { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public bool FreeDelivery { get; set; }
        public string Image { get; set; }
        public bool IsAvailable { get; set; }
        public ICollection<KitchenDocuments> KitchenDocuments { get; set; }
        public ICollection<KitchenImage> KitchenImages { get; set; }
        public ICollection<KitchenTiming> KitchenTimings { get; set; }
        public string LastName { get; set; }
        public string License { get; set; }
        /// <summary>
        /// Both coordinates share this one string, so readers split it themselves.
        /// </summary>
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string PostCode { get; set; }
        public ICollection<Promotion> Promotions { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// Nullable, so a kitchen with no verification time carries null here along with
        /// VerifiedById.
        /// </summary>
        public DateTime? VerifiedAt { get; set; }
        public User VerifiedBy { get; set; }
        public Guid? VerifiedById { get; set; }
        public string VerifiedReason { get; set; }
        public ICollection<Order> Orders { get; set; }
        public ICollection<FavouriteKitchen> FavouriteKitchens { get; set; }
        public ICollection<AppKitchenNotification> AppKitchenNotifications { get; set; }
        public ICollection<CustomerOrderReview> CustomerOrderReviews { get; set; }
        public ICollection<CustomerReviewToOrder_Like> CustomerReviewToOrder_Likes { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder> ReplyTo_CustomerReviewToOrders { get; set; }
        public ICollection<ReplyTo_CustomerReviewToOrder_Like> ReplyTo_CustomerReviewToOrder_Likes { get; set; }
        public ICollection<KitchenComplaint> KitchenComplaints { get; set; }
        public ICollection<Refund> Refunds { get; set; }
        public string MiddleName { get; set; }
        public bool Has_OnlinePayment { get; set; }
        public bool Has_CashPayment { get; set; }
        public string Language { get; set; }
    }
}
