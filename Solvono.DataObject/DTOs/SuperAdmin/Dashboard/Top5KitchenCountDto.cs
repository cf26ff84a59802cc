/*
 * Kitchen ranking row that pairs order count, revenue and commission each with a percentage;
 * everything is a double except OrderCount.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class Top5KitchenCountDto
    {
        public double CommissionPercentage { get; set; }
        public double Commission { get; set; }
        public double RevenuePercentage { get; set; }
        public double Revenue { get; set; }
        public double OrderPercentage { get; set; }
        public int OrderCount { get; set; }
        public string KitchenName { get; set; }
        public Guid KitchenId { get; set; }
    }
}
