/*
 * One food line of an order: item, size variant, quantity, notes and the chosen section option
 * ids.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CreateOrderFoodItemDto
    {
        public Guid FoodItemId { get; set; }
        public Guid SizeVariantId { get; set; }
        public int Quantity { get; set; }
        public string Notes { get; set; }
        public List<Guid> SectionOptionIds { get; set; }
    }
}
