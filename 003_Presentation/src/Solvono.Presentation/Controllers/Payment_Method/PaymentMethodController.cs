/*
 * Binds the payment-method route to the AppUsersPolicy authorization policy and stores the payment
 * method service received through constructor injection in a read-only field.
 */
using Microsoft.AspNetCore.Authorization;

namespace Solvono.Presentation.Controllers.Payment_Method
{
    [Authorize("AppUsersPolicy")]
    [Route("payment-method")]
    [ApiController]
    public class PaymentMethodController : ControllerBase
    {
        private readonly IPaymentMethodService _paymentMethodService;

        #region Constructor
        public PaymentMethodController(IPaymentMethodService paymentMethodService)
        {
            _paymentMethodService = paymentMethodService;
        }
        #endregion
    }

}
