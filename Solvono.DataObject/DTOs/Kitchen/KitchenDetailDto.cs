/*
 * Detail view of one kitchen. It combines owner and contact data, location, commission, status as
 * a UserStatus enum, its geofence, order and new request counts, and creation and update times
 * given both raw and preformatted.
 */
using Solvono.DataObject.DTOs.Geofence;
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDetailDto
    {
        public string AdditionalNotes { get; set; }
        public string Address { get; set; }
        public string ApprovalReason { get; set; }
        public string Biography { get; set; }
        public string BlockReason { get; set; }
        public string City { get; set; }
        public decimal Commission { get; set; }
        public string Country { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Preformatted string copies of CreatedAt and UpdatedAt; this class does not derive them,
        /// so both forms must be set.
        /// </summary>
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
        public Guid Id { get; set; }
        public GeofenceVM KitchenGeofence { get; set; }
        public string KitchenName { get; set; }
        public string Language { get; set; }
        public string License { get; set; }
        public string LongitudeLatitude { get; set; }
        public int NewRequestCount { get; set; }
        public string OwnerName { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Revenue is a string here, unlike the decimal revenue fields elsewhere.
        /// </summary>
        public string Revenue { get; set; }
        public string SolvonoNum { get; set; }
        public string State { get; set; }
        public GlobalEnums.UserStatus Status { get; set; }
        public int TotalOrders { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
