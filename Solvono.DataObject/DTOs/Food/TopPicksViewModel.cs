/*
 * Top-pick food with price, kitchen id and name, and an integer order count.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class TopPicksViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public int OrdersCount { get; set; }
    }
}
