/*
 * Describes one order line: food item, kitchen, image, price and final total, with the taste,
 * topping and customisation choices as text.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderItemViewModel
    {
        public string Cakereason { get; set; }
        public string CustomizeItems { get; set; }
        public decimal FinalTotal { get; set; }
        public Guid FoodItemId { get; set; }
        public string FoodItemName { get; set; }
        public string Foodvariants { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public Guid KitchenId { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// A string, so it needs parsing before it can enter any arithmetic with Price or
        /// FinalTotal.
        /// </summary>
        public string Qty { get; set; }
        public string Spiciness { get; set; }
        public string Sweetness { get; set; }
        public string Toppings { get; set; }
    }
}
