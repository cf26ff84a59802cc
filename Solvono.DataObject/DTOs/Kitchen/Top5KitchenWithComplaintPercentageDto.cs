namespace Solvono.DataObject.DTOs.Kitchen
{
    public class Top5KitchenWithComplaintPercentageDto
    {
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string Percentage { get; set; }
    }
}
