namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetRefundDto
    {
        public string ActiveOrders { get; set; }
        public Guid Id { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        public string PendingOrder { get; set; }
    }
}
