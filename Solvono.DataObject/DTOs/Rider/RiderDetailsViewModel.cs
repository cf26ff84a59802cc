/*
 * Gathers a rider's profile, vehicle fields, balance, order counters, ratings and document list
 * into one read model. The counters come in all-time and today pairs for completed and canceled
 * orders. AverageRating and CountReviews sit beside a separate Ratings object, and FullName sits
 * beside FirstName and LastName, so both forms can be filled.
 */
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDetailsViewModel
    {
        /// <summary>
        /// UserStatus resolves through the using static import of GlobalEnums, while vehicalType
        /// below names its enum with the GlobalEnums qualifier.
        /// </summary>
        public UserStatus Status { get; set; }
        public int AssignedOrders { get; set; }
        public decimal AverageRating { get; set; }
        public decimal Balance { get; set; }
        public int CountReviews { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public Guid Id { get; set; }
        public string IntroductionScore { get; set; }
        public bool IsActive { get; set; }
        public string LastName { get; set; }
        public string LicenseNumber { get; set; }
        public int NumberOfCanceledOrders { get; set; }
        public int NumberOfCompletedOrders { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfileImageKey { get; set; }
        public RatingsDto Ratings { get; set; }
        public List<RiderDocumentViewModel> RiderDocuments { get; set; }
        public int TodayCanceledOrders { get; set; }
        public int TodayCompletedOrders { get; set; }
        public Guid UserId { get; set; }
        public GlobalEnums.VehicalType vehicalType { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
    }
}
