using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AllDealsViewModel
    {
        public DateTime EndDateTime { get; set; }
        public DateTime StartDateTime { get; set; }
        public string DealImage { get; set; }
        public int Discount { get; set; }
        public decimal DiscountType { get; set; }
        public List<AllOrderFoodsViewModel> Foods { get; set; }
        public string From { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public string ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenLogo { get; set; }
        public string KitchenName { get; set; }
        public string Name { get; set; }
        public decimal NewPrice { get; set; }
        public decimal Price { get; set; }
        public List<DealProductsViewModel> Products { get; set; }
        public int RemainingDays { get; set; }
        public string SheduleFrom { get; set; }
        public string SheduleTo { get; set; }
        public string To { get; set; }
    }
}
