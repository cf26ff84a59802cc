namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    /// <summary>
    /// A kitchen with its AverageCookingTime as a whole int; this type does not fix the unit.
    /// </summary>
    public class Top5KitchenWithLowestTimeToPrepareMealCountDto
    {
        public Guid KitchenId { get; set; }
        public int AverageCookingTime { get; set; }
        public string KitchenName { get; set; }
    }
}
