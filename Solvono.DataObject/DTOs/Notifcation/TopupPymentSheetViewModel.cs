/*
 * Carries four strings for a payment sheet: customer, ephemeral key, payment intent and
 * publishable key.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class TopupPymentSheetViewModel
    {
        public string Customer { get; set; }
        public string EphemeralKey { get; set; }
        public string PaymentIntent { get; set; }
        public string PublishableKey { get; set; }
    }
}
