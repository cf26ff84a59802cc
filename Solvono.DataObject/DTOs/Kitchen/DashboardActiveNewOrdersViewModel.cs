/*
 * Two integer counts, of active orders and of new orders.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DashboardActiveNewOrdersViewModel
    {
        public int Active { get; set; }
        public int New { get; set; }
    }
}
