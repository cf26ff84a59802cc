namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDealWithFoodsViewModel
    {
        public int Discount { get; set; }
        public decimal DiscountType { get; set; }
        public string From { get; set; }
        public Guid Id { get; set; }
        public bool IsFreeDelivery { get; set; }
        public string ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        public string SheduleFrom { get; set; }
        public string SheduleTo { get; set; }
        public string To { get; set; }
    }
}
