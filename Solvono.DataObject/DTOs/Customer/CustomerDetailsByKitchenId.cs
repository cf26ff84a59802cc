/*
 * Pairs a kitchen id with the count of its customers.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerDetailsByKitchenId
    {
        public int CustomerCount { get; set; }
        public Guid KitchenId { get; set; }
    }
}
