namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDashboardCountsViewModel
    {
        public string Delivered { get; set; }
        public string Rejected { get; set; }
        public int TotalRequests { get; set; }
    }
}
