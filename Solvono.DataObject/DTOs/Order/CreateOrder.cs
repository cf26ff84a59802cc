/*
 * Requests a new order from one kitchen, with a list of food lines. The address and promo ids are
 * nullable, so either may be omitted.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class CreateOrder
    {
        public Guid KitchenId { get; set; }
        public Guid? CustomerAddressId { get; set; }
        public Guid? PromoId { get; set; }
        public GlobalEnums.OrderDeliverBy DeliverBy { get; set; }
        public string PaymentOption { get; set; }
        public string SpecialInstructions { get; set; }
        public List<CreateOrderFoodItemDto> FoodItems { get; set; }
    }
}
