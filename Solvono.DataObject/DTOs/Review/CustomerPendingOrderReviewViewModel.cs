/*
 * Describes a customer's order awaiting review, with invoice, date and total, plus the kitchen's
 * image, rating and rater count.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class CustomerPendingOrderReviewViewModel
    {
        public Guid OrderId { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal GrandTotal { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string KitchenImage { get; set; }
        public double Rating { get; set; }
        public int RatedBy { get; set; }
    }
}
