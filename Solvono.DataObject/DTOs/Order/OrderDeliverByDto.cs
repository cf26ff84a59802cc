namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDeliverByDto
    {
        public string OrderDeliverBy { get; set; }
        public Guid OrderId { get; set; }
    }
}
