/*
 * Carries one deal as customers see it: its name, how and by how much it discounts, availability,
 * a date range plus a daily time window, free delivery, owning kitchen, image and the foods it
 * bundles.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealsViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DiscountType DiscountType { get; set; }
        public decimal Discount { get; set; }
        public ItemAvailability ItemAvailability { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public bool IsFreeDelivery { get; set; }
        public Guid KitchenId { get; set; }
        public string Image { get; set; }
        public List<CustomerSideDealFoodsViewModel> DealFoods { get; set; }
    }
}
