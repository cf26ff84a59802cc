/*
 * Full record of one kitchen. It spans owner and contact details, an address both as flat fields
 * and as a nested KitchenAddressViewModel, documents, images and timings, social and other
 * external link strings, accounts-payable contact fields, verification data and delivery settings.
 */
using Solvono.DataObject.Entities;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenViewModel
    {
        /// <summary>
        /// FormattedDate is a string set separately from CreatedAt and Date; nothing here derives
        /// it.
        /// </summary>
        public string FormattedDate { get; set; }
        public string AccountPayableContactEmail { get; set; }
        public string AccountPayableContactName { get; set; }
        public string AccountPayableContactNumber { get; set; }
        public string AdditionalNotes { get; set; }
        /// <summary>
        /// Address, Address1 and Address2 sit beside the nested KitchenAddress object, and each is
        /// set on its own.
        /// </summary>
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        /// <summary>
        /// AverageRating and Reviews are ints, so a fractional average cannot be held here.
        /// </summary>
        public int AverageRating { get; set; }
        public string Biography { get; set; }
        public string BlockReason { get; set; }
        public string BusinessType { get; set; }
        public string City { get; set; }
        public decimal Commission { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime Date { get; set; }
        public int DeliveryCharges { get; set; }
        public int DeliveryDistance { get; set; }
        public string DeliveryMethod { get; set; }
        public string DeliveryType { get; set; }
        /// <summary>
        /// Holds entity objects from the Entities namespace directly, not a view model like Images
        /// below.
        /// </summary>
        public List<KitchenDocuments> Documents { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// StartTime and EndTime are full DateTime values, not TimeSpan like the opening times in
        /// Timings.
        /// </summary>
        public DateTime EndTime { get; set; }
        public string Facebook { get; set; }
        public string FirstName { get; set; }
        public string FoodHandlersPermit { get; set; }
        public string HstNumber { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Lower-case image field, separate from ProfileImage, LogoUrl and KitchenPicture below.
        /// </summary>
        public string image { get; set; }
        public List<KitchenImagesViewModel> Images { get; set; }
        public string Instagram { get; set; }
        public KitchenAddressViewModel KitchenAddress { get; set; }
        public string KitchenName { get; set; }
        public FileDownloadViewModel KitchenPicture { get; set; }
        public string KitchenStatus { get; set; }
        public string LastName { get; set; }
        public string License { get; set; }
        /// <summary>
        /// Distinct from License above; the two exist side by side.
        /// </summary>
        public string LiscenseNo { get; set; }
        public string LogoUrl { get; set; }
        public string LongitudeLatitude { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// Held as a string although it names a count of days.
        /// </summary>
        public string NoOfDaysAllowedToOrderBefore { get; set; }
        public string OwnerName { get; set; }
        /// <summary>
        /// PhoneNo and PhoneNumber are separate properties with no link between them.
        /// </summary>
        public string PhoneNo { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfileImage { get; set; }
        public int Reviews { get; set; }
        public string SocialsecurityNumber { get; set; }
        public string SolvonoNumber { get; set; }
        public string SquareLink { get; set; }
        public Guid SquareLocationId { get; set; }
        public DateTime StartTime { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string StripeLink { get; set; }
        public List<KitchenTimingsViewModel> Timings { get; set; }
        public string Twitter { get; set; }
        public DateTime VerifiedAt { get; set; }
        public string VerifiedBy { get; set; }
        public string VerifiedReason { get; set; }
        public string Website { get; set; }
        public Guid XeroAPIClientId { get; set; }
        public string XeroAPIClientSecret { get; set; }
    }
}
