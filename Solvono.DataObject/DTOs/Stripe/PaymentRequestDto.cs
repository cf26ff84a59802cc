/*
 * A decimal Amount paired with the UserId it applies to.
 */
namespace Solvono.DataObject.DTOs.Stripe
{
    public class PaymentRequestDto
    {
        public decimal Amount { get; set; }
        public Guid UserId { get; set; }
    }
}
