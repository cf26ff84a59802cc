namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDashboardOrderCounts
    {
        public string Cancelled { get; set; }
        public string Delivered { get; set; }
        public string Rejected { get; set; }
        public string Returned { get; set; }
    }
}
