/*
 * Represents an account: credentials, OTP and refresh-token state, role, status, notification
 * preferences, profile fields and rating, along with the records the user owns or acts on. Those
 * range from kitchens, riders, promotions, taxes and banners to the wallet, payment methods,
 * payment transactions and chats.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class User
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string APIKey { get; set; }
        /// <summary>
        /// BlockCustomers, BlockKitchens and BlockRiders are collections of those entities; Rider
        /// points back at a blocking User through BlockBy and BlockById.
        /// </summary>
        public ICollection<Customer> BlockCustomers { get; set; }
        public ICollection<Kitchen> BlockKitchens { get; set; }
        public ICollection<Rider> BlockRiders { get; set; }
        /// <summary>
        /// CreatedAt defaults to the UTC time at construction, and UpdatedAt has no default.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Currency starts as the string "$" for every new User unless it is overwritten.
        /// </summary>
        public string Currency { get; set; } = "$";
        public string Email { get; set; }
        /// <summary>
        /// EmailOtp and SmsOtp hold the pending codes, and Is_EmailOtpVerified and
        /// Is_SmsOtpVerified record the outcome; OtpTime is nullable, so it can be absent.
        /// </summary>
        public string EmailOtp { get; set; }
        public bool Is_EmailOtpVerified { get; set; }
        public bool Is_FirstTime { get; set; }
        public bool Is_SmsOtpVerified { get; set; }
        public string Name { get; set; }
        public DateTime? OtpTime { get; set; }
        public string Password { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// RefreshTokenExpiryTime is nullable, so a user can have no refresh-token expiry recorded.
        /// </summary>
        public DateTime? RefreshTokenExpiryTime { get; set; }
        public RegistrationPlatform RegistrationPlatform { get; set; }
        public Role Role { get; set; }
        /// <summary>
        /// RoleId is a non-nullable Guid, so every User row carries a role key, which can be
        /// compared with the SolvonoRoles keys.
        /// </summary>
        public Guid RoleId { get; set; }
        public bool Send_Email { get; set; }
        public bool Send_Push { get; set; }
        public bool Send_SMS { get; set; }
        public string SolvonoNumber { get; set; }
        public UserStatus Status { get; set; }
        public string TimeZone { get; set; }
        public DateTime UpdatedAt { get; set; }
        public ICollection<Kitchen> VerifiedKitchens { get; set; }
        public ICollection<Rider> VerifiedRiders { get; set; }
        public ICollection<Tax> Taxes { get; set; }
        public StripeAccount StripeAccount { get; set; }
        public Rider Rider { get; set; }
        public ICollection<PaymentTransaction> PaymentTransactions { get; set; }
        public ICollection<Banner> Banners { get; set; }
        public ICollection<AdminNotification> AdminNotifications { get; set; }
        public ICollection<Promotion> Promotions { get; set; }
        public Wallet Wallet { get; set; }
        public ICollection<PaymentMethod> PaymentMethods { get; set; }
        public ICollection<Kitchen> Kitchens { get; set; }
        public ICollection<KitchenCustomerChat> KitchenCustomerChats { get; set; }
        public ICollection<KitchenRiderChat> KitchenRiderChats { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfileImageKey { get; set; }
        public string ImageUrl { get; set; }
        public double? Rating { get; set; }
        public string SmsOtp { get; set; }
    }
}
