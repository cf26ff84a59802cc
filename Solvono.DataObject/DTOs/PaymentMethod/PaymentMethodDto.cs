/*
 * Carries a payment card's method id, holder name, number and nullable expiry date.
 */
namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class PaymentMethodDto
    {
        public string PaymentMethodId { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
