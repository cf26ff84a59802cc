/*
 * Same shape as PaymentRequestDto: a decimal Amount and a UserId.
 */
namespace Solvono.DataObject.DTOs.Stripe
{
    public class PaymentWithdrawlRequestDto
    {
        public decimal Amount { get; set; }
        public Guid UserId { get; set; }
    }
}
