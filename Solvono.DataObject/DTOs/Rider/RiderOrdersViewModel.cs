/*
 * A full order record seen from the rider side, with decimal money fields, addresses, status text,
 * a customer card, store contact and review data. Status, OrderStatus and OrderProgress are three
 * separate strings, and DeliveryLocation sits beside OriginAddress and DestinationAddress, so
 * setting one does not update another. Customer nests a RiderOrderCustomerViewModel, while
 * UserFullName and UserMobileNumber repeat contact data as flat fields.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderOrdersViewModel
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedAt and OrderDate, so an order with no assignment can hold no
        /// value here.
        /// </summary>
        public DateTime? AssignedAt { get; set; }
        public string BoxType { get; set; }
        public DateTime CreatedAt { get; set; }
        public RiderOrderCustomerViewModel Customer { get; set; }
        public decimal CustomerCharges { get; set; }
        public decimal DeliveryCharges { get; set; }
        public string DeliveryLocation { get; set; }
        public string DestinationAddress { get; set; }
        public Guid Id { get; set; }
        public bool IsReported { get; set; }
        public bool IsRoundTrip { get; set; }
        public DateTime OrderDate { get; set; }
        public string OrderName { get; set; }
        public string OrderProgress { get; set; }
        public double? OrderRating { get; set; }
        public string OrderReview { get; set; }
        public List<string> OrderReviewImages { get; set; }
        public string OrderStatus { get; set; }
        public string OrderType { get; set; }
        public string OriginAddress { get; set; }
        public string ParcelWeight { get; set; }
        /// <summary>
        /// Nullable and separate from IsReported; the class does not link the two.
        /// </summary>
        public DateTime? ReportResolvedAt { get; set; }
        public Guid RiderId { get; set; }
        public string RiderProfileImageKey { get; set; }
        public string ShipBoxImage { get; set; }
        public string ShippingCode { get; set; }
        public string Status { get; set; }
        public string StoreCode { get; set; }
        public string StoreMobile { get; set; }
        public string TrackingCode { get; set; }
        public DateTime TripTime { get; set; }
        public string UserFullName { get; set; }
        public string UserMobileNumber { get; set; }
    }
}
