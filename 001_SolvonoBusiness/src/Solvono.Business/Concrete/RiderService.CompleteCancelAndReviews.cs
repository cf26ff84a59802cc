/*
 * Handles rider-side operations. These are withdrawing from the caller's wallet through a Stripe
 * payment call and completing a delivery with the order's money split across the platform, kitchen
 * and rider wallets. They also cover reviewing a customer and giving up an assigned order so it
 * goes back into rider search. Every method resolves the caller from the JWT user id first and
 * reports results as a ResponseDto carrying numeric HTTP codes. Withdrawal and cancellation run
 * inside an explicit unit-of-work transaction. Completion and reviews rely on one save, so every
 * tracked change is written together. Notifications are sent after saving, and their failures are
 * swallowed.
 */
using System;
using System.Security.Cryptography;
using AutoMapper;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Enums;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Concrete;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using Solvono.DataObject.DTOs.Rider;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Numerics;
using System.Text.Unicode;
using Solvono.DataObject.DTOs.Kitchen;
using NetTopologySuite.Geometries;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Solvono.DataObject.DTOs.User;
using Microsoft.Extensions.Configuration;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.DataObject.DTOs.Stripe;
using Google;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Constants;
using Solvono.DataObject.DTOs.Review;
using Stripe;
using Charge = Stripe.Charge;
using Refund = Solvono.DataObject.Entities.Refund;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        /// <summary>
        /// Withdraws paymentRequestDto.Amount from the caller's wallet. It checks the balance,
        /// calls Stripe and maps the returned status onto TransactionStatus. Only for a result that
        /// is succeeded and paid, or pending, does it deduct the balance and store a Withdrawal
        /// ledger entry. Any other Stripe outcome rolls back and returns 400 with nothing recorded.
        /// </summary>
        public async Task<ResponseDto<string>> PayOutFromSolvonoWallet(PaymentRequestDto paymentRequestDto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            Guid UserId = Guid.Empty;
            string StripeAccountId = "";
            // Starts as Failed and is overwritten by the switch once Stripe has responded.
            GlobalEnums.TransactionStatus status = GlobalEnums.TransactionStatus.Failed;

            try
            {
                // Validate user ID from JWT
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"Rider WithdrawAmountAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // 🚀 Start Transaction BEFORE Withdrawal
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                // Check rider's wallet balance
                var RiderWallet = await _userRepository.GetUserWalletAsync(UserId, cancellationToken);
                // A request equal to the balance is allowed. With a balance of 50, a withdrawal of
                // 50 passes and leaves 0, while 50.01 returns 400.
                if (RiderWallet.Balance < paymentRequestDto.Amount)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Insufficient wallet balance!";
                    return response;
                }

                // Execute Stripe Payout
                var payOut = await _stripeService.MakePaymentAsync(paymentRequestDto);
                // A null result from the payment service is treated as a failed payout, and
                // nothing is written.
                if (payOut == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Stripe payout failed: No response received.");
                    response.Status = 500;
                    response.Message = "Stripe payout failed. Please try again later.";
                    return response;
                }

                // ✅ Map Stripe Status to `GlobalEnums.TransactionStatus`
                switch (payOut.Status)
                {
                    // Stripe's status strings map one-to-one onto the enum. Any status not listed,
                    // including a differently cased one, becomes Unknown, since string switches
                    // compare exactly.
                    case "pending":
                        status = GlobalEnums.TransactionStatus.Pending;
                        break;
                    case "succeeded":
                        status = GlobalEnums.TransactionStatus.Successful;
                        break;
                    case "failed":
                        status = GlobalEnums.TransactionStatus.Failed;
                        break;
                    case "canceled":
                        status = GlobalEnums.TransactionStatus.Cancelled;
                        break;
                    default:
                        status = GlobalEnums.TransactionStatus.Unknown;
                        break;
                }

                // ✅ Create Wallet Transaction Record
                var walletTransaction = new WalletTransaction
                {
                    WalletId = RiderWallet.Id,
                    Amount = paymentRequestDto.Amount,
                    Currency = payOut.Currency,
                    TransactionType = GlobalEnums.TransactionType.Withdrawal,
                    StripeTransactionId = payOut.Id,
                    Description = $"Rider amount withdrawal. Statuscode: {payOut.Status}",
                    TransactionDate = DateTime.UtcNow,
                    Status = status
                };

                // The payout log records the Stripe object id, the HTTP status code of Stripe's
                // response and the object type together with the caller. It is written before the
                // success decision is made.
                _logger.Information($"Rider Withdraw Payout info:: StripeAccountId:{StripeAccountId}: UserId:{UserId}; withdrawPayout Data: Id: {payOut.Id}, Status: {payOut.StripeResponse.StatusCode}, Object:{payOut.Object}");

                // ✅ Process Stripe Payout Status
                if ((payOut.Status == "succeeded" && payOut.Paid == true) || payOut.Status == "pending")
                {
                    // Pending counts as success here, so the balance is deducted while Stripe is
                    // still processing. A succeeded status whose Paid flag is not true falls to
                    // the else branch and is rejected.
                    try
                    {
                        // 🔥 Update wallet balance in the database
                        RiderWallet.Balance -= paymentRequestDto.Amount;
                        _userRepository.UpdateWalletAsync(RiderWallet);

                        // ✅ Save Wallet Transaction
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        // The reduced balance and the ledger row are written in the same save and
                        // then committed together.
                        await _unitOfWork.SaveChangesAsync(cancellationToken);

                        // ✅ Commit Transaction - Everything was successful
                        await _unitOfWork.CommitAsync(cancellationToken);

                        response.Status = 200;
                        response.Message = "Withdrawn payout successfully.";
                    }
                    catch (Exception dbEx)
                    {
                        _logger.Error(dbEx, $"Error updating wallet or saving transaction while payout. StripeAccountId:{StripeAccountId}: UserId:{UserId}");

                        // After a database failure the transaction is rolled back and the
                        // in-memory balance is put back before the second save. The withdrawal is
                        // then stored as a Failed ledger entry, so the Stripe id is still on
                        // record.
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        RiderWallet.Balance += paymentRequestDto.Amount;
                        walletTransaction.Status = GlobalEnums.TransactionStatus.Failed;

                        // ✅ Save Wallet Transaction
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);

                        // ✅ Commit Transaction
                        await _unitOfWork.CommitAsync(cancellationToken);

                        // The caller gets 500 here even though the Stripe call had already
                        // returned succeeded or pending.
                        response.Status = 500;
                        response.Message = "Failed to process the withdrawal.";
                        response.Data = null;
                    }
                }
                else
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>
                    {
                        Status = 400,
                        Message = "Payout failed. Please try again."
                    };
                }
            }
            catch (StripeException ex)
            {
                // Stripe errors are reported with Stripe's own message appended. This more
                // specific catch comes before the general one, so it handles them first.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, $"StripeException during withdrawal: StripeAccountId:{StripeAccountId}: UserId:{UserId}");
                response.Status = 500;
                response.Message = "Stripe error: " + ex.Message;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during WithdrawAmountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "Unexpected error during WithdrawAmountAsync");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Lets the assigned rider close an order. After ownership and state checks it marks the
        /// order Completed, makes the rider available, stores an optional delivery photo and clears
        /// any pending rider search. It also credits the wallets with the order's fee split, and
        /// one SaveChangesAsync at the end persists all of it.
        /// </summary>
        public async Task<ResponseDto<string>> MarkOrderCompleteAsync(CompleteRiderOrderDto completeRiderOrderDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // One timestamp is shared by UpdatedAt and every ledger entry of this completion,
                // so they line up exactly.
                DateTime timenow = DateTime.UtcNow;

                // Check if the user is resolved with jwt
                Guid UserId;
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n MarkOrderCompleteAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var Rider = await _riderRepository.GetRiderAsync(UserId, false, cancellationToken);
                if (Rider == null)
                {
                    _logger.Error($"MarkOrderCompleteAsync. Rider not found against userid: {UserId}");
                    response.Status = 400;
                    response.Message = "Rider not found!";
                    return response;
                }

                // The order is loaded without filtering on the rider, so the assignment is checked
                // explicitly just below.
                var Order = await _orderRepository.GetByIdAsync(completeRiderOrderDto.OrderId, null, null, false, cancellationToken);
                if (Order == null)
                {
                    response.Status = 404;
                    response.Message = "Order not found!";
                    return response;
                }

                // An unassigned order and an order assigned to another rider are told apart by
                // separate 400 messages.
                if (Order.RiderId == null)
                {
                    response.Status = 400;
                    response.Message = "Order not assigned to any rider!";
                    return response;
                }

                if (Order.RiderId != Rider.Id)
                {
                    response.Status = 400;
                    response.Message = "Order is not assigned to you!";
                    return response;
                }

                if (Order.Status == GlobalEnums.OrderStatus.Completed)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Order is already completed!";
                    return response;
                }

                // Completed orders are refused first with their own message. Cancelled, rejected
                // and refunded orders are refused together here.
                if (Order.Status == GlobalEnums.OrderStatus.Cancelled || Order.Status == GlobalEnums.OrderStatus.Rejected || Order.Status == GlobalEnums.OrderStatus.Refunded)
                {
                    response.Status = 400;
                    response.Message = "Order is either rejected, cancelled or returned!";
                    return response;
                }

                // The rider becomes available for new orders as soon as this one is completed.
                Rider.IsAvailable = true;

                Order.Status = GlobalEnums.OrderStatus.Completed;
                Order.OrderCompletionTime = DateTime.UtcNow;
                Order.UpdatedAt = timenow;

                //Save Image
                if (completeRiderOrderDto.DeliveredImage != null)
                {
                    // The photo goes under the configured food-image folder, with the current tick
                    // count put in front of the file name. Only a 200 from storage records the
                    // path, so a failed upload leaves DeliveredImage as it was.
                    var postedFile = completeRiderOrderDto.DeliveredImage;
                    string FoodPicFolderPath = _config["FilePaths:FoodImagesPath"];
                    string FoodPicPath = FoodPicFolderPath + "/" + DateTime.UtcNow.Ticks.ToString() + postedFile.FileName;

                    dynamic fileSaveResponse = await _objectStorageService.CreateObject(FoodPicPath, postedFile);

                    if (fileSaveResponse.statusCode == 200)
                    {
                        Order.DeliveredImage = FoodPicPath;
                    }
                }
                else
                {
                    // Without a photo the field is set to an empty string rather than left
                    // unchanged.
                    Order.DeliveredImage = "";
                }

                _riderRepository.RemoveOrderPickId(Rider, completeRiderOrderDto.OrderId);

                // Update order
                await _orderRepository.UpdateAsync(Order, cancellationToken);

                // remove searchrider order if exist 
                try
                {
                    // Clearing the order's rider-search row is best effort. A failure is only
                    // logged, and the completion carries on.
                    var orderSearch = await _riderRepository.GetOrderSearchRiderAsync(completeRiderOrderDto.OrderId, false, cancellationToken);
                    if (orderSearch != null)
                    {
                        _riderRepository.RemoveOrderSearchRiderAsync(orderSearch);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "An unexpected error occurred during AcceptOrderAsync, MarkOrderCompleteAsync.");
                }

                // Update Wallets
                decimal kitchenWalletAddup = 0, riderWalletAddup = 0;
                var KitchenId = Order.KitchenId;
                // The service fee, the kitchen commission and the kitchen's credit are all
                // computed on the order subtotal. Only the rider commission is computed on the
                // delivery fee.
                decimal orderSubTotal = Order.SubTotal;

                // Wraps the three percentages stored on the order itself so the split below can
                // read them by name.
                var KitchenServiceFees = new KitchenZoneDataViewModel
                {
                    ServiceFeeCommission = Order.ServiceFeePercentage,
                    KitchenCommission = Order.KitchenFeePercentage,
                    RiderCommission = Order.RiderFeePercentage
                };

                if (KitchenServiceFees != null)
                {
                    // -> A: SOLVONO->SERVICEFEE 
                    var SolvonoWallet = await _userRepository.GetUserWalletAsync(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                    // The fee is a percentage of the subtotal. With SubTotal 200 and
                    // ServiceFeePercentage 5, 5 / 100 * 200 = 10 is credited to the platform
                    // wallet as PaymentReceived. The kitchen's own credit below is not reduced by
                    // this amount.
                    decimal SolvonoServiceFeesAddup = KitchenServiceFees.ServiceFeeCommission / 100 * orderSubTotal;
                    SolvonoWallet.Balance += SolvonoServiceFeesAddup;

                    var SolvonoTransaction = new WalletTransaction
                    {
                        OrderId = completeRiderOrderDto.OrderId,
                        WalletId = SolvonoWallet.Id,
                        Amount = SolvonoServiceFeesAddup,
                        TransactionType = GlobalEnums.TransactionType.PaymentReceived,
                        Description = $"Order complete by rider. Solvono service fee {SolvonoServiceFeesAddup} added to solvono wallet against order: {Order.InvoiceNo}",
                        TransactionDate = timenow,
                        Status = GlobalEnums.TransactionStatus.Successful
                    };
                    await _userRepository.AddWalletTransactionAsync(SolvonoTransaction, cancellationToken);

                    // B: Kitchen->KFEE                    
                    var KitchenWallet = await _userRepository.GetKitchenWalletAsync(KitchenId, cancellationToken);
                    // The kitchen commission is also credited to the platform wallet, not taken
                    // from the kitchen wallet. With KitchenFeePercentage 10 and SubTotal 200, that
                    // is 20, recorded as SolvonoKitchenFees against the platform wallet id.
                    decimal KitchenCommission = KitchenServiceFees.KitchenCommission / 100 * orderSubTotal;

                    SolvonoWallet.Balance += KitchenCommission;
                    var KitchenLedger = new WalletTransaction
                    {
                        OrderId = completeRiderOrderDto.OrderId,
                        WalletId = SolvonoWallet.Id,
                        Amount = KitchenCommission,
                        TransactionType = GlobalEnums.TransactionType.SolvonoKitchenFees,
                        Description = $"Order complete by rider. Solvono commission {KitchenCommission} from kitchen added to solvono wallet against order: {Order.InvoiceNo}",
                        TransactionDate = timenow,
                        Status = GlobalEnums.TransactionStatus.Successful
                    };
                    await _userRepository.AddWalletTransactionAsync(KitchenLedger, cancellationToken);


                    // c: KITCHEN TO WALLET
                    kitchenWalletAddup = orderSubTotal - KitchenCommission - Order.Discount;
                    // The kitchen receives the subtotal minus its commission minus the order
                    // discount, so the kitchen bears the discount. With a discount of 15: 200 - 20
                    // - 15 = 165.
                    KitchenWallet.Balance += kitchenWalletAddup;

                    var kitchenTransaction = new WalletTransaction
                    {
                        OrderId = completeRiderOrderDto.OrderId,
                        WalletId = KitchenWallet.Id,
                        Amount = kitchenWalletAddup,
                        TransactionType = GlobalEnums.TransactionType.Credit,
                        Description = $"Rider competed order: {Order.InvoiceNo}. Order payment amount {kitchenWalletAddup} added to your wallet",
                        TransactionDate = timenow,
                        Status = GlobalEnums.TransactionStatus.Successful
                    };
                    await _userRepository.AddWalletTransactionAsync(kitchenTransaction, cancellationToken);



                    // Update Wallets
                    var RiderWallet = await _userRepository.GetUserWalletAsync(UserId, cancellationToken);

                    // d: Rider->RFEE
                    //Additionally credit rider if delivery fee
                    if (Order.DeliveryFee > 0)
                    {
                        // The rider commission is a percentage of the delivery fee only. With
                        // DeliveryFee 50 and RiderFeePercentage 20, 10 goes to the platform, and
                        // the remaining 40 goes to the rider and is stored as
                        // RiderRevenueFromOrder. With no delivery fee the rider gets nothing, and
                        // riderWalletAddup stays 0.
                        decimal KitchenDeliveryCommission = KitchenServiceFees.RiderCommission / 100 * Order.DeliveryFee;
                        SolvonoWallet.Balance += KitchenDeliveryCommission;

                        var SolvonoTransactionDelivery = new WalletTransaction
                        {
                            OrderId = completeRiderOrderDto.OrderId,
                            WalletId = SolvonoWallet.Id,
                            Amount = KitchenDeliveryCommission,
                            TransactionType = GlobalEnums.TransactionType.SolvonoDeliveryFees,
                            Description = $"Order complete by rider. Solvono delivery commission fee {KitchenDeliveryCommission} added to solvono wallet against order id: {Order.InvoiceNo}",
                            TransactionDate = timenow,
                            Status = GlobalEnums.TransactionStatus.Successful
                        };

                        // add to walletTransactions
                        await _userRepository.AddWalletTransactionAsync(SolvonoTransactionDelivery, cancellationToken);

                        // e: Rider->DELIVERY FEE TO WALLET
                        riderWalletAddup = Order.DeliveryFee - KitchenDeliveryCommission; ;
                        Order.RiderRevenueFromOrder = riderWalletAddup;
                        RiderWallet.Balance += riderWalletAddup;

                        var RiderTransaction = new WalletTransaction
                        {
                            OrderId = completeRiderOrderDto.OrderId,
                            WalletId = RiderWallet.Id,
                            Amount = riderWalletAddup,
                            TransactionType = GlobalEnums.TransactionType.SolvonoDeliveryFees,
                            Description = $"You completed Order : {Order.InvoiceNo}. Delivery fee {riderWalletAddup} added to your wallet",
                            TransactionDate = timenow,
                            Status = GlobalEnums.TransactionStatus.Successful
                        };
                        await _userRepository.AddWalletTransactionAsync(RiderTransaction, cancellationToken);
                    }

                    // All three wallets are marked for update even when the rider received
                    // nothing. With the sample figures the platform gains 10 + 20 + 10 = 40, the
                    // kitchen 165 and the rider 40.
                    _userRepository.UpdateWalletAsync(SolvonoWallet);
                    _userRepository.UpdateWalletAsync(KitchenWallet);
                    _userRepository.UpdateWalletAsync(RiderWallet);
                }

                // This single save writes the order, the rider's availability, the search-row
                // removal, the wallets and every ledger entry. No transaction is begun in this
                // method.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // The credited kitchen and rider amounts are passed to the notification step. Any
                // exception from it is swallowed, so a completed order still returns 200.
                try
                {
                    // send order complete notifications
                    await SendOrderCompletedNotificationsAsync(Order, kitchenWalletAddup, riderWalletAddup, cancellationToken);
                }
                catch { }

                response.Status = 200;
                response.Message = "Order completed successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during MarkOrderCompleteAsync.");
                response.Data = null;
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception err)
            {
                _logger.Error(err, "An unexpected error occurred during MarkOrderCompleteAsync.");
                response.Data = null;
                response.Status = 500;
                response.Message = "An unexpected error occurred." + err.Message;
            }
            return response;
        }

        /// <summary>
        /// Stores a rider's review of a customer for one order and refuses a second review for the
        /// same rider, order and customer. The duplicate check runs before the rider lookup, using
        /// Guid.Empty when the caller has no rider record, and that missing-rider case then ends
        /// with 400. CustomerId is left to the mapping profile, and the save goes through the unit
        /// of work.
        /// </summary>
        public async Task<ResponseDto<string>> AddReviewToCustomerAsync(RiderCustomerReviewDto reviewDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Check if the user is resolved with jwt
                Guid UserId;
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddRiderReviewAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                //Is previously reviewed
                if (await _riderRepository.GetReviewToCustomerExistsAsync(await _riderRepository.GetRiderIdByUserIdAsync(UserId) ?? Guid.Empty, reviewDto.OrderId, reviewDto.CustomerId, cancellationToken))
                {
                    response.Status = 400;
                    response.Data = null;
                    response.Message = "Review already added!";
                    return response;
                }

                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId);
                if (!RiderId.HasValue)
                {
                    _logger.Error($"AddOrderReviewAsync. Customer not found against userid: {UserId}");
                    response.Status = 400;
                    response.Data = null;
                    response.Message = "Customer user not found!";
                    return response;
                }

                // The review is built from the DTO by mapping, and RiderId is then overwritten
                // from the caller, so any rider id mapped from the request is replaced.
                var newReview = _mapper.Map<RiderCustomerReview>(reviewDto);
                newReview.RiderId = RiderId.Value;

                await _riderRepository.AddCustomerReviewAsync(newReview, cancellationToken);

                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Review given successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddCustomerReviewAsync.");
                response.Data = null;
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddCustomerReviewAsync.");
                response.Data = null;
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Resolves the caller's rider id first and answers 400 if there is none. It then refuses a
        /// duplicate for the same rider, order and customer. Finally it saves the mapped review
        /// through the rider repository rather than the unit of work.
        /// </summary>
        public async Task<ResponseDto<string>> AddCustomerReviewAsync(RiderCustomerReviewDto reviewDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Check if the user is resolved with jwt
                Guid UserId;
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddCustomerReviewAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId);
                if (!RiderId.HasValue)
                {
                    _logger.Error($"AddCustomerReviewAsync. Rider not found against userid: {UserId}");
                    response.Status = 400;
                    response.Data = null;
                    response.Message = "Rider user not found!";
                    return response;
                }

                //Is previously reviewed
                if (await _riderRepository.GetReviewToCustomerExistsAsync(RiderId.Value, reviewDto.OrderId, reviewDto.CustomerId, cancellationToken))
                {
                    response.Status = 400;
                    response.Data = null;
                    response.Message = "Review already added!";
                    return response;
                }

                // RiderId comes from the token and CustomerId is copied from the DTO after
                // mapping, so both hold those values whatever the mapping profile sets.
                var newReview = _mapper.Map<RiderCustomerReview>(reviewDto);
                newReview.RiderId = RiderId.Value;
                newReview.CustomerId = reviewDto.CustomerId;

                await _riderRepository.AddCustomerReviewAsync(newReview, cancellationToken);

                await _riderRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Review given successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddCustomerReviewAsync.");
                response.Data = null;
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddCustomerReviewAsync.");
                response.Data = null;
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lets the assigned rider drop an order. The order loses its rider, the rider becomes
        /// available again and the order is queued for rider search once more. All of this happens
        /// in one transaction that is committed before notifications go out.
        /// </summary>
        public async Task<ResponseDto<string>> OrderCancelAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            // The transaction opens before the try block, and each early return below rolls it
            // back explicitly.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                // Check if the user is resolved with jwt
                Guid UserId;
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n OrderCancelAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var Rider = await _riderRepository.GetRiderAsync(UserId, false, cancellationToken);
                if (Rider == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"OrderCancelAsync. Rider not found against userid: {UserId}");
                    response.Status = 400;
                    response.Message = "Rider not found!";
                    return response;
                }

                var Order = await _orderRepository.GetByIdAsync(OrderId, null, null, false, cancellationToken);
                if (Order == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "Order not found!";
                    return response;
                }

                // An order with no rider also fails this check, because a null RiderId never
                // equals the rider's id.
                if (Order.RiderId != Rider.Id)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Order not assigned to you!";
                    return response;
                }

                // Only PickedUp blocks the cancel here. Any other status that reaches this point
                // lets the rider give up the order.
                if (Order.Status == GlobalEnums.OrderStatus.PickedUp
                )
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Cannot cancel order now!";
                    return response;
                }

                Rider.IsAvailable = true;

                // Clearing RiderId detaches the order from this rider, and UpdatedAt marks the
                // change.
                Order.RiderId = null;
                Order.UpdatedAt = DateTime.UtcNow;
                await _orderRepository.UpdateAsync(Order, cancellationToken);


                // Put order back to search rider
                try
                {
                    // A fresh KitchenNearRidersDto supplies the demand level, radius and rider cap
                    // its constructor sets. A failure to queue is only logged, so the cancel still
                    // commits without a search row.
                    KitchenNearRidersDto rangeDemandRider = new KitchenNearRidersDto();
                    var orderToSearchRider = new OrderRiderSearch
                    {
                        OrderId = OrderId,
                        DemandLevel = rangeDemandRider.DemandLevel,
                        RadiusInKm = rangeDemandRider.RadiusInKm,
                        MaxRiders = rangeDemandRider.MaxRiders
                    };

                    await _kitchenRepository.AddOrderToSearchRiderAsync(orderToSearchRider, cancellationToken);
                }
                catch (Exception err)
                {
                    _logger.Error(err, $"An error occurred while adding ordertosearchrider in OrderCancelAsync. orderid: {OrderId}");
                }

                // One save and one commit cover the order, the rider's availability and the new
                // search row.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                // Notifications go out only after the commit, and their errors are swallowed, so a
                // notification failure cannot turn the cancel into an error response.
                try
                {
                    // Send order cancel notifications
                    await SendOrderCancelNotificationsAsync(Order, cancellationToken);
                }
                catch { }

                // Success response
                response.Status = 200;
                response.Message = "Order cancelled successfully.";
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during OrderCancelAsync.");
                response.Data = null;
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during OrderCancelAsync.");
                response.Data = null;
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
