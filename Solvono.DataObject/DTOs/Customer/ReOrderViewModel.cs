namespace Solvono.DataObject.DTOs.Customer
{
    public class ReOrderViewModel
    {
        public Guid KitchenId { get; set; }
        public string OrderFoodItems { get; set; }
    }
}
