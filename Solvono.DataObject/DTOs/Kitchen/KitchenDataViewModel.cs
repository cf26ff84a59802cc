/*
 * Broad read model of one kitchen. It covers owner names, an address both as flat fields and as a
 * nested KitchenAddressViewModel, documents and images, timings, payment flags, pause and
 * availability state, ratings and reviews, refunds, wallet balance and order amounts.
 */
using Solvono.DataObject.DTOs.User;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDataViewModel
    {
        /// <summary>
        /// AverageRating is a double while Rating below is a decimal; they are separate fields with
        /// nothing tying them together.
        /// </summary>
        public double AverageRating { get; set; }
        public int totalRatingCount { get; set; }
        public string ImgUrl { get; set; }
        /// <summary>
        /// Nested address object; Address1, Address2, City, State and the other flat fields below
        /// hold the same kind of data and are set independently.
        /// </summary>
        public KitchenAddressViewModel Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Apartment { get; set; }
        public string Biography { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Charges and distance are ints here, while the distance-charge DTOs use decimal From, To
        /// and Price.
        /// </summary>
        public int DeliveryCharges { get; set; }
        public int DeliveryDistance { get; set; }
        public string DeliveryType { get; set; }
        public string DeviceToken { get; set; }
        public List<KitchenDocumentsViewModel> Documents { get; set; }
        public DateTime EstimatedPreparationTime { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public string FreeDelivery { get; set; }
        public bool Has_CashPayment { get; set; }
        public bool Has_OnlinePayment { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string ImagePath { get; set; }
        public List<KitchenImagesViewModel> Images { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsPaused { get; set; }
        public string LastName { get; set; }
        public string License { get; set; }
        public string LongitudeLatitude { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string PostCode { get; set; }
        public decimal Rating { get; set; }
        public KitchenRefunViewModel Refunds { get; set; }
        public List<RatingCountViewModel> Reviews { get; set; }
        public int ReviewsCount { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string State { get; set; }
        public int Status { get; set; }
        public string Street { get; set; }
        public List<KitchenTimingsViewModel> timings { get; set; }
        /// <summary>
        /// TodayOrders is a string, while the order amounts beside it are decimals.
        /// </summary>
        public string TodayOrders { get; set; }
        public decimal TodayOrdersAmount { get; set; }
        public decimal WalletBalance { get; set; }
        public decimal WeeklyOrderAmount { get; set; }
    }
}
