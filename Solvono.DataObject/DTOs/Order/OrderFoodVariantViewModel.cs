/*
 * Links one chosen food variant to an order item, with the variant's name, price and quantity as
 * text.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderFoodVariantViewModel
    {
        public Guid FoodVariantId { get; set; }
        public Guid Id { get; set; }
        public Guid OrderItemId { get; set; }
        public string Qty { get; set; }
        public string VariantName { get; set; }
        public decimal VariantPrice { get; set; }
    }
}
