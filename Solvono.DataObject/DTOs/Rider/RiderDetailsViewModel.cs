using Solvono.DataObject.DTOs.Response;

namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDetailsViewModel
    {
        public int AssignedOrders { get; set; }
        public string AverageRating { get; set; }
        public decimal Balance { get; set; }
        public string CountReviews { get; set; }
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
        public string RiderDocuments { get; set; }
        public int TodayCanceledOrders { get; set; }
        public int TodayCompletedOrders { get; set; }
        public Guid UserId { get; set; }
        public string vehicalType { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
    }
}
