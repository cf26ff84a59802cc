/*
 * Describes a kitchen deal: the discount and its type, availability, a free-delivery flag, a date
 * range and a daily time window.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDealWithFoodsViewModel
    {
        public decimal Discount { get; set; }
        public GlobalEnums.DiscountType DiscountType { get; set; }
        public DateTime From { get; set; }
        public Guid Id { get; set; }
        public bool IsFreeDelivery { get; set; }
        public GlobalEnums.ItemAvailability ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SheduleFrom and SheduleTo are TimeSpan times of day, while From and To are full DateTime
        /// values.
        /// </summary>
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public DateTime To { get; set; }
    }
}
