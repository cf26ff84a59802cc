namespace Solvono.DataObject.DTOs.Stripe
{
    public class CancelRefundDetailsViewModel
    {
        public decimal Amount { get; set; }
        public string Status { get; set; }
    }
}
