/*
 * Reorder payload: one kitchen id and the food lines for it.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class ReOrderViewModel
    {
        public Guid KitchenId { get; set; }
        public List<ReOrderFoodItemViewModel> OrderFoodItems { get; set; }
    }
}
