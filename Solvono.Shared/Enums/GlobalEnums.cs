/*
 * Gathers the application's enums as nested types of one static class, used as GlobalEnums.X or
 * through a using static import. Most number their members implicitly from 0, so position fixes
 * each number and the first member is the default. Several add alternative spellings that share an
 * existing member's value, so either name parses to the same number.
 */
namespace Solvono.Shared.Enums
{
    public static class GlobalEnums
    {
        public enum AdminKpiType { Current, Previous }

        public enum AdminNotificationStatus { Unread, Read }

        public enum CardType { Master }

        /// <summary>
        /// Deleted is pinned to 2 and no member is 1, so the value 1 has no name.
        /// </summary>
        public enum ChatDeleteFor { None, Deleted = 2 }

        public enum Complaints_Status { Pending, Resolved }

        public enum DateRangeFilter { Today, CurrentWeek, CurrentMonth }

        public enum DealStatusType { Ongoing, Upcoming, Expired, Inactive }

        public enum DeliveryType { Delivery, Pickup, Both }

        public enum DiscountType { Percentage }

        public enum EnumWeekFilter { ThisWeek, LastWeek, Last30Days, Last60Days }

        public enum GraphType { Line }

        /// <summary>
        /// No members, so the only value reachable without a cast is 0, which has no name;
        /// Enum.IsDefined returns false for it.
        /// </summary>
        public enum ItemAvailability { }

        public enum NotificationPushStatus
        {
            /// <summary>
            /// Twenty-six members numbered 0 to 25 with no aliases. Sent is 0, so an unassigned
            /// status reads as Sent.
            /// </summary>
            Sent, Delivered, Failed, NotAllowed, EmptyToken, NoDeviceFound, NoDeviceToken, NoDeviceTokenFound, NoPush, NoPushRequired,
            NoToken, No_Device_Token, NotFound, NotSend, NotSubscribed, PushSendingFailed, PushSendingOff, PushSendingSuccess,
            SentSuccessfully, Success, Successful, Ignored, InvalidDeviceToken, DeviceUserNotifcationfalse, Fail_Empty_FCM, General_Notifications_Off
        }

        public enum NotificationType { LogIn }

        public enum OfferStatus { Active, Deleted, Publish }

        public enum CancelledBy { KITCHEN }

        public enum OrderDeliverBy { Kitchen, Solvono, CustomerPickup }

        public enum OrderStatus
        {
            Pending, Accepted, Confirmed, Preparing, Ready, ReadyForPickup, OutForDelivery, OnDelivery, OnWay, PickedUp, Progress,
            Delivered, Completed, Cancelled, Rejected, Returned, Refund, Refunded, PLACED, InQueue, WaitingForPickup,
            RiderInitialRequest, RiderReceivedOrder, RiderCollectingOrder, RiderCollectedOrder, RiderDeliveringOrder, EscalatedDieSupport,
            /// <summary>
            /// These names repeat earlier values: Delieverd and DELIVERED are 11 like Delivered,
            /// CANCELLED is 13, REJECTED is 14, and both pickup spellings are 5. Where names share
            /// a number, ToString returns one of them, not necessarily the one written in code.
            /// </summary>
            Delieverd = Delivered, DELIVERED = Delivered, CANCELLED = Cancelled, REJECTED = Rejected, READY_FOR_PICKUP = ReadyForPickup, Ready_For_Pickup = ReadyForPickup
        }

        public enum OtpType { Email, SMS }

        public enum PaymentIntentOperationStatus { Cancelled, Refunded, Error, Failed, NoActionNeeded, NoActionRequired, NoActionTaken, StripeError, StripeFailed }

        /// <summary>
        /// Numbers equal star counts, from None at 0 to Five at 5, and the upper-case names are
        /// aliases, so ONE and One are both 1.
        /// </summary>
        public enum Rating { None, One, Two, Three, Four, Five, ONE = One, TWO = Two, THREE = Three, FOUR = Four, FIVE = Five }

        public enum RegistrationPlatform { API, App, Apple, Customer, Mobile, MobileApp }

        public enum RiderStatus { Available }

        public enum SearchAll { Name, Email, PhoneNumber, SolvonoNumber, Title, Date, Created, Role, ClientName, KitchenName, TaxName, name = Name, title = Title, roleName = Role }

        /// <summary>
        /// Only 1 and 3 have names, so the default 0 and the value 2 do not.
        /// </summary>
        public enum SignupType { GoogleLogin = 1, AppleSignin = 3 }

        public enum SignupAs { Customer, Kitchen, Rider, customer = Customer, kitchen = Kitchen, rider = Rider }

        public enum Status { Active, Inactive, Deleted, Pending }

        public enum TimePeriodFilter { Day, Week, Month, Year }

        public enum TransactionStatus
        {
            Pending, Processing, Completed, Successful, Failed, Cancelled, Suspended, Unknown, PAID, INTRANSIT,
            PENDING = Pending, FAILED = Failed, CANCELLED = Cancelled, in_transit = INTRANSIT
        }

        public enum TransactionType
        {
            Credit, Order, OrderCompleted, OrderServiceFee, OrderKitchenCommission, OrderDeliverySolvonoCommission, PaymentReceived,
            Payout, PlatformProfit, REFUND, SolvonoDeliveryFees, SolvonoKitchenFees, TopUp, Withdrawal,
            ORDER = Order, TOPUP = TopUp, Withdraw = Withdrawal
        }

        public enum UserChatMode { Customer, Rider, User }

        public enum UserStatus
        {
            Pending, Active, InActive, Approved, UnApproved, Blocked, Deleted, Verified, UnVerified, Invited, Registered, TimedOUT,
            PendingApproval, PendingEmailVerification, PendingInvite, Pending_Activation, Pending_Invitation, InvitationInVerification,
            VerifiedBySuper, UnVerifiedBySuper, VerifiedWithoutActive, NotVerified, All,
            /// <summary>
            /// Inactive, Unverified, UnVerify and Pending_Aprroval alias 2, 8, 8 and 12. Inserting
            /// a member before All (22) renumbers every later one, so any stored numbers would
            /// change meaning.
            /// </summary>
            Inactive = InActive, Unverified = UnVerified, UnVerify = UnVerified, Pending_Aprroval = PendingApproval
        }

        public enum VehicalType { Bike }
    }
}
