/*
 * Read model for one deal. It combines the deal's own settings and schedule with the owning
 * kitchen's name and logo, priced food entries, attached products, an old and a new price, and a
 * count of remaining days.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AllDealsViewModel
    {
        /// <summary>
        /// EndDateTime and StartDateTime sit beside From and To; this class does not relate the two
        /// pairs.
        /// </summary>
        public DateTime EndDateTime { get; set; }
        public DateTime StartDateTime { get; set; }
        public string DealImage { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Enum-typed here, where AddDealDto takes DiscountType and ItemAvailability as plain ints.
        /// </summary>
        public DiscountType DiscountType { get; set; }
        public List<AllOrderFoodsViewModel> Foods { get; set; }
        public DateTime From { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public ItemAvailability ItemAvailability { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenLogo { get; set; }
        public string KitchenName { get; set; }
        public string Name { get; set; }
        public decimal NewPrice { get; set; }
        public decimal Price { get; set; }
        public List<DealProductsViewModel> Products { get; set; }
        /// <summary>
        /// Whole days as an int; this class only stores it and does not compute it.
        /// </summary>
        public int RemainingDays { get; set; }
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public DateTime To { get; set; }
    }
}
