namespace Solvono.DataObject.DTOs.User
{
    public class KitchenRefunViewModel
    {
        public string ActiveOrdersPercentage { get; set; }
        public Guid Id { get; set; }
        public string PendingOrdersPercentage { get; set; }
    }
}
