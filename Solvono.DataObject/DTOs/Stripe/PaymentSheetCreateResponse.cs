/*
 * String values for opening a payment sheet: Customer, EphemeralKey, the PaymentIntent value with
 * a separate PaymentIntentId, and PublishableKey.
 */
namespace Solvono.DataObject.DTOs.Stripe
{
    public class PaymentSheetCreateResponse
    {
        public string Customer { get; set; }
        public string EphemeralKey { get; set; }
        public string PaymentIntent { get; set; }
        public string PaymentIntentId { get; set; }
        public string PublishableKey { get; set; }
    }
}
