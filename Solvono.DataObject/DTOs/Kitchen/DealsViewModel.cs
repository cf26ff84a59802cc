namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DealsViewModel
    {
        public DateTime EndDateTime { get; set; }
        public GetIdWithTimeZoneViewModel Kitchen { get; set; }
        public DateTime StartDateTime { get; set; }
        public string ImagePath { get; set; }
        public List<AllDealsViewModel> Deals { get; set; }
        public int Discount { get; set; }
        public decimal DiscountType { get; set; }
        public List<DealFoodsViewModel> Foods { get; set; }
        public string From { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public string ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string Name { get; set; }
        public string SheduleFrom { get; set; }
        public string SheduleTo { get; set; }
        public string To { get; set; }
        public int TotalCount { get; set; }
    }
}
