/*
 * Describes a rider: name, address, contact and biography, ID images, insurance and permit
 * details, availability and online flags, location and device token. It links to the owning user
 * and to the users who blocked or verified the rider, and holds collections of vehicles,
 * documents, orders, availability logs, notifications, reviews and complaints.
 */
namespace Solvono.DataObject.Entities
{
    public class Rider
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Apartment { get; set; }
        public string Back { get; set; }
        public string Biography { get; set; }
        /// <summary>
        /// BlockBy and VerifiedByRider both point at User through the nullable keys BlockById and
        /// VerifiedById, so a rider need not be blocked or verified by anyone.
        /// </summary>
        public User BlockBy { get; set; }
        public Guid? BlockById { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Only CreatedAt gets a default here, the UTC time at construction; UpdatedAt stays at
        /// DateTime's default until set.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string DeviceToken { get; set; }
        public ICollection<RiderDocuments> Documents { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public string Front { get; set; }
        public string Image { get; set; }
        public string InsuranceCard { get; set; }
        /// <summary>
        /// IsAvailable and Is_Online are two independent flags, and each can change without the
        /// other.
        /// </summary>
        public bool IsAvailable { get; set; }
        public string IsInsuredBy { get; set; }
        public bool Is_Online { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Longitude and latitude are kept together in one string, and its format is not defined in
        /// this class.
        /// </summary>
        public string LongitudeLatitude { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// OrderPickIds holds its order ids in a single string rather than in a collection or as
        /// keys.
        /// </summary>
        public string OrderPickIds { get; set; }
        public string PhoneNumber { get; set; }
        public string PostCode { get; set; }
        public string Shift { get; set; }
        public ICollection<RiderVehicle> RiderVehicles { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public User VerifiedByRider { get; set; }
        public Guid? VerifiedById { get; set; }
        public ICollection<Order> Orders { get; set; }
        public ICollection<RiderAvailabilityLog> RiderAvailabilityLogs { get; set; }
        public ICollection<AppRiderNotification> AppRiderNotifications { get; set; }
        public ICollection<CustomerRiderReview> CustomerRiderReviews { get; set; }
        public ICollection<RiderCustomerReview> RiderCustomerReviews { get; set; }
        public ICollection<RiderComplaint> RiderComplaints { get; set; }
        /// <summary>
        /// PickTime, VerifiedAt and the reason strings are nullable or reference types, so they
        /// stay null until those events occur.
        /// </summary>
        public DateTime? PickTime { get; set; }
        public string ApprovalReason { get; set; }
        public string BlockReason { get; set; }
        public DateTime? VerifiedAt { get; set; }
        public string VerifiedReason { get; set; }
    }
}
