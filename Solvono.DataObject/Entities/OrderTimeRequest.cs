namespace Solvono.DataObject.Entities
{
    public class OrderTimeRequest
    {
        public Guid Id { get; set; }
        public Order Order { get; set; }
        public Guid OrderId { get; set; }
    }
}
