/*
 * Serves a rider's notification and document lists, document upload, wallet top-up, Stripe account
 * linking and wallet withdrawal. Every method first parses the caller's user id from
 * _jwtToken.ExtractUserId and returns 401 if it is not a GUID. Every method maps
 * OperationCanceledException to 408 and other exceptions to 500, returning a ResponseDto with
 * Status and Message instead of throwing. The two list methods build a filter expression and a
 * newest-first sort, hand them to a repository with a fresh PaginationFilter, and wrap the page in
 * a pagination Response. Writes are staged on repositories and persisted by
 * _unitOfWork.SaveChangesAsync; only the withdrawal also uses an explicit begin, commit and
 * rollback around its Stripe payout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.GeneralHelpers;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.Extensions.Configuration;
using Stripe;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        /// <summary>
        /// Returns one page of the rider's notifications created inside a day range, newest first.
        /// The range is always widened to whole days, and it is moved from the user's stored time
        /// zone to UTC when a zone exists.
        /// </summary>
        public async Task<ResponseDto<Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>> GetNotificationsAsync(NotificationDto notificationDto, PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                // A claim that is not a GUID ends the request with 401 before any repository call.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n Rider GetNotificationsAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }

                // If date is empty set it to todays date
                if (notificationDto.StartDate is null || notificationDto.EndDate is null)
                {
                    // This branch runs when either bound is null, so a single supplied date is
                    // dropped and both bounds become today's UTC day, with no time-zone
                    // conversion.
                    var currentDate = DateTime.UtcNow;
                    notificationDto.StartDate = currentDate.Date;
                    // The end is set one tick before the next midnight, so the inclusive <= filter
                    // covers the whole day without reaching the next one: a call at 15:30 UTC
                    // gives 00:00:00 to 23:59:59.9999999 of the same day.
                    notificationDto.EndDate = currentDate.Date.AddDays(1).AddTicks(-1);
                }
                else
                {
                    // The zone is looked up only when the caller supplies both dates.
                    var userTimeZone = await _userRepository.GetUserTimeZoneAsync(UserId, cancellationToken);
                    // Any time part sent by the client is discarded, so the range always starts at
                    // midnight and ends on the last tick of the end date.
                    notificationDto.StartDate = notificationDto.StartDate.Value.Date;
                    notificationDto.EndDate = notificationDto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    // With a null or empty zone the midnight values stay as they are and are
                    // compared as UTC.
                    if (!string.IsNullOrEmpty(userTimeZone))
                    {
                        // Both bounds go through the same helper and zone, so the filter compares
                        // CreatedAt against the converted values.
                        notificationDto.StartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, notificationDto.StartDate.Value);
                        notificationDto.EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, notificationDto.EndDate.Value);
                    }
                }

                // The rider id is looked up from the user id and used as returned in the filter
                // below.
                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId, cancellationToken);
                // A new filter is built from the incoming page number and size, and the response
                // reports this filter's values as currentPage and pageSize.
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
                // The lambda captures notificationDto, so StartDate and EndDate must be non-null
                // here; both branches above guarantee that. Both bounds are inclusive.
                Expression<Func<AppRiderNotification, bool>> filterExpression = notification =>
                       notification.RiderId == RiderId && notification.CreatedAt >= notificationDto.StartDate.Value && notification.CreatedAt <= notificationDto.EndDate.Value;
                // Sorting newest first keeps pages stable relative to creation time.
                Func<IQueryable<AppRiderNotification>, IOrderedQueryable<AppRiderNotification>> sortFunc = query => query.OrderByDescending(k => k.CreatedAt);
                // The repository returns the page items and the total matching count. The count,
                // not the page length, drives the paging figures.
                var (NotificationsList, TotalData) = await _riderRepository.GetNotificationsAsync(filterExpression, sortFunc, paginationFilter, asNoTracking: false, cancellationToken);
                // The helper derives totalCount, totalPages, hasPrevious and hasNext from
                // TotalData and the page filter.
                var result = _paginationHelper.CreatePagedResponse(NotificationsList, paginationFilter, TotalData);
                var pagedResponse = new Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>
                {
                    ResponseData = result.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = result.totalCount,
                    totalPages = result.totalPages,
                    hasPrevious = result.hasPrevious,
                    hasNext = result.hasNext
                };
                // An empty page is still a 200. Only Message tells the caller whether anything
                // matched.
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>
                {
                    Data = pagedResponse,
                    Message = pagedResponse.ResponseData.Any() ? "Notifications found" : "Notifications not found",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token is reported as 408 rather than 500.
                _logger.Error($"Operation was canceled during Rider GetNotificationsAsync.");
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>
                {
                    Message = "Operation timed out.",
                    Status = 408 // Request Timeout
                };
            }
            catch (Exception ex)
            {
                // The exception text is sent back in Message, as well as logged.
                _logger.Error("An error occurred while retreving the Rider GetNotificationsAsync: " + ex.Message);
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>
                {
                    Message = "An error occurred while retrieving notifications: " + ex.Message,
                    Status = 500
                };
            }
        }

        /// <summary>
        /// Returns one page of the rider's documents, newest first. It follows the same flow as the
        /// notification list, without a date window.
        /// </summary>
        public async Task<ResponseDto<Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>>> GetDocumentsAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    // The 401 path returns before the rider lookup, so no rider id is needed to
                    // reject a bad claim.
                    _logger.Error($"\n\n Rider GetDocumentsAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }
                // Returns a nullable id; the filter below reads it through .Value.
                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId, cancellationToken);
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
                // Matches only documents belonging to this rider.
                Expression<Func<RiderDocuments, bool>> filterExpression = document => document.RiderId == RiderId.Value;
                Func<IQueryable<RiderDocuments>, IOrderedQueryable<RiderDocuments>> sortFunc = query => query.OrderByDescending(k => k.CreatedAt);
                // Returns the page and the total count, as in the notification list.
                var (DocumentsList, TotalData) = await _riderRepository.GetRiderDocumentsAsync(filterExpression, sortFunc, paginationFilter, asNoTracking: false, cancellationToken);
                // Paging figures come from TotalData, so totalPages reflects every matching
                // document.
                var result = _paginationHelper.CreatePagedResponse(DocumentsList, paginationFilter, TotalData);
                var pagedResponse = new Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>
                {
                    ResponseData = result.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = result.totalCount,
                    totalPages = result.totalPages,
                    hasPrevious = result.hasPrevious,
                    hasNext = result.hasNext
                };
                // As with notifications, no documents still gives Status 200 and only the message
                // changes.
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>>
                {
                    Data = pagedResponse,
                    Message = pagedResponse.ResponseData.Any() ? "Documents found" : "Documents not found",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to 408.
                _logger.Error($"Operation was canceled during Rider GetDocumentsAsync.");
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>>
                {
                    Message = "Operation timed out.",
                    Status = 408 // Request Timeout
                };
            }
            catch (Exception ex)
            {
                // The exception message is logged and echoed to the client with Status 500.
                _logger.Error("An error occurred while retreving the Rider GetDocumentsAsync: " + ex.Message);
                return new ResponseDto<Solvono.Shared.Models.Pagination.Response<List<DocumentViewModel>>>
                {
                    Message = "An error occurred while retrieving documents: " + ex.Message,
                    Status = 500
                };
            }
        }

        /// <summary>
        /// Starts a wallet top-up. It asks the Stripe service for a payment sheet in usd and
        /// records an unpaid PaymentTransaction keyed by the intent id, then returns the sheet
        /// fields the client needs. Nothing in this method sets IsPaid to true.
        /// </summary>
        public async Task<ResponseDto<TopupPymentSheetViewModel>> TopUpAsync(decimal Amount, CancellationToken cancellationToken)
        {
            // One response object is created up front, and every path, including both catch
            // blocks, returns it at the end.
            var response = new ResponseDto<TopupPymentSheetViewModel>();
            TopupPymentSheetViewModel paymentSheet = new TopupPymentSheetViewModel();
            // Declared outside the try and set from the Stripe result, then copied into the
            // transaction row.
            string PaymentIntentId = "";
            try
            {
                // The 401 check happens before Stripe is contacted, so a bad token creates no
                // payment intent.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"TopUpAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // Get user mail
                string userEmail = await _userRepository.GetMailByUserId(UserId, cancellationToken);

                // Create payment sheet
                var stripeResponse = await _stripeService.CreatePaymentSheet(userEmail, UserId, Amount, "usd", TransactionType.TopUp, Guid.Empty, cancellationToken);

                // Assign values
                PaymentIntentId = stripeResponse.PaymentIntentId;
                // Only these four values go to the client. The PaymentIntentId is kept for the
                // database row instead.
                paymentSheet.Customer = stripeResponse.Customer;
                paymentSheet.PaymentIntent = stripeResponse.PaymentIntent;
                paymentSheet.EphemeralKey = stripeResponse.EphemeralKey;
                paymentSheet.PublishableKey = stripeResponse.PublishableKey;

                // Get the previous payment id
                string lastInvoiceId = await _userRepository.GetPreviousTransactionIncoiveId(cancellationToken);

                // Create payment transaction entry
                var paymentTransaction = new PaymentTransaction
                {
                    PaymentType = TransactionType.TopUp,
                    InvoiceId = InvoiceHelper.GenerateTransactionInvoiceId(lastInvoiceId),
                    TransactionDate = DateTime.UtcNow,
                    Amount = Amount,
                    IsPaid = false,
                    PaymentIntentId = PaymentIntentId,
                    UserId = UserId,
                };
                // The payment intent is created with Stripe before anything is saved here. If this
                // call or the save fails, the caller gets 500 with no sheet data, although the
                // intent already exists.
                await _userRepository.CreatePaymentTransactionAsync(paymentTransaction, cancellationToken);

                // Save the changes
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Data is set only after the save succeeds, so error responses carry an empty
                // sheet.
                response.Data = paymentSheet;
                response.Status = 200;
                response.Message = "Top up initiated successfully.";
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the Stripe call or the save is reported as 408.
                _logger.Error("Operation was canceled during TopUpAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Unlike the list methods, the client message stays generic and the exception text
                // goes only to the log.
                _logger.Error("Unexpected error during TopUpAsync: " + ex.Message);
                response.Status = 500;
                response.Message = "An unexpected error occurred.";
            }
            // The single return point for the success and catch paths.
            return response;
        }

        /// <summary>
        /// Adds a titled document for the rider. A title the rider already has is rejected with
        /// 409. The image is then uploaded to object storage under a timestamped path, and the
        /// RiderDocuments row is saved with that path and returned.
        /// </summary>
        public async Task<ResponseDto<DocumentViewModel>> AddDocumentAsync(AddDocumentDto addDocumentDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<DocumentViewModel>();
            Guid UserId = Guid.Empty;
            try
            {
                // UserId is assigned by TryParse here, since it was declared before the try.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"AddDocumentAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                // Get rider id
                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId, cancellationToken);

                // Check if title is already available for the rider
                var isDocumentTitleAlreadyAvailable = await _riderRepository.IsDocumentAvailableAsync(RiderId!.Value, addDocumentDto.Title, cancellationToken);
                // The duplicate-title check runs before the upload, so a rejected title never
                // stores an object.
                if (isDocumentTitleAlreadyAvailable)
                {
                    // 409 signals a conflict with an existing title of the same rider.
                    response.Status = 409;
                    response.Message = "Document title already exists!";
                    return response;
                }

                // Save entry to the database
                var riderDocuments = new RiderDocuments
                {
                    RiderId = RiderId.Value,
                    Title = addDocumentDto.Title,
                };

                // Upload picture
                var image = addDocumentDto.Image;
                // The key is the tick count concatenated with the file name, with no separator: a
                // path of docs, 123 ticks and id.png give docs/123id.png. The tick prefix
                // separates uploads that share a file name. A null Image throws and ends as 500.
                var path = _config["FilePaths:RiderDocumentsImagesPath"];
                string RiderPicPath = path + "/" + DateTime.UtcNow.Ticks.ToString() + image!.FileName;

                // Save image to object storage
                dynamic uploadResponse = await _objectStorageService.CreateObject(RiderPicPath, image);

                // Check if document image is uploaded successfully
                if (uploadResponse.statusCode == 200)
                {
                    // The stored path is set on the entity only when the upload reports 200.
                    riderDocuments.Image = RiderPicPath;
                }
                else
                {
                    // uploadResponse is dynamic, so statusCode is bound at run time. Any code
                    // other than 200 lands here, and the method returns before the row is added or
                    // saved.
                    response.Status = 500;
                    response.Message = "Failed to upload document image.";
                    return response;
                }

                // Add entry
                await _riderRepository.AddRiderDocumentAsync(riderDocuments, cancellationToken);

                // Save the changes
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Generate return data
                var DocumentViewModel = new DocumentViewModel
                {
                    Id = riderDocuments.Id,
                    Title = riderDocuments.Title,
                    Image = riderDocuments.Image,
                    CreatedAt = riderDocuments.CreatedAt,
                };

                // Id and CreatedAt are read after the save, so values filled in during the save
                // are included in the returned model.
                response.Status = 200;
                response.Data = DocumentViewModel;
                response.Message = "Document added successfully.";
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to 408. If it happens after the upload, the stored object has
                // no matching row.
                _logger.Error("Operation was canceled during AddDocumentAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Other failures return a generic 500 message and log the detail.
                _logger.Error("Unexpected error during AddDocumentAsync: " + ex.Message);
                response.Status = 500;
                response.Message = "An unexpected error occurred.";
            }
            return response;
        }

        /// <summary>
        /// Ensures the user has a StripeAccount row. If none exists, a new Stripe account is
        /// created from the user's email and its id is stored. If one exists, its StripeAccountId
        /// is overwritten with the passed value, which this method reads only in that branch.
        /// </summary>
        public async Task<ResponseDto<string>> AddStripeAccountAsync(string StripeAccountId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            Guid UserId = Guid.Empty;
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    // UserId was declared outside the try, so it is still Guid.Empty when the
                    // parse fails.
                    _logger.Error($"AddStripeAccountAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                // Loads the user mainly to get the email for a new Stripe account.
                var user = await _userRepository.GetByIdAsync(UserId, null, null, false, cancellationToken);
                if (user is null)
                {
                    // A missing user returns 400, and nothing is created at Stripe.
                    response.Status = 400;
                    response.Message = "No User Found for the rider!";
                    return response;
                }

                // This lookup decides between creating an account and updating the existing one.
                var userAccount = await _userRepository.GetStripeAccountAsync(UserId, cancellationToken);
                if (userAccount is null)
                {
                    // Create a new Stripe account
                    string accountId = await _stripeService.CreateStripeAccountIdAsync(user.Email);
                    // The new row stores the id returned by the Stripe service.
                    var stripeAccount = new StripeAccount
                    {
                        StripeAccountId = accountId,
                        UserId = UserId,
                    };
                    // The row is staged here and persisted by the shared save below.
                    await _userRepository.AddUserStripeAccountAsync(stripeAccount, cancellationToken);
                    response.Message = "Account added successfully";
                }
                else
                {
                    // Stripe accounts is already available for the user
                    userAccount.StripeAccountId = StripeAccountId;
                    // UpdatedAt is set by hand here, next to the new account id.
                    userAccount.UpdatedAt = DateTime.UtcNow;
                    // Marks the existing row for update. Both branches then reach one
                    // SaveChangesAsync.
                    _userRepository.UpdateUserStripeAccountAsync(userAccount);
                    response.Message = "Account updated successfully";
                }
                // Save the changes
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // Status 200 is set only after the save. Message was already chosen by the branch.
                response.Status = 200;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddStripeAccountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error("Unexpected error during AddStripeAccountAsync: " + ex.Message);
                response.Status = 500;
                response.Message = "An unexpected error occurred.";
            }
            return response;
        }
        
        /// <summary>
        /// Withdraws from the rider's wallet through a Stripe payout. Inside a unit-of-work
        /// transaction it checks the balance, finds the Stripe account and creates the payout. Only
        /// a payout status of paid deducts the balance and stores a WalletTransaction; any other
        /// status rolls back and returns 400 with nothing recorded.
        /// </summary>
        public async Task<ResponseDto<string>> WithdrawAmountAsync(decimal amount, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            Guid UserId = Guid.Empty;
            // Declared before the try so the Stripe and general catch blocks can include the
            // account and user in their logs.
            string? StripeAccountId = "";
            // Defaults to Failed and is overwritten by the status mapping below.
            TransactionStatus status = TransactionStatus.Failed;
            try
            {
                // This 401 return happens before BeginTransactionAsync, so there is nothing to
                // roll back.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"Rider WithdrawAmountAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // Start transaction
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                // Check wallet balance is enough for withdrawal
                var RiderWallet = await _userRepository.GetUserWalletAsync(UserId, cancellationToken);
                // Equal amounts pass: with a balance of 50, a withdrawal of 50 proceeds and 80
                // returns 400. Each early return after the transaction starts rolls it back first.
                if (RiderWallet.Balance < amount)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Insufficient wallet balance!";
                    return response;
                }

                // Get stripe account
                var accountId = await _riderRepository.GetRiderStripeAccountIdAsync(UserId, cancellationToken);
                // Copied into the outer variable so later log lines and catch blocks can report
                // it.
                StripeAccountId = accountId;
                // A null account id stops the withdrawal before Stripe is contacted.
                if (StripeAccountId == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "No Stripe account found for the rider!";
                    return response;
                }

                // The payout is requested in USD with a fixed description, and the amount is
                // passed as given.
                Payout payoutResponse = await _stripeService.CreateWithdrawPayoutAsync(amount, "USD", StripeAccountId, "Rider Payout", cancellationToken);
                // A null payout is treated as a failure with 500, and the transaction is rolled
                // back.
                if (payoutResponse is null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Stripe payout failed: No response received.");
                    response.Status = 500;
                    response.Message = "Stripe payout failed. Please try again later.";
                    return response;
                }

                // Handle transaction status
                switch (payoutResponse.Status)
                {
                    // Maps Stripe payout status strings to TransactionStatus, and any unlisted
                    // string becomes Suspended. The mapped status is stored only on the paid path,
                    // as Completed, or in the inner catch, where it is overwritten with Failed.
                    case "pending":
                        status = TransactionStatus.Pending;
                        break;
                    case "paid":
                        status = TransactionStatus.Completed;
                        break;
                    case "failed":
                        status = TransactionStatus.Failed;
                        break;
                    case "canceled":
                        status = TransactionStatus.Cancelled;
                        break;
                    case "in_transit":
                        status = TransactionStatus.in_transit;
                        break;
                    default:
                        status = TransactionStatus.Suspended;
                        break;
                }

                // Wallet Transaction
                var walletTransaction = new WalletTransaction
                {
                    WalletId = RiderWallet.Id,
                    Amount = amount,
                    Currency = payoutResponse.Currency,
                    TransactionType = TransactionType.Withdrawal,
                    StripeTransactionId = payoutResponse.Id,
                    Description = $"Rider amount withdrawal. Statuscode: {payoutResponse.Status}",
                    TransactionDate = DateTime.UtcNow,
                    Status = status,
                };

                // Logs the payout id, the HTTP status of the Stripe response and the returned
                // object type, alongside the account and user.
                _logger.Information($"Rider Withdraw Payout info:: StripeAccountId:{StripeAccountId}: UserId:{UserId}; withdrawPayout Data: Id: {payoutResponse.Id}, Status: {payoutResponse.StripeResponse.StatusCode}, Object:{payoutResponse.Object}");

                // If withdrawal is successful, update our database
                if (payoutResponse.Status == "paid")
                {
                    // Stripe has already paid out at this point, so errors from the local update
                    // go to the inner catch, which records them, instead of the outer handlers.
                    try
                    {
                        // Update the wallet balance
                        RiderWallet.Balance -= amount;
                        // The deducted balance is staged, and it is saved together with the wallet
                        // transaction in one SaveChangesAsync before commit.
                        _userRepository.UpdateWalletAsync(RiderWallet);

                        // Save transaction
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);

                        // Save the changes
                        await _unitOfWork.SaveChangesAsync(cancellationToken);

                        // Commit Transaction
                        await _unitOfWork.CommitAsync(cancellationToken);
                        // 200 is reached only after both the save and the commit succeed.
                        response.Status = 200;
                        response.Message = "Withdrawn payout successfully.";
                    }
                    catch (Exception ex)
                    {
                        // The local write failed after a successful payout. The steps below roll
                        // back, restore the in-memory balance, then try to save a Failed wallet
                        // transaction and commit it.
                        _logger.Error(ex, $"Error updating wallet or saving transaction while payout. StripeAccountId:{StripeAccountId}: UserId:{UserId}");

                        // Save transaction
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        // Puts the in-memory balance back to its value before the deduction.
                        RiderWallet.Balance += amount;
                        // The Failed status replaces Completed, so the stored row differs from the
                        // paid state Stripe reported.
                        walletTransaction.Status = TransactionStatus.Failed;
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);

                        // Commit Transaction
                        await _unitOfWork.CommitAsync(cancellationToken);
                        // The caller gets 500 and null Data even though the payout was made.
                        response.Status = 500;
                        response.Message = "Failed to process the withdrawal.";
                        response.Data = null;
                    }
                }
                else
                {
                    // Payout failed, roll back the transaction
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    // Every status other than paid, including pending and in_transit, is handled
                    // here as a failed payout: rollback and 400.
                    return new ResponseDto<string>
                    {
                        Status = 400,
                        Message = "Payout failed. Please try again.",
                    };
                }
            }
            catch (StripeException ex)
            {
                // StripeException must come before the general Exception catch, because C# rejects
                // a specific catch placed after a more general one.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, $"StripeException during withdrawal: StripeAccountId:{StripeAccountId}: UserId:{UserId}");
                response.Status = 500;
                // The Stripe error text is passed back to the client.
                response.Message = "Stripe error: " + ex.Message;
            }
            catch (OperationCanceledException)
            {
                // A cancellation after the transaction began is rolled back before answering 408.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during WithdrawAmountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other error rolls back and returns 500, with the exception message appended
                // to the client message.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "Unexpected error during WithdrawAmountAsync");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            // Reached by the paid path, the inner catch and the three outer catch blocks; the
            // other exits return earlier.
            return response;
        }

    }
}
