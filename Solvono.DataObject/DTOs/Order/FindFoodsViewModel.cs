/*
 * Describes one food search hit with its price, image and the kitchen it belongs to.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class FindFoodsViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
    }
}
