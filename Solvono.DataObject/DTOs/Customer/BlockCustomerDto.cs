/*
 * Request body carrying only the reason text for blocking a customer.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class BlockCustomerDto
    {
        public string BlockReason { get; set; }
    }
}
