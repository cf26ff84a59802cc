/*
 * Four integer order counts: cancelled, delivered, rejected and returned.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardOrderCounts
    {
        public int Cancelled { get; set; }
        public int Delivered { get; set; }
        public int Rejected { get; set; }
        public int Returned { get; set; }
    }
}
