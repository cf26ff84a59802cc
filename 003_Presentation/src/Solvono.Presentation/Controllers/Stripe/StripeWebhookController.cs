/*
 * Receives webhook POSTs at /webhook and passes the raw body and the Stripe-Signature header to
 * the payment service. It answers 200 once the service returns and 400 if anything throws.
 */
using Solvono.Business.Abstract;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.Stripe
{
    [Route("webhook")]
    [ApiController]
    public class StripeWebhookController : ControllerBase
    {
        private readonly IPaymentService _paymentService;
        private readonly string _webhookSecret;
        private readonly ILogger<StripeWebhookController> _logger;
        private readonly string _endpointSecret;
        private readonly IConfiguration _config;

        public StripeWebhookController(
            IPaymentService paymentService, ILogger<StripeWebhookController> logger, IConfiguration configuration)
        {
            _paymentService = paymentService;
            _logger = logger;
            _endpointSecret = configuration["StripeSettings:WebhookSecret"];
            _config = configuration;
        }

        [HttpPost]
        public async Task<IActionResult> HandleWebhook(CancellationToken cancellationToken)
        {
            try
            {
                // Stripe signs the exact payload, so the body is read as unparsed text instead of
                // being model-bound.
                using var reader = new StreamReader(Request.Body);
                var json = await reader.ReadToEndAsync();
                // A missing header gives an empty value here rather than an exception.
                var signature = Request.Headers["Stripe-Signature"];
                var endpointSecret = _endpointSecret;

                await _paymentService.HandleWebhookEvent(json, signature, cancellationToken);


                return Ok();
            }
            catch (Exception ex)
            {
                // Only the message is logged. The non-2xx reply marks the delivery as failed on
                // Stripe's side.
                _logger.LogError("Error in webhook controller: " + ex.Message);
                return BadRequest("Webhook processing failed.");
            }
        }
    }
}
