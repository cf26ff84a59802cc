/*
 * Holds one line of an order: the food item and size variant it refers to, copies of their names,
 * the unit price, quantity, discount and GST percentage, free-text notes, and the option sections
 * chosen for it.
 */
namespace Solvono.DataObject.Entities
{
    public class OrderFoodItems
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Discount { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Order Order { get; set; }
        public Guid OrderId { get; set; }
        public Guid SizeVariantId { get; set; }
        public decimal UnitPrice { get; set; }
        public ICollection<OrderFoodItemSection> OrderFoodItemSections { get; set; }
        public Guid FoodItemId { get; set; }
        public string FoodItemName { get; set; }
        public int Quantity { get; set; }
        public string SizeVariantName { get; set; }
        public string Notes { get; set; }
    }
}
