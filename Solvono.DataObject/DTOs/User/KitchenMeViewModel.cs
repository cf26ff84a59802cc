/*
 * Gathers a kitchen's profile into one flat view: owner names, contact and address parts,
 * location, delivery and payment options, notification switches, rating figures and wallet
 * balance, plus nested lists of documents, images, timings and reviews and a refund percentages
 * object. The delivery mode comes from the GlobalEnums.DeliveryType enum. Several values appear in
 * more than one form, such as Address beside Address1 and Address2, Latitude and Longitude beside
 * a combined LongitudeLatitude, and Image beside ImagePath, so a change to one form should be
 * checked against the others.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.User
{
    public class KitchenMeViewModel
    {
        public string image_db_id { get; set; }
        public string TypeOfCuisines { get; set; }
        /// <summary>
        /// Held as a string, not a flag, unlike IsAvailable below, which is a bool.
        /// </summary>
        public string AcceptingOrders { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Apartment { get; set; }
        public string APIKey { get; set; }
        public string Banner_URL { get; set; }
        public string Biography { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Whole-number charge and distance; unlike the decimal WalletBalance, these cannot hold
        /// fractional amounts.
        /// </summary>
        public int DeliveryCharges { get; set; }
        public int DeliveryDistance { get; set; }
        public GlobalEnums.DeliveryType DeliveryType { get; set; }
        public string DeviceToken { get; set; }
        public bool DineIn { get; set; }
        public List<KitchenDocumentsViewModel> Documents { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// A DateTime rather than a TimeSpan, so it carries a date part as well as a time.
        /// </summary>
        public DateTime EstimatedPreparationTime { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public bool FreeDelivery { get; set; }
        public bool Has_CashPayment { get; set; }
        public bool Has_OnlinePayment { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string ImagePath { get; set; }
        public List<KitchenImagesViewModel> Images { get; set; }
        public string IncludedNamesOfFoodTypes { get; set; }
        public Guid IncludedNationalId { get; set; }
        public bool IsAvailable { get; set; }
        /// <summary>
        /// Separate from Id above; both are Guids and nothing in this class ties one to the other.
        /// </summary>
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string LastName { get; set; }
        public string Latitude { get; set; }
        public string License { get; set; }
        public string Location { get; set; }
        public string Longitude { get; set; }
        /// <summary>
        /// Both coordinates in one string, kept beside the separate Latitude and Longitude strings;
        /// nothing here keeps the forms in step.
        /// </summary>
        public string LongitudeLatitude { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string PostCode { get; set; }
        public string Profile_URL { get; set; }
        /// <summary>
        /// Rating is a double, while TotalRatingCount below is the int count kept beside it.
        /// </summary>
        public double Rating { get; set; }
        public KitchenRefunViewModel Refunds { get; set; }
        public List<RatingCountViewModel> Reviews { get; set; }
        /// <summary>
        /// Three independent channel flags that may be set in any combination.
        /// </summary>
        public bool Send_Email { get; set; }
        public bool Send_Push { get; set; }
        public bool Send_SMS { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string State { get; set; }
        public int Status { get; set; }
        public string Street { get; set; }
        public string TimeZone { get; set; }
        public List<KitchenTimingsViewModel> timings { get; set; }
        public int TotalRatingCount { get; set; }
        public decimal WalletBalance { get; set; }
        public string ZipCode { get; set; }
    }
}
