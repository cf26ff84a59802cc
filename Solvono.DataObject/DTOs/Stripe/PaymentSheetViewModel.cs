/*
 * The values a client needs to open a Stripe payment sheet for one order: customer, ephemeral key,
 * payment intent, publishable key and order id.
 */
namespace Solvono.DataObject.DTOs.Stripe
{
    public class PaymentSheetViewModel
    {
        public string Customer { get; set; }
        public string EphemeralKey { get; set; }
        public string PaymentIntent { get; set; }
        public string PublishableKey { get; set; }
        public Guid OrderId { get; set; }
    }
}
