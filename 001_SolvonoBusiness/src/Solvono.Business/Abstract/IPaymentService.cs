using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Stripe;

namespace Solvono.Business.Abstract;

public interface IPaymentService
{
    Task HandleWebhookEvent(string json, string signatureHeader, CancellationToken cancellationToken = default);
    /// <summary>
    /// Requests a withdrawal from the Solvono platform wallet to a user's Stripe external account.
    /// </summary>
    /// <param name="userId">The user requesting the withdrawal.</param>
    /// <param name="amountInCents">Amount in cents.</param>
    /// <param name="stripeExternalAccountId">The Stripe external account ID to send funds to.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A response indicating the withdrawal result.</returns>
    Task<ResponseDto<object>> WithdrawFromSolvonoWalletAsync(Guid userId, long amountInCents, string stripeExternalAccountId, CancellationToken cancellationToken);

}
