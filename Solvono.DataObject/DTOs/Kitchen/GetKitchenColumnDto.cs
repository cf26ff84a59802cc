namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetKitchenColumnDto
    {
        public bool Commission { get; set; }
        public bool formattedCreatedAt { get; set; }
        public bool KitchenId { get; set; }
        public bool KitchenName { get; set; }
        public bool OwnerName { get; set; }
        public bool Revenue { get; set; }
        public bool SolvonoNum { get; set; }
        public bool TotalOrders { get; set; }
    }
}
