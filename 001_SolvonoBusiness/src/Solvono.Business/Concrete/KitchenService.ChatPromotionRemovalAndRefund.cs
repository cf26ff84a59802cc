/*
 * Holds three kitchen-side operations that report their outcome instead of throwing. Chat deletion
 * runs inside an explicit unit-of-work transaction: it checks the message ids against the customer
 * or rider chat store before deleting, and it rolls back on every early exit or error. Promotion
 * removal acts for the kitchen user identified from the request token and either marks a promotion
 * Deleted or removes it, depending on whether any order used it. The Stripe helper cancels or
 * refunds a payment intent according to its current status and returns a status enum, plus the
 * refunded amount, rather than a ResponseDto.
 */
using AutoMapper;
using Hangfire;
using Hangfire.Server;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using System.Linq.Expressions;
using NetTopologySuite.Geometries;
using Stripe;

namespace Solvono.Business.Concrete
{
    /// <summary>
    /// Service class for handling Kitchen related operations.
    /// </summary>
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// deletes chat messages 
        /// </summary>
        /// <param name="deleteChatMessagesDto"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<ResponseDto<string>> DeleteChatMessagesAsync(DeleteChatMessagesDto deleteChatMessagesDto, CancellationToken cancellationToken)
        {
            // The transaction is opened before validation, so every exit must either roll back or
            // commit. Each early return below calls RollbackAsync first.
            ResponseDto<string> response = new ResponseDto<string>();
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                // Only the Customer and Rider chat modes are handled. Any other value is rejected
                // with 400 before any lookup.
                if (deleteChatMessagesDto.UserType != GlobalEnums.UserChatMode.Customer && deleteChatMessagesDto.UserType != GlobalEnums.UserChatMode.Rider)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Wrong user type provided!";
                    return response;
                }
                
                // A null list is rejected here, while an empty list is passed on to the repository
                // checks unchanged.
                if (deleteChatMessagesDto.MessagesIds == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Please select any chat to delete!";
                    return response;
                }

