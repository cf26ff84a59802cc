/*
 * Three whole-number dashboard counters for delivered, rejected and total requests.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDashboardCountsViewModel
    {
        public int Delivered { get; set; }
        public int Rejected { get; set; }
        public int TotalRequests { get; set; }
    }
}
