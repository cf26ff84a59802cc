/*
 * Pairs a customer identifier with an order identifier and holds nothing else.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class RiderCustomerReviewDto
    {
        public Guid CustomerId { get; set; }
        public Guid OrderId { get; set; }
    }
}