                if (deleteChatMessagesDto.UserType == GlobalEnums.UserChatMode.Customer)
                {
                    // When the existence check returns false, the request is rejected with 400 and
                    // no message is deleted. The delete only runs after a true result.
                    bool isExists = await _kitchenRepository.CustomerMessagesIdsExistsAsync(deleteChatMessagesDto.MessagesIds, cancellationToken);
                    if (!isExists)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 400;
                        response.Message = "Some chat ids are wrong or doesn't exists";
                        return response;
                    }
                    // deleting chat messages
                    await _kitchenRepository.DeleteCustomersChatMessagesAsync(deleteChatMessagesDto.MessagesIds, cancellationToken);       
                }
                if(deleteChatMessagesDto.UserType == GlobalEnums.UserChatMode.Rider)
                {
                    bool isExists = await _kitchenRepository.RiderMessagesIdsExistsAsync(deleteChatMessagesDto.MessagesIds, cancellationToken);
                    if (!isExists)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 400;
                        response.Message = "Some chat ids are wrong or doesn't exists";
                        return response;
                    }
                    // deleting chat messages
                    await _kitchenRepository.DeleteRidersChatMessagesAsync(deleteChatMessagesDto.MessagesIds, cancellationToken);
                }

                // The response is filled in before saving. If the save or the commit throws, the
                // catch blocks overwrite Status and Message with 408 or 500.
                response.Status = 200;
                response.Data = null;
                response.Message = "Messages deleted successfully.";

                // Saving before committing writes the deletions inside the transaction that
                // CommitAsync then closes.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                return response;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error($"Operation was canceled during DeleteChatMessagesAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during DeleteChatMessagesAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }        

        /// <summary>
        /// Deletes a promotion by its ID after confirming that the promotion exists and meets deletion criteria.
        /// </summary>
        /// <param name="PromotionId">The ID of the promotion to be deleted.</param>
        /// <param name="cancellationToken">The cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>Success or error response indicating the result of the operation.</returns>
        public async Task<ResponseDto<string>> DeletePromotionAsync(Guid PromotionId, CancellationToken cancellationToken = default)
        {
            try
            {
                // The caller's user id from the token scopes the promotion lookup below, so a
                // kitchen user can only remove their own promotions. A value that is not a Guid
                // gives 401.
                string userIdString = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(userIdString, out Guid kitchensuserid))
                {
                    // Log and return unauthorized
                    _logger.Error($"\n\n GetPromotionByIdAsync Invalid GUID! UserId: {kitchensuserid}");
                    return new ResponseDto<string>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized,
                    };
                }

                // Retrieve the promotion
                var promotion = await _promotionRepository.GetPromotionByIdAndKitchnsUserIdAsync(kitchensuserid, PromotionId, cancellationToken);
                // A promotion that does not exist and one that belongs to another kitchen user
                // both give 404.
                if (promotion == null)
                {
                    return new ResponseDto<string>
                    {
                        Status = StatusCodes.Status404NotFound,
                        Message = "Promotion not found."
                    };
                }

                // Check if the promotion is used in any order
                bool isPromoUsed = await _promotionRepository.GetPromoUsedInOrderAsync(PromotionId, cancellationToken);
                // A promotion referenced by any order is kept with its status set to Deleted, so
                // those orders still point to an existing row. An unused promotion is removed by
                // id. Both branches are persisted by the single save that follows, without an
                // explicit transaction.
                if (isPromoUsed)
                {
                    // Update the promotion's status instead of deleting
                    promotion.Status = GlobalEnums.OfferStatus.Deleted;
                    await _promotionRepository.UpdateAsync(promotion, cancellationToken);
                }
                else
                {
                    // Hard delete the promotion
                    await _promotionRepository.DeleteAsync(PromotionId, cancellationToken);
                }


                // Save changes
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status200OK,
                    Message = "Promotion deleted successfully."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeletePromotionAsync.");
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status408RequestTimeout,
                    Message = "Operation timed out"
                };
            }
            catch (Exception ex)
            {
                // Unlike the cancellation path, any other error puts the exception message into
                // the returned Message.
                _logger.Error("DeletePromotionAsync: An error occurred while deleting the promotion: " + ex.Message);
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status500InternalServerError,
                    Message = $"An error occurred while deleting the promotion: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Accepts either a payment intent id or an already loaded PaymentIntent. When both are
        /// given, the object is used and its Id overwrites paymentIntentId. cancelReason is passed
        /// to Stripe as the cancellation reason or the refund reason. If neither input is given,
        /// the method returns Error before any Stripe call.
        /// </summary>
        public async Task<CancelRefundDetailsViewModel> CancelOrRefundPaymentIntentAsync(string paymentIntentId = null, PaymentIntent paymentIntent = null, string cancelReason = "requested_by_customer", CancellationToken cancellationToken = default)
        {
            CancelRefundDetailsViewModel cancelRefundDetails = new CancelRefundDetailsViewModel();
            // Input Validation: Ensure at least one is not null
            if (string.IsNullOrEmpty(paymentIntentId) && paymentIntent == null)
            {
                _logger.Error("Either paymentIntentId or paymentIntent object must be provided.");
                cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.Error;
                return cancelRefundDetails;
            }

            try
            {
                // Retrieve the PaymentIntent if not provided
                paymentIntent ??= await new PaymentIntentService().GetAsync(paymentIntentId, cancellationToken: cancellationToken);
                // The intent is fetched only when no object was passed. Taking the id from the
                // object keeps the log lines and the calls below on the same intent.
                paymentIntentId = paymentIntent.Id; // Ensure paymentIntentId is set from the object

                _logger.Information("Processing cancel or refund for PaymentIntent with ID: " + paymentIntentId + ", Status: " + paymentIntent.Status);

                // The status decides the action: the three states listed first cancel the intent,
                // succeeded issues a refund, and any other status, such as processing or canceled,
                // returns NoActionRequired without a further Stripe call.
                switch (paymentIntent.Status)
                {
                    case "requires_payment_method":
                    case "requires_confirmation":
                    case "requires_capture":
                        // Cancel the payment intent
                        var cancelledIntent = await new PaymentIntentService().CancelAsync(
                            paymentIntentId,
                            new PaymentIntentCancelOptions { CancellationReason = cancelReason },
                            cancellationToken: cancellationToken);

                        _logger.Information("PaymentIntent ID: " + paymentIntentId + " successfully canceled. Status: " + cancelledIntent.Status);
                        cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.Cancelled;
                        return cancelRefundDetails;

                    // The refund options set no Amount, so Stripe refunds the remaining amount of
                    // the payment.
                    case "succeeded":
                        // Issue a refund
                        var refund = await new RefundService().CreateAsync(
                            new RefundCreateOptions
                            {
                                PaymentIntent = paymentIntentId,
                                Reason = cancelReason // Valid options: "requested_by_customer", "duplicate", "fraudulent"
                            },
                            cancellationToken: cancellationToken);

                        _logger.Information($"Refund issued for PaymentIntent ID: {paymentIntentId}. Refund ID: {refund.Id}, Status: {refund.Status}");
                        cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.Refunded;
                        // refund.Amount is a whole number in the currency's smallest unit and is
                        // copied as it is. A refund of 12.50 in a two-decimal currency is
                        // therefore stored as 1250, not 12.50.
                        cancelRefundDetails.Amount = decimal.Parse(refund.Amount.ToString());
                        return cancelRefundDetails;

                    default:
                        _logger.Warning($"PaymentIntent ID: {paymentIntentId} is in status '{paymentIntent.Status}' and does not require cancellation or refund.");
                        cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.NoActionRequired;
                        return cancelRefundDetails;
                }
            }
            catch (StripeException ex)
            {
                // Errors raised by Stripe map to StripeError and any other exception maps to
                // Error. Neither is rethrown, so callers must inspect Status to learn the outcome.
                _logger.Error("Stripe error while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + ex.StripeError?.Message);
                cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.StripeError;
                return cancelRefundDetails;
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while processing PaymentIntent ID: " + paymentIntentId + ". Error: " + ex.Message);
                cancelRefundDetails.Status = GlobalEnums.PaymentIntentOperationStatus.Error;
                return cancelRefundDetails;
            }
        }
    }
}
