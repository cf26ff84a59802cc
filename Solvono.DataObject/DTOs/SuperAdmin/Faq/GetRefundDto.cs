namespace Solvono.DataObject.DTOs.SuperAdmin.Faq
{
    /// <summary>
    /// Per-kitchen row with a name and a profile reference; ActiveOrders and PendingOrder are
    /// decimals, not integer counts.
    /// </summary>
    public class GetRefundDto
    {
        public string KitchenProfile { get; set; }
        public decimal ActiveOrders { get; set; }
        public Guid Id { get; set; }
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
        public decimal PendingOrder { get; set; }
    }
}
