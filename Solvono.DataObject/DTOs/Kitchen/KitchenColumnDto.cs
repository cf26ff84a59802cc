namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenColumnDto
    {
        public decimal Commission { get; set; }
        public DateTime formattedCreatedAt { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string OwnerName { get; set; }
        public decimal Revenue { get; set; }
        public string SolvonoNum { get; set; }
        public int TotalOrders { get; set; }
    }
}
