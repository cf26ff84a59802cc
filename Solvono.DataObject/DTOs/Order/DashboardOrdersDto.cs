namespace Solvono.DataObject.DTOs.Order
{
    public class DashboardOrdersDto
    {
        public DateTime? EndDate { get; set; }
        public string OrderStatus { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
