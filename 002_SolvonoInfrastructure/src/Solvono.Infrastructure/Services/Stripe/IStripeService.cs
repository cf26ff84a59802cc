/*
 * Wraps Stripe operations for the app, covering payment method lookup from a token, webhook
 * verification, payment sheets, withdrawal payouts, cancelling and refunding payment intents,
 * creating and checking accounts, charges and connected-account balance reads. It returns
 * Stripe.net types such as Event, Payout, Charge and Balance.
 */
using Solvono.DataObject.DTOs.Stripe;
using Solvono.Shared.Enums;
using Stripe;

namespace Solvono.Infrastructure.Services.Stripe;

public interface IStripeService
{
    Task<string> GetPaymentMethodIdFromToken(string tokenId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the raw JSON body and the signature header, and is synchronous, unlike the other
    /// members.
    /// </summary>
    Event VerifyWebhookEvent(string json, string signatureHeader);
    Task<PaymentSheetCreateResponse> CreatePaymentSheet(string userAppMail, Guid UserId, decimal amount, string currency, GlobalEnums.TransactionType transactionType, Guid? OrderId,  CancellationToken cancellationToken = default);

    Task<Payout> CreateWithdrawPayoutAsync(
        decimal amount,
        string currency,
        string stripeAccountId,
        string StatementDescriptor,
        CancellationToken cancellationToken = default);

    Task CancelPaymentIntentAsync(
        string
        paymentIntentId,
        CancellationToken
        cancellationToken = default);

    Task<string?> RefundPaymentIntentAsync(
        string paymentIntentId,
        decimal refundAmount = 0,
        CancellationToken cancellationToken = default);

    Task<string?> CancelUnpaidTransaction(string paymentIntentId, CancellationToken cancellationToken = default);

    Task<string> CreateStripeAccountIdAsync(string userEmail);
    /// <summary>
    /// Unlike CreateStripeAccountIdAsync, this also takes the user's Guid and may return null.
    /// </summary>
    Task<string?> CreateStripeAccountAsync(Guid userId, string userEmail);
    Task<bool> IsStripeAccountOnboardingCompleteAsync(string stripeAccountId);
    Task<Charge?> MakePaymentAsync(PaymentRequestDto dto);    
    Task<Balance> GetConnectedAccountBalanceAsync(string connectedAccountId);
}
