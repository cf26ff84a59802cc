/*
 * Describes a rider's current order: customer, store, location text, times, amounts, delivery-mode
 * flags and status text.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class RiderCurrentOrderViewModel
    {
        public string CountryCode { get; set; }
        public string CurrencyCode { get; set; }
        public CustomerOrderCustomerViewModel Customer { get; set; }
        public string CustomerOrderIdentifier { get; set; }
        /// <summary>
        /// CustomerOrderItems, CustomerOrderLocation and StoreLocation are plain strings, while
        /// Customer and Store are typed objects.
        /// </summary>
        public string CustomerOrderItems { get; set; }
        public string CustomerOrderLocation { get; set; }
        public string DeliveryCharge { get; set; }
        public DateTime ExpectedDeliveryTime { get; set; }
        public bool IsAssignedToRider { get; set; }
        public bool IsExternalDelivery { get; set; }
        public bool IsSelfDelivery { get; set; }
        public bool IsSelfPickedUp { get; set; }
        public DateTime OrderConclusionDateTime { get; set; }
        public DateTime OrderDateTime { get; set; }
        public string OrderNumber { get; set; }
        public string OrderStatusType { get; set; }
        public decimal OrderTotalAmount { get; set; }
        public string OrderType { get; set; }
        public string ReasonForArrear { get; set; }
        public string RiderName { get; set; }
        /// <summary>
        /// Unset non-nullable DateTime members default to DateTime.MinValue, so a missing pick-up
        /// or conclusion time shows that value rather than null.
        /// </summary>
        public DateTime SelfPickedUpAt { get; set; }
        public CustomerOrderStoreViewModel Store { get; set; }
        public string StoreLocation { get; set; }
    }
}
