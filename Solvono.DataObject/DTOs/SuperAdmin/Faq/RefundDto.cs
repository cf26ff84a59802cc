namespace Solvono.DataObject.DTOs.SuperAdmin.Faq
{
    /// <summary>
    /// The same order figures as GetRefundDto, keyed only by KitchenId.
    /// </summary>
    public class RefundDto
    {
        public decimal PendingOrder { get; set; }
        public decimal ActiveOrders { get; set; }
        public Guid KitchenId { get; set; }
    }
}
