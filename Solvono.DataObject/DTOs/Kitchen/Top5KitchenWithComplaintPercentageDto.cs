/*
 * Carries a kitchen's id and name with its complaint share held both as a double and as text.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class Top5KitchenWithComplaintPercentageDto
    {
        public double ComplaintPercentage { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string Percentage { get; set; }
    }
}
