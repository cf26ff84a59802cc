/*
 * Describes a kitchen deal over the food size variants listed in DealFoods, with a decimal
 * discount read alongside DiscountType, a From to To date range, a SheduleFrom to SheduleTo
 * TimeSpan window, an active flag and a free delivery flag.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Deal
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ICollection<DealFood> DealFoods { get; set; }
        public decimal Discount { get; set; }
        public DiscountType DiscountType { get; set; }
        public DateTime From { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public ItemAvailability ItemAvailability { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public DateTime To { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
