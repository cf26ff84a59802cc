/*
 * Combines one deal's fields with a nested list of AllDealsViewModel items and a TotalCount. It
 * refers to the kitchen both by KitchenId and through a Kitchen object that carries a time zone.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DealsViewModel
    {
        public DateTime EndDateTime { get; set; }
        /// <summary>
        /// Id plus TimeZone string; the kitchen Id also appears separately as KitchenId below.
        /// </summary>
        public GetIdWithTimeZoneViewModel Kitchen { get; set; }
        public DateTime StartDateTime { get; set; }
        public string ImagePath { get; set; }
        public List<AllDealsViewModel> Deals { get; set; }
        public decimal Discount { get; set; }
        public GlobalEnums.DiscountType DiscountType { get; set; }
        public List<DealFoodsViewModel> Foods { get; set; }
        public DateTime From { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public GlobalEnums.ItemAvailability ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string Name { get; set; }
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public DateTime To { get; set; }
        /// <summary>
        /// An int total kept apart from Deals.Count; nothing here keeps the two in step.
        /// </summary>
        public int TotalCount { get; set; }
    }
}
