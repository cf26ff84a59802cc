/*
 * A review comment paired with the name of the customer.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerOrderReviewResponseViewModel
    {
        public string Comment { get; set; }
        public string CustomerName { get; set; }
    }
}
