/*
 * A flat snapshot of one order for tracking: its identifiers and number, customer, store and rider
 * sub-models, pickup and drop-off places, status and type as strings, and the expected and
 * concluded times.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class TrackOrdersViewModel
    {
        public string CountryCode { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CurrencyCode { get; set; }
        public CustomerOrderCustomerViewModel Customer { get; set; }
        public string CustomerOrderIdentifier { get; set; }
        public string CustomerOrderItems { get; set; }
        public string CustomerOrderLocation { get; set; }
        /// <summary>
        /// DeliveryCharge, Distance, ExpirationTimeInSeconds, MaxRiders and RemainingRiders are all
        /// strings, so readers must parse them; RiderFees alone is a decimal.
        /// </summary>
        public string DeliveryCharge { get; set; }
        public string DeliveryCity { get; set; }
        public string Distance { get; set; }
        public DateTime ExpectedCompletionTime { get; set; }
        public DateTime ExpectedDeliveryTime { get; set; }
        public string ExpirationTimeInSeconds { get; set; }
        public Guid Id { get; set; }
        public bool IsOrderConcluded { get; set; }
        public bool IsSelfPickedUp { get; set; }
        public bool IsStoreRated { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string MaxRiders { get; set; }
        /// <summary>
        /// Not nullable, so an order that is still open carries DateTime.MinValue unless set. Read
        /// IsOrderConcluded before trusting this value.
        /// </summary>
        public DateTime OrderConcludedAt { get; set; }
        public DateTime OrderDateTime { get; set; }
        public int OrderHoldCount { get; set; }
        public string OrderNumber { get; set; }
        public string OrderStatusType { get; set; }
        public string OrderType { get; set; }
        public string PickUpCity { get; set; }
        public string RemainingRiders { get; set; }
        public TrackOrderRiderViewModel Rider { get; set; }
        public decimal RiderFees { get; set; }
        public CustomerOrderStoreViewModel Store { get; set; }
        public string StoreLocation { get; set; }
    }
}
