/*
 * Order review input: order id, integer rating and comment text.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerOrderReviewDto
    {
        public Guid OrderId { get; set; }
        public int Rating { get; set; }
        public string Comment { get; set; }
    }
}
