/*
 * Holds an id with two decimal percentages, one named for active orders and one for pending
 * orders.
 */
namespace Solvono.DataObject.DTOs.User
{
    public class KitchenRefunViewModel
    {
        public decimal ActiveOrdersPercentage { get; set; }
        public Guid Id { get; set; }
        public decimal PendingOrdersPercentage { get; set; }
    }
}
