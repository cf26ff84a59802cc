/*
 * Flattens a rider and their account, address, bank, document, vehicle, rating and wallet data
 * into one view model for a detailed rider screen. Some data appears twice in different shapes: a
 * vehicle as flat fields and as the Vehicles list, documents as Documents and RiderDocuments,
 * position as Lat/Lng and as LongitudeLatitude, and ratings as a RatingsDto, an average, a count
 * and a string. The class computes nothing, so whatever fills it keeps these forms consistent.
 */
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderWithDetailsViewModel
    {
        /// <summary>
        /// UserStatus starts at Pending (0), so a Status that is never set reads as Pending, not
        /// Active.
        /// </summary>
        public UserStatus Status { get; set; }
        /// <summary>
        /// AcceptedTrms and PhoneNumberConfirmed are strings, not bools, so their text is whatever
        /// the producer writes.
        /// </summary>
        public string AcceptedTrms { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Apartment { get; set; }
        /// <summary>
        /// AverageRating and CountReviews are filled independently; nothing here derives one from
        /// the other.
        /// </summary>
        public decimal AverageRating { get; set; }
        public string Back { get; set; }
        /// <summary>
        /// Balance is a decimal and Wallet is a string, and this class does not keep them in step.
        /// </summary>
        public decimal Balance { get; set; }
        public string BankName { get; set; }
        public string Biography { get; set; }
        public string BuildingNumber { get; set; }
        public string City { get; set; }
        public int CountReviews { get; set; }
        public string Country { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CustomerId { get; set; }
        public string DeviceToken { get; set; }
        public string District { get; set; }
        public List<RiderDocumentsDetailViewModel> Documents { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public string FreeWaitingMins { get; set; }
        public string Front { get; set; }
        public string Gender { get; set; }
        public bool HasPenalty { get; set; }
        public string IBan { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Info { get; set; }
        public string InsuranceCard { get; set; }
        public bool Is_Online { get; set; }
        public bool IsActivated { get; set; }
        public bool IsApproved { get; set; }
        public bool IsAvailable { get; set; }
        public string IsInsuredBy { get; set; }
        public bool IsRider { get; set; }
        public string LastName { get; set; }
        public string Lat { get; set; }
        public string Level { get; set; }
        public string LicenseNumber { get; set; }
        public string Lng { get; set; }
        public string LongitudeLatitude { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// NationalId and StripeCustomerId are Guids, so an unset one serializes as Guid.Empty
        /// rather than null.
        /// </summary>
        public Guid NationalId { get; set; }
        public string NationalIssuingAuthority { get; set; }
        public string NormalizedEmail { get; set; }
        public string NormalizedUserName { get; set; }
        public string Payment { get; set; }
        /// <summary>
        /// Independent of HasPenalty: a true flag with a zero amount can be represented.
        /// </summary>
        public decimal PenaltyAmount { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumberConfirmed { get; set; }
        public string PlateNumberAr { get; set; }
        public string PlateNumberEn { get; set; }
        public string PostCode { get; set; }
        public string ProfileImage { get; set; }
        public string ProfileImageKey { get; set; }
        public RatingsDto Ratings { get; set; }
        public string RefreshToken { get; set; }
        public string ReviewsRatings { get; set; }
        public List<RiderDocumentViewModel> RiderDocuments { get; set; }
        public bool Send_Email { get; set; }
        public bool Send_Push { get; set; }
        public bool Send_SMS { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public string StreetName { get; set; }
        public Guid StripeCustomerId { get; set; }
        public string Swift { get; set; }
        public string TimeZone { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string vehicalType { get; set; }
        public string VehicalType { get; set; }
        /// <summary>
        /// The single VehicleId, VehicleModel and VehicleNumber sit beside the Vehicles list, and
        /// nothing here ties them to one of its entries.
        /// </summary>
        public Guid VehicleId { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
        public List<RiderVehicleDetailsViewModel> Vehicles { get; set; }
        public string Wallet { get; set; }
    }
}
