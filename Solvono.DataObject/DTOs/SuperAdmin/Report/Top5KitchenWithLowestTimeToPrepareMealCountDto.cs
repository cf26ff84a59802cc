namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    public class Top5KitchenWithLowestTimeToPrepareMealCountDto
    {
        public DateTime AverageCookingTime { get; set; }
        public string KitchenName { get; set; }
    }
}
