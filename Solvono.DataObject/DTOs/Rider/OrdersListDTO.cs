/*
 * A flat row for an order list. It holds origin and destination addresses, progress and status as
 * strings, and links the customer, rider and shipping box by Guid.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class OrdersListDTO
    {
        public decimal AdditionalFees { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CustomerId { get; set; }
        public string DestinationAddress { get; set; }
        public Guid Id { get; set; }
        public bool IsRoundTrip { get; set; }
        public string OrderName { get; set; }
        public string OrderProgress { get; set; }
        public string OrderStatus { get; set; }
        public string OriginAddress { get; set; }
        public string ParcelWeight { get; set; }
        public Guid RiderId { get; set; }
        public string ShipBoxImage { get; set; }
        public Guid ShippingBoxId { get; set; }
        public string ShippingCode { get; set; }
        /// <summary>
        /// Holds whole numbers only, unlike the decimal AdditionalFees.
        /// </summary>
        public int TotalAmount { get; set; }
    }
}
