/*
 * Carries the Stripe secret key as a settable setting.
 */
namespace Solvono.Shared.Models.Stripe
{
    public class StripeSettings
    {
        public string SecretKey { get; set; }
    }
}
