/*
 * Receives Stripe webhook events and applies them to the database: successful payment intents mark
 * the matching payment transaction as paid, cancelled intents are cancelled or refunded through
 * Stripe, and payout events move wallet transactions between statuses and adjust wallet balances.
 * A verified event is dispatched by its type string to one private handler per case, and each
 * handler loads its rows through the repositories and saves through the shared unit of work,
 * sometimes inside an explicit database transaction. The same class also cancels or refunds a
 * payment intent on request and withdraws wallet money to an external account by creating a Stripe
 * payout. After a paid order is committed, email and push notifications go to the kitchen and the
 * customer, and their failure never undoes the payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Newtonsoft.Json;
using Serilog;
using Stripe;
using Stripe.Checkout;
using static Solvono.Shared.Enums.GlobalEnums;
using PaymentMethod = Solvono.DataObject.Entities.PaymentMethod;
using Solvono.Shared.Models.Mail;
using Solvono.DataObject.DTOs.Order;

namespace Solvono.Business.Concrete;

/// <summary>
/// Builds on BaseService, which receives the unit of work, mapper, time zone helper, JWT helper and
/// logger from the constructor; _unitOfWork and _logger used below come from there.
/// </summary>
public class PaymentService : BaseService, IPaymentService
{
    /// <summary>
    /// The injected Stripe service is used only to verify webhook signatures; the cancel, refund,
    /// fetch and payout calls further down create Stripe SDK service objects inline instead.
    /// </summary>
    private readonly IStripeService _stripeService;
    private readonly IPaymentTransactionRepository _paymentTransactionRepository;
    private readonly IUserRepository _userRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IFirebaseNotificationService _firebaseNotificationService;
    private readonly IEmailService _emailService;

    /// <summary>
    /// Every dependency comes in through this constructor, and the shared ones are passed straight
    /// on to the base class.
    /// </summary>
    public PaymentService(
        IStripeService stripeService,
        IPaymentTransactionRepository paymentTransactionRepository,
        IUserRepository userRepository,
        ICustomerRepository customerRepository,
        IFirebaseNotificationService firebaseNotificationService,
        IEmailService emailService,
        IUnitOfWork unitOfWork,
        IMapper mapper,
        ITimeZoneHelper timeZoneHelper,
        IJwtToken jwtToken,
        ILogger logger)
        : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _stripeService = stripeService;
        _paymentTransactionRepository = paymentTransactionRepository;
        _userRepository = userRepository;
        _customerRepository = customerRepository;
        _firebaseNotificationService = firebaseNotificationService;
        _emailService = emailService;
    }

    // <summary>
    // Stripe calls your webhook URL with an HTTP POST request whenever one of the events you’re subscribed to happens. The request body contains a JSON-formatted Event object.
    // </summary>
    public async Task HandleWebhookEvent(string json, string signatureHeader, CancellationToken cancellationToken = default)
    {
        // Signature verification sits inside this try as well, so an invalid signature is logged
        // and rethrown like any other error; the caller sees a failure only through exceptions
        // that escape here.
        try
        {
            // Verify webhook signature and construct the event
            var stripeEvent = _stripeService.VerifyWebhookEvent(json, signatureHeader);

            // Handle the event
            switch (stripeEvent.Type)
            {
                // The intent carried in the event is handed straight to
                // CancelOrRefundPaymentIntentAsync, so no extra fetch is made, and the Stripe
                // action it takes depends on the status recorded in that event.
                case "payment_intent.canceled":
                    if (stripeEvent.Data.Object is PaymentIntent cancelledPaymentIntent)
                    {
                        _logger.Information("Payment succeeded: " + cancelledPaymentIntent.Id);
                        var metadata = cancelledPaymentIntent.Metadata;
                        _logger.Information("PaymentIntent Metadata: " + string.Join(", ", metadata.Select(kv => $"{kv.Key}: {kv.Value}")));

                        // This string goes to Stripe as the cancellation reason or as the refund
                        // reason, depending on which action CancelOrRefundPaymentIntentAsync
                        // chooses.
                        var cancelReason = "requested_by_customer";
                        
                        var stripeResponse = await CancelOrRefundPaymentIntentAsync(null, cancelledPaymentIntent, cancelReason, cancellationToken);
						// Each result status has its own branch: the cancelled and refunded
						// branches touch the payment transaction, and the rest only log.
						switch (stripeResponse.Status)
						{
                            case PaymentIntentOperationStatus.Cancelled:
                                _logger.Information($"HandleWebhookEvent: The payment intent was successfully cancelled. PaymentIntentId:  " + cancelledPaymentIntent.Id);                                

                                try
								{
									// The payment transaction is looked up by the intent id alone;
									// if none exists, reading IsPaid throws, and the catch below
									// logs it and returns without rethrowing.
									var paymentTransaction = await _userRepository.GetPaymentIntentTransactionAsync(cancelledPaymentIntent.Id, cancellationToken);
									// The flag is cleared only when the transaction is currently
									// paid; an unpaid one is left as it is.
									if (paymentTransaction.IsPaid == true)
									{
										paymentTransaction.IsPaid = false;
										paymentTransaction.UpdatedAt = DateTime.UtcNow;
										_userRepository.UpdatePaymentTransactionAsync(paymentTransaction);
									}
									// Returning here ends the whole webhook call, so the break
									// after the switch is never reached from this branch.
									return;
								}
								catch (Exception ex)
								{
									_logger.Information(ex, "HandleWebhookEvent: The payment intent was successfully cancelled. PaymentIntentId:  " + cancelledPaymentIntent.Id);
									return;
								}

                            case PaymentIntentOperationStatus.Refunded:
                                _logger.Information($"HandleWebhookEvent: The payment intent was successfully refunded. PaymentIntentId:  " + cancelledPaymentIntent.Id);

								// A refund is recorded only when a transaction exists and is still
								// marked paid; otherwise control falls to the break and nothing is
								// written.
								var paymentTransactionChange = await _userRepository.GetPaymentIntentTransactionAsync(cancelledPaymentIntent.Id, cancellationToken);
								if (paymentTransactionChange is not null)
                                {
                                    if (paymentTransactionChange.IsPaid == true)
                                    {
                                        // Amount holds the refund amount as
                                        // CancelOrRefundPaymentIntentAsync parsed it from Stripe,
                                        // still in the smallest currency unit.
                                        var refundedAmount = stripeResponse.Amount as decimal?;
										// If the conversion throws, refundedAmount keeps the
										// unconverted value, and that value is still stored as
										// RefundAmount below.
										try
										{
											refundedAmount = CurrencyConversionHelper.ConvertFromSmallestUnit(refundedAmount.Value, "$");
										}
										catch (Exception ex)
										{
											_logger.Information(ex, "HandleWebhookEvent:ConvertFromSmallestUnit:  " + cancelledPaymentIntent.Id);
										}

										// Paid is cleared and refunded is set together, so the row
										// shows the payment as reversed rather than simply unpaid.
										paymentTransactionChange.IsPaid = false;
										paymentTransactionChange.IsRefunded = true;
										paymentTransactionChange.RefundAmount = refundedAmount.Value;
                                        paymentTransactionChange.RefundDate = DateTime.UtcNow;
										_userRepository.UpdatePaymentTransactionAsync(paymentTransactionChange);
                                        // Saves the refund fields and then returns, ending the
                                        // webhook call.
                                        await _unitOfWork.SaveChangesAsync();
                                        return;
                                    }                                    
                                }

                                break;
                            case PaymentIntentOperationStatus.NoActionTaken:
                                _logger.Information($"HandleWebhookEvent: No action was necessary for the payment intent. PaymentIntentId:  " + cancelledPaymentIntent.Id);
                                break;

							case PaymentIntentOperationStatus.StripeError:
								_logger.Information($"HandleWebhookEvent: There was an error processing the payment intent with Stripe. PaymentIntentId:  " + cancelledPaymentIntent.Id);
								break;
							default:
                                _logger.Information($"HandleWebhookEvent: The operation failed. PaymentIntentId:  " + cancelledPaymentIntent.Id);
                                break;
                        }
                    }
                    else
                    {
                        _logger.Warning("Event type " + stripeEvent.Type + " data object is not a valid PaymentIntent.");
                    }
                    break;


                // Only a PaymentIntent payload goes to HandlePaymentIntentSucceeded; any other
                // payload is logged as a warning and the event ends normally.
                case "payment_intent.succeeded":
                    if (stripeEvent.Data.Object is PaymentIntent paymentIntent)
                    {
                        _logger.Information("Payment succeeded: " + paymentIntent.Id);
                        var metadata = paymentIntent.Metadata;
                        _logger.Information("PaymentIntent Metadata: " + string.Join(", ", metadata.Select(kv => $"{kv.Key}: {kv.Value}")));

                        await HandlePaymentIntentSucceeded(paymentIntent, cancellationToken);
                    }
                    else
                    {
                        _logger.Warning("Event type " + stripeEvent.Type + " data object is not a valid PaymentIntent.");
                    }
                    break;

                // Completed checkout sessions are only logged; no database state changes for this
                // event type.
                case "checkout.session.completed":
                    if (stripeEvent.Data.Object is Session session)
                    {
                        _logger.Information("Checkout session completed: " + session.Id);
                        var metadata = session.Metadata;
                        _logger.Information("Session Metadata: " + string.Join(", ", metadata.Select(kv => $"{kv.Key}: {kv.Value}")));
                    }
                    else
                    {
                        _logger.Warning("Event type " + stripeEvent.Type + " data object is not a valid Checkout Session.");
                    }
                    break;

                // Failed payment intents are only logged, and the payment transaction keeps
                // whatever state it had.
                case "payment_intent.payment_failed":
                    if (stripeEvent.Data.Object is PaymentIntent failedPaymentIntent)
                    {
                        _logger.Error("Payment failed: " + failedPaymentIntent.Id);
                        var metadata = failedPaymentIntent.Metadata;
                        _logger.Information("Failed PaymentIntent Metadata: " + string.Join(", ", metadata.Select(kv => $"{kv.Key}: {kv.Value}")));
                    }
                    break;

                // Payout-related events (Kitchen Owners and Chefs)
                // When the payout is created, Stripe sends a payout.created event. When Stripe sends the funds to the bank account, itstatus changes to in_transit and Stripe sends a payout.updated event.When Stripe confirms that the funds have been paid out, the status changes to paid and Stripe sends a payout.paid event.
                case "payout.pending":
                    await HandlePayoutPending(stripeEvent, cancellationToken);
                    break;

                case "payout.in_transit":
                    await HandlePayoutInTransit(stripeEvent, cancellationToken);
                    break;


                case "payout.paid":
                    await HandlePayoutPaid(stripeEvent, cancellationToken);
                    break;

                case "payout.canceled":
                    await HandlePayoutCanceled(stripeEvent, cancellationToken);
                    break;


                case "payout.failed":
                    await HandlePayoutFailed(stripeEvent, cancellationToken);
                    break;

                case "payout.reconciliation_completed":
                    await HandlePayoutReconciliationCompleted(stripeEvent, cancellationToken);
                    break;

                // payout.updated is routed again by the payout's own status in
                // HandlePayoutUpdated, so it reaches the same handlers as the specific payout
                // events.
                case "payout.updated":
                    await HandlePayoutUpdated(stripeEvent, cancellationToken);
                    break;

                    // Event types not listed here are logged and acknowledged without error.
                    default:
                        _logger.Information("Unhandled event type: " + stripeEvent.Type);
                        break;
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged before the exception is rethrown, so the caller decides
            // how the failure is answered.
            _logger.Error("Error processing webhook event: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Maps the payout's status string onto the specific handlers. Each handler first compares the
    /// wallet transaction's current status with its target, so an update repeating a status already
    /// applied by an earlier event leaves the row unchanged.
    /// </summary>
    private async Task HandlePayoutUpdated(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutUpdated)
        {
            _logger.Information($"Payout updated: Payout ID: {payoutUpdated.Id}, Status: {payoutUpdated.Status}, Object:{payoutUpdated.Object}");

            switch (payoutUpdated.Status)
            {
                case "pending":
                    await HandlePayoutPending(stripeEvent, cancellationToken);
                    break;
                case "in_transit":
                    await HandlePayoutInTransit(stripeEvent, cancellationToken);
                    break;
                case "paid":
                    await HandlePayoutPaid(stripeEvent, cancellationToken);
                    break;
                case "canceled":
                    await HandlePayoutCanceled(stripeEvent, cancellationToken);
                    break;
                case "failed":
                    await HandlePayoutFailed(stripeEvent, cancellationToken);
                    break;
                // Any other status string is logged only; no wallet transaction or balance is
                // changed.
                default:
                    _logger.Warning("Unhandled payout status for Payout ID: " + payoutUpdated.Id + ". Status: " + payoutUpdated.Status);
                    break;
            }
        }
        else
        {
            _logger.Warning("Payout updated data is not valid.");
        }
    }

    /// <summary>
    /// Marks the wallet transaction for this payout as PAID and subtracts its amount from the
    /// owning wallet, with both writes in one database transaction. For example, a wallet balance
    /// of 100 and a transaction amount of 30 become a balance of 70 and a PAID row.
    /// </summary>
    private async Task HandlePayoutPaid(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutPaid)
        {
            // Log successful payout
            _logger.Information($"Payout paid info:: StripeAccountId/Destination:{payoutPaid.Destination}: Payout Data: Id: {payoutPaid.Id}, Status: {payoutPaid.Status}, Object:{payoutPaid.Object}");
                        

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutPaid.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // This guard keeps a repeated paid event from subtracting the amount a second
                // time, and it also blocks a later reconciliation event, which checks for the same
                // PAID status.
                if (walletTransaction.Status == TransactionStatus.PAID)
                {
                    _logger.Warning("Payout ID: " + payoutPaid.Id + " was already marked as completed. No action taken.");
                    return;
                }

                // The status change and the balance change are saved and committed together, so a
                // failure in either one rolls both back.
                try
                {
                    // Begin a database transaction
                    await _unitOfWork.BeginTransactionAsync(cancellationToken);

                    walletTransaction.Status = TransactionStatus.PAID;
                    walletTransaction.UpdatedAt = DateTime.UtcNow;
                    // The payout object's string form is stored in Description, which replaces
                    // whatever text the row held before.
                    walletTransaction.Description = $"Payout Status Updated: {payoutPaid.Status}, Event Details: {stripeEvent.Data.Object}";
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);

                    // Fetch and update the wallet balance
                    var wallet = await _paymentTransactionRepository.GetWallletAsync(walletTransaction.WalletId);
                    // With no wallet the status change is still committed; only the balance update
                    // is skipped and a warning is logged.
                    if (wallet != null)
                    {
                        wallet.Balance-= walletTransaction.Amount;
                        wallet.UpdatedAt = DateTime.UtcNow;
                        _paymentTransactionRepository.UpdateWalletAsync(wallet);
                        _logger.Information($"Wallet transaction and wallet balance updated for Payout ID: {payoutPaid.Id}. New balance: {wallet.Balance}");
                    }
                    else
                    {
                        _logger.Warning($"No user wallet found for Wallet ID: {walletTransaction.WalletId}");
                    }

                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                    await _unitOfWork.CommitAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    // After the rollback the exception is rethrown, so HandleWebhookEvent logs it
                    // and rethrows as well.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Information(ex, $" payout db transaction exception. HandlePayoutPaid: StripeAccountId/Destination:{payoutPaid.Destination}: Payout Data: Id: {payoutPaid.Id}, Status: {payoutPaid.Status}, Object:{payoutPaid.Object}");
                    throw;
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutPaid.Id);
            }
        }
        else
        {
            _logger.Warning("Payout succeeded data object is not a valid Payout.");
        }
    }

    /// <summary>
    /// Follows the same steps as HandlePayoutPaid, setting PAID and subtracting the amount in one
    /// transaction, but leaves Description unchanged. Because both handlers skip rows already
    /// marked PAID, only whichever of the two runs first for a payout subtracts the amount.
    /// </summary>
    private async Task HandlePayoutReconciliationCompleted(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutReconciliationCompleted)
        {
            _logger.Information($"Payout reconciliation completed: Payout ID: {payoutReconciliationCompleted.Id}, " +
                     $"Status: {payoutReconciliationCompleted.Status}, Reconciled At: {payoutReconciliationCompleted.ArrivalDate}");

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutReconciliationCompleted.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // Returns before a transaction is begun, so there is nothing to roll back on this
                // path.
                if (walletTransaction.Status == TransactionStatus.PAID)
                {
                    _logger.Warning("Payout ID: " + payoutReconciliationCompleted.Id + " has already been processed. No action taken.");
                    return;
                }

                try
                {
                    // Begin a database transaction
                    await _unitOfWork.BeginTransactionAsync(cancellationToken);

                    walletTransaction.Status = TransactionStatus.PAID; // Update to finalized
                    walletTransaction.UpdatedAt = DateTime.UtcNow;
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);

                    // Fetch and update the wallet balance
                    var wallet = await _paymentTransactionRepository.GetWallletAsync(walletTransaction.WalletId);
                    if (wallet != null)
                    {
                        wallet.Balance -= walletTransaction.Amount;
                        wallet.UpdatedAt = DateTime.UtcNow;
                        _paymentTransactionRepository.UpdateWalletAsync(wallet);
                        _logger.Information($"Wallet transaction and wallet balance updated for Payout ID: {payoutReconciliationCompleted.Id}. New balance: {wallet.Balance}");
                    }
                    else
                    {
                        _logger.Warning($"No user wallet found for Wallet ID: {walletTransaction.WalletId}");
                    }

                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                    await _unitOfWork.CommitAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Information(ex, $" Payout DB transaction exception. HandlePayoutReconciliationCompleted: StripeAccountId/Destination:{payoutReconciliationCompleted.Destination}: Payout Data: Id:" +
                        $" {payoutReconciliationCompleted.Id}, Status: {payoutReconciliationCompleted.Status}, Object:{payoutReconciliationCompleted.Object}");
                    throw;
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutReconciliationCompleted.Id);
            }
        }
        else
        {
            _logger.Warning("Payout reconciliation completed data is not a valid Payout.");
        }
    }

    /// <summary>
    /// Sets the wallet transaction to PENDING with a single save and no explicit database
    /// transaction; the wallet balance is not touched.
    /// </summary>
    private async Task HandlePayoutPending(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutPending)
        {
            // Log pending payout
            _logger.Information($"Payout pending info:: StripeAccountId/Destination:{payoutPending.Destination}: Payout Data: Id: {payoutPending.Id}, Status: {payoutPending.Status}, Object:{payoutPending.Object}");
                        

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutPending.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // A row already pending is left as it is, which makes repeated pending events
                // harmless.
                if (walletTransaction.Status == TransactionStatus.PENDING)
                {
                    _logger.Warning("Payout ID: " + payoutPending.Id + " is already marked as pending. No action taken.");
                    return;
                }

                // The entity is changed before the try, but only the save inside it persists those
                // changes.
                walletTransaction.Status = TransactionStatus.PENDING;
                walletTransaction.Description = $"Payout Status Updated: {payoutPending.Status}, Event Details: {stripeEvent.Data.Object}";
                walletTransaction.UpdatedAt = DateTime.UtcNow;

                try
                {
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so the webhook call still completes
                    // normally when this save fails.
                    _logger.Information(ex, $"Payout db transaction exception. HandlePayoutPending: StripeAccountId/Destination:{payoutPending.Destination}: Payout Data: Id: {payoutPending.Id}, Status: {payoutPending.Status}, Object:{payoutPending.Object}");
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutPending.Id);
            }
        }
        else
        {
            _logger.Warning("Payout pending data object is not a valid Payout.");
        }
    }

    /// <summary>
    /// Sets the wallet transaction to INTRANSIT with one save; like the pending handler, a save
    /// failure is logged and not rethrown, and the balance is not touched.
    /// </summary>
    private async Task HandlePayoutInTransit(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutInTransit)
        {
            // Log payout in transit
            _logger.Information($"Payout in transit info:: StripeAccountId/Destination:{payoutInTransit.Destination}: Payout Data: Id: {payoutInTransit.Id}, Status: {payoutInTransit.Status}, Object:{payoutInTransit.Object}");
            

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutInTransit.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // A row already in transit is skipped so that repeated events write nothing.
                if (walletTransaction.Status == TransactionStatus.INTRANSIT)
                {
                    _logger.Warning("Payout ID: " + payoutInTransit.Id + " is already marked as in transit. No action taken.");
                    return;
                }

                walletTransaction.Status = TransactionStatus.INTRANSIT;
                walletTransaction.Description = $"Payout Status Updated: {payoutInTransit.Status}, Event Details: {stripeEvent.Data.Object}";
                walletTransaction.UpdatedAt = DateTime.UtcNow;

                try
                {
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Information(ex, $"Payout db transaction exception. HandlePayoutInTransit: StripeAccountId/Destination:{payoutInTransit.Destination}: Payout Data: Id: {payoutInTransit.Id}, Status: {payoutInTransit.Status}, Object:{payoutInTransit.Object}");
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutInTransit.Id);
            }
        }
        else
        {
            _logger.Warning("Payout in transit data object is not a valid Payout.");
        }
    }

    /// <summary>
    /// Sets the wallet transaction to CANCELLED with one save and leaves the wallet balance as it
    /// is; save errors are logged and swallowed.
    /// </summary>
    private async Task HandlePayoutCanceled(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutCanceled)
        {
            // Log canceled payout
            _logger.Information($"Payout canceled info:: StripeAccountId/Destination:{payoutCanceled.Destination}: Payout Data: Id: {payoutCanceled.Id}, Status: {payoutCanceled.Status}, Object:{payoutCanceled.Object}");

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutCanceled.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // Repeated cancel events stop here without writing.
                if (walletTransaction.Status == TransactionStatus.CANCELLED)
                {
                    _logger.Warning("Payout ID: " + payoutCanceled.Id + " is already marked as canceled. No action taken.");
                    return;
                }

                walletTransaction.Status = TransactionStatus.CANCELLED;
                walletTransaction.Description = $"Payout Status Updated: {payoutCanceled.Status}, Event Details: {stripeEvent.Data.Object}";
                walletTransaction.UpdatedAt = DateTime.UtcNow;

                try
                {
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Information(ex, $"Payout db transaction exception. HandlePayoutCanceled: StripeAccountId/Destination:{payoutCanceled.Destination}: Payout Data: Id: {payoutCanceled.Id}, Status: {payoutCanceled.Status}, Object:{payoutCanceled.Object}");
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutCanceled.Id);
            }
        }
        else
        {
            _logger.Warning("Payout canceled data object is not a valid Payout.");
        }
    }

    /// <summary>
    /// Marks the wallet transaction FAILED and adds its amount back to the wallet, saved together
    /// in one call. For example, a balance of 70 and an amount of 30 become 100. Unlike the
    /// pending, in-transit and cancel handlers, a save error is rethrown.
    /// </summary>
    private async Task HandlePayoutFailed(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is Payout payoutFailed)
        {
            // Log payout failure
            _logger.Information($"Payout failed info:: StripeAccountId/Destination:{payoutFailed.Destination}: Payout Data: Id: {payoutFailed.Id}, Status: {payoutFailed.Status}, Object:{payoutFailed.Object}");
            

            // Retrieve and update the WalletTransaction by PaymentId
            var walletTransaction = await _paymentTransactionRepository.GetWallletTransactionAsync(payoutFailed.Id, cancellationToken);
            if (walletTransaction != null)
            {
                // A second failed event for the same payout stops here, so the amount is added
                // back only once per status change.
                if (walletTransaction.Status == TransactionStatus.FAILED)
                {
                    _logger.Warning("Payout ID: " + payoutFailed.Id + " is already marked as failed. No action taken.");
                    return;
                }

                walletTransaction.Status = TransactionStatus.FAILED;
                walletTransaction.Description = $"Payout Status Updated: {payoutFailed.Status}, Event Details: {stripeEvent.Data.Object}";
                walletTransaction.UpdatedAt = DateTime.UtcNow;

                try
                {
                    _paymentTransactionRepository.UpdateWalletTransactionAsync(walletTransaction);
                    var wallet = await _paymentTransactionRepository.GetWallletAsync(walletTransaction.WalletId);
                    if (wallet != null)
                    {
                        // This reverses the subtraction made by the paid handlers or at
                        // withdrawal, returning the payout amount to the wallet.
                        wallet.Balance += walletTransaction.Amount;
                        wallet.UpdatedAt = DateTime.UtcNow;
                        _paymentTransactionRepository.UpdateWalletAsync(wallet);
                    }
                    // No explicit database transaction is begun here; this one SaveChangesAsync
                    // writes the status and the balance together.
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Information(ex, $"Payout db transaction exception. HandlePayoutFailed: StripeAccountId/Destination:{payoutFailed.Destination}: Payout Data: Id: {payoutFailed.Id}, Status: {payoutFailed.Status}, Object:{payoutFailed.Object}");
                    throw;
                }
            }
            else
            {
                _logger.Warning("No wallet transaction found for Payout ID: " + payoutFailed.Id);
            }
        }
        else
        {
            _logger.Warning("Payout failed data object is not a valid Payout.");
        }
    }

    /// <summary>
    /// Handles the PaymentIntent.Succeeded event.
    /// </summary>
    private async Task HandlePaymentIntentSucceeded(PaymentIntent paymentIntent, CancellationToken cancellationToken)
    {
        // Everything up to the commit runs inside one database transaction, and any exception
        // rolls it back and is rethrown to HandleWebhookEvent.
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            var paymentIntentId = paymentIntent.Id;
            var metadata = paymentIntent.Metadata;

            // Both ids stay Guid.Empty when their metadata keys are missing, and later lookups
            // receive that value.
            Guid OrderId = Guid.Empty;
            Guid UserId = Guid.Empty;

            _logger.Information("Processing payment intent succeeded event. PaymentIntent ID: " + paymentIntentId + ". HandlePaymentIntentSucceeded: PaymentIntent Metadata: " + string.Join(", ", metadata.Select(kv => $"{kv.Key}: {kv.Value}")));

            // Find user_id in metadata
            if (metadata.TryGetValue("user_id", out var userIdValue))
            {
                // Guid.Parse throws on malformed metadata, which ends in the outer catch:
                // rollback, then rethrow.
                UserId = Guid.Parse(userIdValue);
            }
            else
            {
                _logger.Warning("User ID not found in metadata for PaymentIntent: " + paymentIntentId);
            }

            // The transaction starts as a new, unsaved object; for a transactionType that is
            // neither ORDER nor TOPUP it is never replaced, so the null check below does not stop
            // that path.
            PaymentTransaction? paymentTransaction = new PaymentTransaction();

            // When the key is missing, FirstOrDefault on the dictionary returns a default pair
            // whose Value is null, and that null matches neither enum name.
            var typeValue = metadata.FirstOrDefault(md => md.Key == "transactionType").Value;            
            // The metadata value is compared with the enum's name text, so it must match that name
            // exactly, including case.
            if (typeValue == TransactionType.ORDER.ToString())
            {
                // Find order_id in metadata
                if (metadata.TryGetValue("order_id", out var orderIdValue))
                {
                    OrderId = Guid.Parse(orderIdValue);
                }
                else
                {
                    _logger.Warning("Order ID not found in metadata for PaymentIntent: " + paymentIntentId);
                }

                // Order payments are found by both the order id and the intent id.
                paymentTransaction = await _paymentTransactionRepository.GetPaymentTransactionAsync(OrderId, paymentIntentId, cancellationToken);
            }
            else if (typeValue == TransactionType.TOPUP.ToString())
			{
				// Top-ups are found by the intent id alone, because no order id is involved.
				paymentTransaction = await _paymentTransactionRepository.GetPaymentIntentTransactionAsync(paymentIntentId, cancellationToken);

				// An already paid top-up is rolled back and skipped, so a repeated webhook does
				// not credit the wallet twice.
				if (paymentTransaction?.IsPaid == true)
				{
					await _unitOfWork.RollbackAsync(cancellationToken);
					_logger.Warning($"Top-up PaymentIntent ID: {paymentIntentId} was already marked as paid. No action taken.");
					return;
				}

				// Update user wallet balance for top-up
				var wallet = await _userRepository.GetUserWalletAsync(UserId, cancellationToken);
				if (wallet != null)
				{
					// The wallet is credited with the amount Stripe actually received, converted
					// from the smallest unit using the intent's own currency.
					wallet.Balance += CurrencyConversionHelper.ConvertFromSmallestUnit(paymentIntent.AmountReceived, paymentIntent.Currency);
					_userRepository.UpdateWalletAsync(wallet);
					_logger.Information($"User wallet updated with top-up for UserId: {UserId}. New Balance: {wallet.Balance}");
				}
				else
				{
					_logger.Warning($"User wallet not found for UserId: {UserId} during TopUp.");
				}
			}

            // A missing transaction rolls back everything done so far, including a top-up wallet
            // credit, and returns without throwing.
            if (paymentTransaction == null)
            {
                // Rollback transaction if payment transaction not found
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error($"No payment transaction found for Order ID: {OrderId} and PaymentIntent ID: {paymentIntentId}");
                return;
            }

            #region Creating users payment method if not already exists
            //Creating users payment method if not already exists
            try
            {
                // Saving the payment method has its own try, so a failure here is only logged and
                // the payment is still marked paid below.
                var paymentMethodId = paymentIntent.PaymentMethodId;
                _logger.Information($"HandlePaymentIntentSucceeded: reached-paymentmethod portion: paymentMethodId: {paymentIntent.PaymentMethodId}");
                if (!string.IsNullOrEmpty(paymentMethodId))
                {
                    var hasfoundPaymentMethod = await _paymentTransactionRepository.GetPaymentMethodAsync(paymentMethodId, UserId, cancellationToken);
                    _logger.Information($"HandlePaymentIntentSucceeded: reached-paymentmethod portion: hasfoundPaymentMethod: {hasfoundPaymentMethod}");

                    // Any of these three tests meeting its condition means no stored record was
                    // found, and a new one is added for this user and Stripe payment method id.
                    if (hasfoundPaymentMethod == Guid.Empty || hasfoundPaymentMethod.ToString() == "00000000-0000-0000-0000-000000000000" || hasfoundPaymentMethod == null)
                    {
                        _logger.Information($"HandlePaymentIntentSucceeded: reached-paymentmethod portion: creating new payment method");

                        // CardType is always set to Master here, whatever card Stripe actually
                        // charged.
                        var userPaymentMethod = new PaymentMethod
                        {
                            PaymentMethodId = paymentMethodId,
                            UserId = UserId,
                            CardType = CardType.Master
                        };

                        await _paymentTransactionRepository.AddPaymentMethodAsync(userPaymentMethod);

                        _logger.Information($"HandlePaymentIntentSucceeded: reached-paymentmethod portion: created new payment method: {userPaymentMethod.Id}");
                    }
                    else
                    {
                        _logger.Information($"HandlePaymentIntentSucceeded: reached-paymentmethod portion: fount TablePaymentMethodId: {hasfoundPaymentMethod.Value}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "HandlePaymentIntentSucceeded: reached-paymentmethod portion:Exception");
            }
            #endregion


            // Update the payment transaction IsPaid flag
            paymentTransaction.IsPaid = true;
            paymentTransaction.UpdatedAt = DateTime.UtcNow;
            // The paid flag, the wallet credit and the new payment method are all saved and
            // committed together below.
            await _paymentTransactionRepository.UpdateAsync(paymentTransaction, cancellationToken);

			// The commit comes before the notifications, so a notification failure cannot undo the
			// payment.
			await _unitOfWork.SaveChangesAsync(cancellationToken);
			await _unitOfWork.CommitAsync(cancellationToken);

			// Notification errors, including a failed order lookup, are logged as warnings and not
			// rethrown.
			try
			{
				var order = await _customerRepository.GetOrderAsync(OrderId, cancellationToken);
				await SendOrderNotificationsAsync(order, cancellationToken);
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "Notification failed but order was created successfully.");
			}

			_logger.Information($"Payment transaction for Order ID: {OrderId} and PaymentIntent ID: {paymentIntentId} updated successfully as paid.");
        }
        catch (Exception ex)
        {
            // Rollback transaction on exception
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Error handling PaymentIntent succeeded for PaymentIntent ID: " + paymentIntent.Id + ". Error: " + ex.Message);
            // The rethrow makes HandleWebhookEvent log the error and rethrow it as well.
            throw;
        }
    }
    /// <summary>
    /// Cancels or refunds a payment intent based on its status.
    /// </summary>
    public async Task<CancelRefundDetailsViewModel> CancelOrRefundPaymentIntentAsync(string? paymentIntentId = null, PaymentIntent? paymentIntent = null, string cancelReason = "requested_by_customer", CancellationToken cancellationToken = default)
    {
        // Returns a status and, for refunds only, the refunded amount. Either an id or an intent
        // object is required; when only the id is given, the intent is fetched first.
        CancelRefundDetailsViewModel cancelRefundDetails = new();

        // With neither input there is nothing to act on, so Failed is returned without any Stripe
        // call.
        if (string.IsNullOrEmpty(paymentIntentId) && paymentIntent == null)
        {
            _logger.Error("Either paymentIntentId or paymentIntent object must be provided.");
            cancelRefundDetails.Status = PaymentIntentOperationStatus.Failed;
            return cancelRefundDetails;
        }

        try
        {
            // A passed-in intent is used as it stands, so its status may be older than Stripe's
            // current one; an id alone triggers a fresh fetch.
            if (paymentIntent == null)
            {
                var paymentIntentService = new PaymentIntentService();
                paymentIntent = await paymentIntentService.GetAsync(paymentIntentId, cancellationToken: cancellationToken);
                paymentIntentId = paymentIntent.Id;
            }
            _logger.Information("Processing cancel or refund for PaymentIntent with ID: " + paymentIntentId + ", Status: " + paymentIntent.Status);

            // The intent's status picks the action: cancel if it has not been charged, refund if
            // it succeeded, and nothing otherwise.
            switch (paymentIntent.Status)
            {
                case "requires_payment_method":
                case "requires_confirmation":
                case "requires_capture": // Cancel the PaymentIntent if the status is requires_payment_method, requires_confirmation or requires_capture
                    // Cancelling is possible only while the intent has not been charged, which
                    // these three statuses cover.
                    var paymentIntentService = new PaymentIntentService();
                    var cancelOptions = new PaymentIntentCancelOptions
                    {
                        CancellationReason = cancelReason,
                    };
                    var cancelledPaymentIntent = await paymentIntentService.CancelAsync(paymentIntentId, cancelOptions, cancellationToken: cancellationToken);
                    _logger.Information("PaymentIntent ID: " + paymentIntentId + " successfully canceled. Status: " + cancelledPaymentIntent.Status);
                    cancelRefundDetails.Status = PaymentIntentOperationStatus.Cancelled;
                    return cancelRefundDetails;

                case "succeeded": // Refund the PaymentIntent if the status is succeeded
                    var refundService = new RefundService();
                    // No Amount is set, so Stripe refunds the whole remaining amount of the
                    // intent.
                    var refundOptions = new RefundCreateOptions
                    {
                        PaymentIntent = paymentIntentId,
                        Reason = cancelReason, // Possible values: 'fraudulent', 'requested_by_customer', 'failed_to_process' etc                        
                    };
                    var refund = await refundService.CreateAsync(refundOptions, cancellationToken: cancellationToken);
                    _logger.Information($"Refund issued for PaymentIntent ID: {paymentIntentId}. Refund ID: {refund.Id}, Status: {refund.Status}");
                    cancelRefundDetails.Status = PaymentIntentOperationStatus.Refunded;
                    // Stripe gives the refund amount as a whole number in the smallest unit, and
                    // parsing its text keeps it unchanged: 2599 becomes 2599m, with no conversion
                    // here.
                    cancelRefundDetails.Amount = decimal.Parse(refund.Amount.ToString());
                    return cancelRefundDetails;

                // Any other status, such as canceled or processing, returns NoActionTaken without
                // calling Stripe.
                default:
                    _logger.Warning($"PaymentIntent ID: {paymentIntentId} is in status '{paymentIntent.Status}' and does not require cancellation or refund.");
                    cancelRefundDetails.Status = PaymentIntentOperationStatus.NoActionTaken;
                    return cancelRefundDetails;
            }

        }
        catch (StripeException stripeEx)
        {
            // Stripe API errors are caught first and reported as StripeError; any other exception
            // falls to the next catch and becomes Failed, so this method never throws.
            _logger.Error("Stripe error while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + stripeEx.StripeError?.Message);
            cancelRefundDetails.Status = PaymentIntentOperationStatus.StripeError;
            return cancelRefundDetails;
		}
        catch (Exception ex)
        {
            _logger.Error("An error occurred while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + ex.Message);
            cancelRefundDetails.Status = PaymentIntentOperationStatus.Failed;
            return cancelRefundDetails;
        }
    }
    
    /// <summary>
    /// Makes the same cancel-or-refund decision as CancelOrRefundPaymentIntentAsync but returns
    /// only the status, without a refund amount, and its default reason is failed_to_process.
    /// </summary>
    public async Task<PaymentIntentOperationStatus> CancelOrRefundPaymentIntentAsyncOld(
    string? paymentIntentId = null,
    PaymentIntent paymentIntent = null,
    string cancelReason = "failed_to_process",
    CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(paymentIntentId) && paymentIntent == null)
        {
            _logger.Error("Either paymentIntentId or paymentIntent object must be provided.");
            return PaymentIntentOperationStatus.Failed;
        }

        try
        {
            if (paymentIntent == null)
            {
                var paymentIntentService = new PaymentIntentService();
                paymentIntent = await paymentIntentService.GetAsync(paymentIntentId, cancellationToken: cancellationToken);
                paymentIntentId = paymentIntent.Id;
            }

            _logger.Information(
                "Processing cancel or refund for PaymentIntent with ID: " + paymentIntentId + ", Status: " + paymentIntent.Status);

            switch (paymentIntent.Status)
            {
                case "requires_payment_method":
                case "requires_confirmation":
                case "requires_capture":
                    var paymentIntentService = new PaymentIntentService();
                    var cancelOptions = new PaymentIntentCancelOptions
                    {
                        CancellationReason = cancelReason
                    };

                    var cancelledPaymentIntent =
                        await paymentIntentService.CancelAsync(paymentIntentId, cancelOptions,
                            cancellationToken: cancellationToken);

                    _logger.Information(
                        "PaymentIntent ID: " + paymentIntentId + " successfully canceled. Status: " +
                        cancelledPaymentIntent.Status);

                    return PaymentIntentOperationStatus.Cancelled;

                case "succeeded":
                    var refundService = new RefundService();
                    var refundOptions = new RefundCreateOptions
                    {
                        PaymentIntent = paymentIntentId,
                        Reason = cancelReason
                    };

                    var refund = await refundService.CreateAsync(refundOptions, cancellationToken: cancellationToken);

                    _logger.Information(
                        $"Refund issued for PaymentIntent ID: {paymentIntentId}. Refund ID: {refund.Id}, Status: {refund.Status}");

                    return PaymentIntentOperationStatus.Refunded;

                default:
                    _logger.Warning(
                        $"PaymentIntent ID: {paymentIntentId} is in status '{paymentIntent.Status}' and does not require cancellation or refund.");
                    return PaymentIntentOperationStatus.NoActionTaken;
            }
        }
        catch (StripeException stripeEx)
        {
            _logger.Error(
                "Stripe error while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + stripeEx.StripeError?.Message);
            return PaymentIntentOperationStatus.StripeError;
        }
        catch (Exception ex)
        {
            _logger.Error(
                "An error occurred while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + ex.Message);
            return PaymentIntentOperationStatus.Failed;
        }
    }

    /// <summary>
    /// Deducts a withdrawal from the user's wallet, creates a Stripe payout to the given external
    /// account, and records a wallet transaction, all inside one database transaction. Errors roll
    /// back the database work and come back as a 500 response instead of being thrown.
    /// </summary>
    public async Task<ResponseDto<object>> WithdrawFromSolvonoWalletAsync(Guid userId, long amountInCents, string stripeExternalAccountId, CancellationToken cancellationToken)
    {
        try
        {
            // The transaction is begun before the wallet is read, so the balance check and the
            // deduction share it.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // Retrieve the user's Solvono wallet
            var wallet = await _userRepository.GetUserWalletAsync(userId, cancellationToken);
            if (wallet == null)
            {
                return new ResponseDto<object>
                {
                    Status = 404,
                    Message = "Wallet not found",
                    Data = null
                };
            }

            // Check if the user has sufficient balance
            var amount = CurrencyConversionHelper.ConvertFromSmallestUnit(amountInCents, "usd");
            // amountInCents is converted to wallet units before the comparison. For example, a
            // balance of 20 with a converted amount of 25 returns 400 here, before any Stripe
            // call.
            if (wallet.Balance < amount)
            {
                return new ResponseDto<object>
                {
                    Status = 400,
                    Message = "Insufficient balance",
                    Data = null
                };
            }

            // Deduct the amount from the Solvono wallet balance
            wallet.Balance -= amount;
            // The balance is lowered before the payout is created; if the payout call throws, the
            // rollback in the catch discards this change.
            _userRepository.UpdateWalletAsync(wallet);

            // The payout is sent the original amountInCents in usd, while the wallet was charged
            // the converted amount.
            var payoutService = new PayoutService();
            var payoutOptions = new PayoutCreateOptions
            {
                Amount = amountInCents,
                Currency = "usd",
                Description = "SolvonoWallet Withdrawal",
                Destination = stripeExternalAccountId,
                Metadata = new Dictionary<string, string> {
                    { "userId", userId.ToString() },
                    { "transactionType", "WalletWithdrawal" }
                }
            };
            // The created payout is not kept, so its id is not copied onto the wallet transaction
            // recorded next.
            await payoutService.CreateAsync(payoutOptions, cancellationToken: cancellationToken);

            // Record the transaction with "Paid" status
            var walletTransaction = new WalletTransaction
            {
                OrderId = Guid.NewGuid(),
                WalletId = wallet.Id,
                Amount = amount,
                TransactionType = TransactionType.REFUND,
                Description = "WidthDrawl from SolvonoWallet Account is Successfully",
                TransactionDate = DateTime.UtcNow,
                Status = TransactionStatus.PAID // Mark as Paid immediately
            };

            // The withdrawal is recorded with type REFUND, status PAID and a newly generated
            // OrderId.
            await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);

            // The save and commit run only after the payout call has returned, so database changes
            // exist only when Stripe accepted the payout.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);

            return new ResponseDto<object>
            {
                Status = 200,
                Message = "Withdrawal initiated successfully",
                Data = null
            };
        }
        catch (StripeException stripeEx)
        {
            // Stripe errors roll back the wallet deduction and return Stripe's message inside a
            // 500 response.
            _logger.Error(stripeEx, "Stripe error during withdrawal");

            // Rollback database transaction on error
            await _unitOfWork.RollbackAsync(cancellationToken);

            return new ResponseDto<object>
            {
                Status = 500,
                Message = "Stripe error: " + stripeEx.Message,
                Data = null
            };
        }
        catch (Exception ex)
        {
            // Other errors roll back the same way, but the response carries only a generic
            // message.
            _logger.Error(ex, "Error during withdrawal");

            // Rollback database transaction on error
            await _unitOfWork.RollbackAsync(cancellationToken);

            return new ResponseDto<object>
            {
                Status = 500,
                Message = "Error initiating withdrawal",
                Data = null
            };
        }
    }


    /// <summary>
    /// Sends new-order email and push messages to the kitchen and to the customer, then stores one
    /// notification row for each. Every send and every row insert has its own try, so one failure
    /// does not stop the others.
    /// </summary>
    private async Task SendOrderNotificationsAsync(Order newOrder, CancellationToken cancellationToken)
	{
		// The customer's user id comes from the customer record; if that record is not found,
		// reading UserId throws here, and the exception goes back to the caller.
		var customerData = await _customerRepository.GetCustomerNotifyDetailsAsync((await _customerRepository.GetByIdAsync(newOrder.CustomerId, tracking: false, cancellationToken: cancellationToken)).UserId, cancellationToken);
		var kitchenData = await _customerRepository.GetKitchenNotifyDetailsAsync(newOrder.KitchenId, cancellationToken);

		// Extract DeviceTokens, ensuring null safety
		var customerDeviceToken = customerData?.DeviceToken ?? string.Empty;
		// A missing profile or token becomes an empty string, which the length checks below treat
		// as no token.
		var kitchenDeviceToken = kitchenData?.DeviceToken ?? string.Empty;

		string orderInvoiceNo = newOrder.InvoiceNo;
		bool notificationsAdded = false;

		// One push status variable serves both parties; the customer branch assigns it on every
		// path, so the kitchen's result is never stored on the customer's row.
		var push = NotificationPushStatus.Ignored;

		// Optional: Add additional data fields
		var data = new Dictionary<string, object>
			{
				{ "Order", new { orderNo = newOrder.InvoiceNo, status = newOrder.Status.ToString() } },
				{ "type", "Order" }
			};

		// Serialize all values in the dictionary to JSON
		Dictionary<string, string> newData = new Dictionary<string, string>();

		// Each value is serialized to JSON text because the push payload takes string values:
		// "type" becomes "\"Order\"" with quotes, and "Order" becomes an object with orderNo and
		// status.
		if (data is not null)
		{
			foreach (var kvp in data)
			{
				string jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(kvp.Value);
				newData.Add(kvp.Key, jsonValue);
			}
		}

		string message;

		// Notify the kitchen if available
		if (kitchenData != null)
		{
			// The kitchen gets a fixed message, while the customer message below includes the
			// invoice number.
			message = "You have a new order";

			// Send email notification
			if (kitchenData.Send_Email)
			{
				try
				{
					var emailModel = new EmailModel(
						kitchenData.Email,
						NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
						message,
						true);

					await _emailService.SendEmail(emailModel, cancellationToken);
				}
				catch (Exception emailEx)
				{
					_logger.Warning(emailEx, "Failed to send email notification to kitchen.");
				}
			}

			// Send push notification if enabled
			if (!kitchenData.Send_Push)
			{
				// With push turned off, nothing is sent and the stored row records Ignored.
				push = NotificationPushStatus.Ignored;
			}
			else if (string.IsNullOrEmpty(kitchenDeviceToken) || kitchenDeviceToken.Length <= 10)
			{
				push = NotificationPushStatus.NotFound;
			}
			else
			{
				try
				{
					await _firebaseNotificationService.SendNotificationAsync(
						kitchenDeviceToken,
						NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
						message,
						newData,
						cancellationToken);

					push = NotificationPushStatus.Sent;
				}
				catch (Exception ex)
				{
					push = NotificationPushStatus.Failed;
					_logger.Error(ex, "Create Order: Notification To Kitchen: send notification failed. DeviceToken: " + kitchenDeviceToken);
				}
			}

			// Save notification to the database
			try
			{
				// The row is stored whatever the push result was, with that result kept in Push.
				var appNotification = new AppKitchenNotification
				{
					Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
					Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
					Details = message,
					OrderId = newOrder.Id,
					KitchenId = newOrder.KitchenId,
					Push = push
				};

				await _customerRepository.AddKitchenNotificationAsync(appNotification, cancellationToken);
				notificationsAdded = true;
			}
			catch (Exception dbEx)
			{
				_logger.Warning(dbEx, "Failed to save kitchen notification to the database.");
			}
		}

		// Notify the customer if available
		if (customerData != null)
		{
			// For example, invoice INV-12 gives "Your order INV-12 has been successfully
			// confirmed".
			message = $"Your order {orderInvoiceNo} has been successfully confirmed";

			// Send email notification
			if (customerData.Send_Email)
			{
				try
				{
					var emailModel = new EmailModel(
						customerData.Email,
						NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
						message,
						true);

					await _emailService.SendEmail(emailModel, cancellationToken);
				}
				catch (Exception emailEx)
				{
					_logger.Warning(emailEx, "Failed to send email notification to customer.");
				}
			}

			// Send push notification if enabled
			if (!customerData.Send_Push)
			{
				push = NotificationPushStatus.Ignored;
			}
			else if (string.IsNullOrEmpty(customerDeviceToken) || customerDeviceToken.Length <= 10)
			{
				push = NotificationPushStatus.NotFound;
			}
			else
			{
				try
				{
					await _firebaseNotificationService.SendNotificationAsync(
						customerDeviceToken,
						NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
						message,
						newData,
						cancellationToken);

					push = NotificationPushStatus.Sent;
				}
				catch (Exception ex)
				{
					push = NotificationPushStatus.Failed;
					_logger.Error(ex, "Create Order: Notification To Customer send notification failed. DeviceToken: " + customerDeviceToken);
				}
			}

			// Save notification to the database
			try
			{
				var appNotification = new AppCustomerNotification
				{
					Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
					Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
					Details = message,
					OrderId = newOrder.Id,
					CustomerId = newOrder.CustomerId,
					Push = push
				};

				// Setting notificationsAdded after each successful add makes sure the single save
				// below runs only when at least one row was added.
				await _customerRepository.AddCustomerNotificationAsync(appNotification, cancellationToken);
				notificationsAdded = true;
			}
			catch (Exception dbEx)
			{
				_logger.Warning(dbEx, "Failed to save customer notification to the database.");
			}
		}


		// Save notification to the database
		if (notificationsAdded)
		{
			try
			{
				// One save writes both notification rows, and a failure is only logged, because
				// the payment itself was committed earlier.
				await _customerRepository.SaveChangesAsync(cancellationToken);
			}
			catch (Exception dbEx)
			{
				_logger.Warning(dbEx, "Failed to save notifications to the database.");
			}
		}
	}

}
