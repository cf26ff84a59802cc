/*
 * Part of the kitchen service that lets the signed-in kitchen user switch dine-in on or off, and
 * move one of its orders to a new status. A status change runs inside one unit-of-work
 * transaction: it loads the order, checks that it belongs to the caller's kitchen, and applies the
 * rules for the target status. Those rules cover refunding or cancelling the Stripe payment on
 * reject or cancel, and splitting the money between wallets when the kitchen delivers the order
 * itself. Notifications are sent only after the commit, so a failed push or notification save
 * never undoes the status change. Every outcome is reported as a ResponseDto with an HTTP-like
 * status code rather than an exception.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Repositories.Concrete;
using Solvono.Shared.Constants;
using Serilog;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.Extensions.Configuration;
using NetTopologySuite.Geometries;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Stripe;
using Microsoft.EntityFrameworkCore.Update.Internal;
using Solvono.DataObject.DTOs.Customer;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Shared.Enums;
using System.Buffers;
using Newtonsoft.Json;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Sets the DineIn flag on the caller's kitchen to Status. Results: 401 when the token's
        /// user id is not a GUID, 404 when the user has no kitchen, 400 when the flag already has
        /// that value, 200 with Data = Status on success, and 408 or 500 on cancellation or any
        /// other exception.
        /// </summary>
        public  async Task<ResponseDto<bool?>> DineInAsync(bool Status, CancellationToken cancellationToken = default)
        {
            // Data stays null on every path except success, where it echoes the new flag.
            var response = new ResponseDto<bool?>();
                      
            try
            {
              
                // The user id comes from the caller's JWT rather than from a parameter, so a
                // kitchen can only change its own dine-in setting.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var userIdGuid))
                {
                    _logger.Error($"\n\n Update DineInAsync Invalid GUID! UserId: {userIdGuid}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var getKitchen = await _kitchenRepository.GetKitchenAsync(userIdGuid,false, cancellationToken);

                if (getKitchen == null)
                {
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    response.Data = null;
                    return response;
                }

                // Setting the same value again is rejected with 400 instead of being treated as a
                // no-op, so nothing is written and UpdatedAt stays unchanged.
                if (getKitchen.DineIn == Status)
                {                   
                    var state = Status ? "available" : "closed";
                    
                    response.Status = 400;
                    response.Message = "Dine-in is already " + state;
                    response.Data = null;
                    return response;
                }

                // UpdatedAt is stamped in UTC together with the flag, so one SaveChangesAsync
                // below persists both in the same write.
                getKitchen.DineIn = Status;
                getKitchen.UpdatedAt=DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(getKitchen);

                // Nothing reaches the database until this call. An exception here lands in the
                // catch blocks and is returned as 408 or 500.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Set appropriate success response
                if (Status)
                {
                    response.Message = "Dine-in updated as available successfully";
                }
                else
                {
                    response.Message = "Dine-in updated as closed successfully";
                }

                response.Data = Status;
                response.Status = 200;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DineInAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // The exception text is appended to the response message, so the caller sees the
                // underlying error text as well.
                _logger.Error(ex, "An unexpected error occurred during DineInAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
        
        
      
        /// <summary>
        /// Moves an order to updateOrderStatus.status on behalf of the signed-in kitchen.
        /// READY_FOR_PICKUP, REJECTED, CANCELLED, PLACED and DELIVERED each get their own checks
        /// and side effects. Any other value is saved with no extra checks and leaves Message null.
        /// Each early exit rolls back the transaction opened just before the try. On success it
        /// commits, then sends notifications, and returns 200 with Data null.
        /// </summary>
        public  async Task<ResponseDto<string>> UpdateOrderStatusAsync(UpdateOrderStatusDto updateOrderStatus, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();

            // Begin a database transaction for atomicity
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            // Becomes true only after CommitAsync. The catch blocks log it, which tells whether a
            // failure happened before or after the data was committed.
            bool commitStatus = false;
            try
            {
                
                // The order is loaded inside the transaction. A missing order is answered with
                // 400, not 404.
                var order = await _orderRepository.GetByIdAsync(updateOrderStatus.Id, null, null, false, cancellationToken);
                if (order == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken); // Rollback transaction if order not found
                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order not found!";
                    return response;
                }
                // The caller must parse to a GUID, and that user's kitchen id must equal the
                // order's KitchenId. If not, the reply is the same 400 "Order not found!" as a
                // missing order, so another kitchen's order looks as if it does not exist.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var userIdGuid) || await _kitchenRepository.GetUsersKitchenIdAsync(userIdGuid, cancellationToken) != order.KitchenId)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order not found!";
                    return response;
                }
                // One timestamp is shared by every wallet transaction and by order.UpdatedAt, so
                // all rows written for this change carry the same time.
                var timenow = DateTime.UtcNow;
                // The old status is kept for the DELIVERED checks, because order.Status is
                // overwritten on the next line. From that point on, order.Status equals the
                // requested status.
                var previousStatus = order.Status;
                // The int from the DTO is cast straight to OrderStatus. The branches below compare
                // either the raw int or this already-assigned value.
                order.Status = (OrderStatus)updateOrderStatus.status;

                // These two amounts stay 0 unless the DELIVERED branch credits the kitchen wallet.
                // Their sum is later shown in the kitchen's completion notification.
                decimal kitchenFee = 0;
                decimal kitchenRiderFee = 0;
                // READY_FOR_PICKUP with no rider means the kitchen takes over delivery: DeliverBy
                // becomes Kitchen and the out-for-delivery time is stamped. If a rider is already
                // assigned, the change is refused with 400.
                if (updateOrderStatus.status == (int)OrderStatus.READY_FOR_PICKUP)
                {
                    if (!order.RiderId.HasValue)
                    {
                        order.DeliverBy = OrderDeliverBy.Kitchen;
                        order.OutForDeiveryTime = DateTime.UtcNow;
                         response.Message = "Order updated to out for delivery sucessfully";
                    }
                    else
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 400;
                        response.Message = "A riders is already selected to deliver the order!";
                        return response;
                    }
                }
                else if(updateOrderStatus.status == (int)OrderStatus.REJECTED)
                {
                    
                    // The reject reason is stored on the order before the payment is handled. If
                    // the payment step fails, the rollback discards this change too.
                    order.RejectReason=updateOrderStatus.reason;
                    // A reject needs a payment intent id. Without one, the transaction is rolled
                    // back with 400 and the order stays in its previous status.
                    string PaymentIntentId = await _orderRepository.GetOrdersPaymentIntentIdAsync(order.Id, cancellationToken);
                    if (!string.IsNullOrEmpty(PaymentIntentId))
                    {
                        string reason = "requested_by_customer";
                        // Both reject and cancel use the same Stripe reason string and pass null
                        // as the second argument. The helper reports whether the intent was
                        // cancelled, refunded, needed no action, or failed.
                        var stripeResponse = await CancelOrRefundPaymentIntentAsync(PaymentIntentId, null, reason, cancellationToken);
                        // Cancelled and NoActionNeeded only log and continue. Refunded also
                        // updates the local payment record. StripeFailed and any unlisted result
                        // roll back with 500, so the order is not rejected while the payment state
                        // is uncertain.
                        switch (stripeResponse.Status)
                        {
                            case PaymentIntentOperationStatus.Cancelled:
                                _logger.Information($"Kitchen-UpdateOrderStatusAsync: The payment intent was successfully cancelled. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                break;
                            case PaymentIntentOperationStatus.Refunded:
                                 _logger.Information($"Kitchen-UpdateOrderStatusAsync: The payment intent was successfully refunded. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                // After a refund, a transaction still marked paid is changed to
                                // unpaid and refunded, with the amount Stripe returned and a UTC
                                // refund date. A transaction already unpaid is left alone.
                                var paymentTransaction = await _userRepository.GetPaymentTransactionAsync(order.Id, cancellationToken);                           
                                if (paymentTransaction.IsPaid)
                                {
                                    paymentTransaction.IsPaid = false;
                                    paymentTransaction.IsRefunded = true;
                                    paymentTransaction.RefundAmount = stripeResponse.Amount;
                                    paymentTransaction.RefundDate = DateTime.UtcNow;
                                     _userRepository.UpdatePaymentTransactionAsync(paymentTransaction);
                                }
                                break;
                            case PaymentIntentOperationStatus.NoActionNeeded:
                                _logger.Information($"Kitchen-UpdateOrderStatusAsync: No action was necessary for the payment intent. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                break;
                            case PaymentIntentOperationStatus.StripeFailed:
                                _logger.Error($"Kitchen-UpdateOrderStatusAsync: There was an error processing the payment intent with Stripe. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                await _unitOfWork.RollbackAsync(cancellationToken);
                                response.Status = 500;
                                response.Message = "Order reject failed due to a Stripe processing error. Please try again later or contact support.";
                                response.Data = null;
                                return response;
                                
                            default:
                                _logger.Error($"Kitchen-UpdateOrderStatusAsync: The operation failed. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                await _unitOfWork.RollbackAsync(cancellationToken);
                                response.Status = 500;
                                response.Message = "Order reject failed due to a payment processing issue. Please try again later or contact support.";
                                response.Data = null;
                                return response;
                               
                        }
                    }
                    else
                    {
                        _logger.Error("KitchenOrderReject: Payment intent not found against this order for refund. orderid" + order.Id.ToString());
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 400;
                        response.Message = "Payment intent not found against this order";
                        return response;

                    }

                    // Once the order is rejected, its pending rider search is removed so that no
                    // rider is still being sought for it.
                    await _kitchenRepository.RemoveOrderRiderSearchAsync(order.Id, cancellationToken);

                    response.Message = "Order rejected sucessfully";
                }
                else if (updateOrderStatus.status == (int)OrderStatus.CANCELLED)
                {
                    // A cancel records the reason and sets CancelledBy to KITCHEN, then follows
                    // the same payment-intent path as a reject. The differences are in the
                    // Cancelled outcome and in the messages.
                    order.CancelReason = updateOrderStatus.reason;
                    order.CancelledBy = CancelledBy.KITCHEN;
                    string PaymentIntentId = await _orderRepository.GetOrdersPaymentIntentIdAsync(order.Id, cancellationToken);
                    if (!string.IsNullOrEmpty(PaymentIntentId))
                    {
                        string reason = "requested_by_customer";
                         var stripeResponse = await CancelOrRefundPaymentIntentAsync(PaymentIntentId, null, reason, cancellationToken);
                        switch (stripeResponse.Status)
                        {
                            case PaymentIntentOperationStatus.Cancelled:
                                _logger.Information($"Kitchen-UpdateOrderStatusAsync: The payment intent was successfully cancelled. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                // Unlike the reject branch, a Cancelled result here also clears
                                // IsPaid on a transaction that was paid, and stamps UpdatedAt. The
                                // refund fields are not set, because no money was captured and
                                // returned.
                                var paymentTransaction = await _userRepository.GetPaymentTransactionAsync(order.Id, cancellationToken);                               
                                if (paymentTransaction.IsPaid)
                                {
                                    paymentTransaction.IsPaid = false;
                                    paymentTransaction.UpdatedAt = DateTime.UtcNow;
                                     _userRepository.UpdatePaymentTransactionAsync(paymentTransaction);
                                }
                                break;
                            case PaymentIntentOperationStatus.Refunded:
                                _logger.Information($"Kitchen-UpdateOrderStatusAsync: The payment intent was successfully refunded. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                var PaymentTransaction = await _userRepository.GetPaymentTransactionAsync(order.Id, cancellationToken);                                
                                if (PaymentTransaction.IsPaid)
                                {
                                    PaymentTransaction.IsPaid = false;
                                    PaymentTransaction.IsRefunded = true;
                                    PaymentTransaction.RefundAmount = stripeResponse.Amount;
                                    PaymentTransaction.RefundDate = DateTime.UtcNow;
                                     _userRepository.UpdatePaymentTransactionAsync(PaymentTransaction);
                                }


                                break;
                            case PaymentIntentOperationStatus.NoActionNeeded:
                                _logger.Information($"Kitchen-UpdateOrderStatusAsync: No action was necessary for the payment intent. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                break;
                            // A Stripe failure rolls back before logging and returns 500, so the
                            // cancellation, reason and CancelledBy are all discarded.
                            case PaymentIntentOperationStatus.StripeFailed:
                                await _unitOfWork.RollbackAsync(cancellationToken);
                                _logger.Error($"Kitchen-UpdateOrderStatusAsync: There was an error processing the payment intent with Stripe. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                response.Status = 500;
                                response.Message = "Order cancel failed due to a Stripe processing error. Please try again later or contact support.";
                                response.Data = null;
                                return response;
                                
                            default:
                                _logger.Error($"Kitchen-UpdateOrderStatusAsync: The operation failed. PaymentIntentId: {PaymentIntentId}. OrderId: {order.Id}");
                                await _unitOfWork.RollbackAsync(cancellationToken);
                                response.Status = 500;
                                response.Message = "Order reject failed due to a payment processing issue. Please try again later or contact support.";
                                response.Data = null;
                                return response;
                        }
                       
                    }
                    else
                    {
                        // With no payment intent, the cancel is refused with 400 and rolled back,
                        // the same as a reject.
                        _logger.Error("KitchenOrderCancel: Payment intent not found against this order for refund. orderid" + order.Id.ToString());
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 400;
                        response.Message = "Payment intent not found against this order";
                        return response;

                    }

                    // The rider search is removed only after the payment step has succeeded or
                    // needed no action.
                    await _kitchenRepository.RemoveOrderRiderSearchAsync(order.Id, cancellationToken);

                    response.Message = "Order cancelled sucessfully";
                }

                else if (order.Status == OrderStatus.PLACED)
                {
                    // Moving to PLACED, which the message calls confirming, requires CookingTime.
                    // If it is null, .Value throws InvalidOperationException, which the outer
                    // catch turns into a 500 with a rollback.
                    order.CookingTime = updateOrderStatus.CookingTime.Value;
                    response.Message = "Order confiremd sucessfully";
                }




                else if (order.Status == OrderStatus.DELIVERED)
                {
                    // The kitchen can complete an order only if it was not already delivered,
                    // rejected or cancelled. Because order.Status now holds the target value, the
                    // old value from previousStatus is what gets checked here.
                    if (previousStatus == OrderStatus.DELIVERED || previousStatus == OrderStatus.REJECTED || previousStatus == OrderStatus.CANCELLED)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order can no longer be completed!";
                        return response;
                    }

                    // Orders delivered by Solvono cannot be completed by the kitchen. The same
                    // applies to any order with an assigned rider, which the next check enforces.
                    if (order.DeliverBy == OrderDeliverBy.Solvono)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order is not deliver by kitchen!";
                        return response;
                    }

                    if (order.RiderId.HasValue)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order can be completed by the assigned rider!";
                        return response;
                    }

                    // When a delivery photo is supplied, it is uploaded to the folder named by
                    // FilePaths:FoodImagesPath. The order stores a path built from that folder,
                    // the current UTC ticks and the file name, and only if storage returns
                    // statusCode 200. With no photo, DeliveredImage is set to an empty string.
                    if (updateOrderStatus.DeliveredImage != null)
                    {
                        var deliveryImage = updateOrderStatus.DeliveredImage;
                        var relativePath = _config["FilePaths:FoodImagesPath"]; // Define folder for food images
                        var url = relativePath + "/" + DateTime.UtcNow.Ticks.ToString() + deliveryImage.FileName;
                        var result = await _objectStorageService.CreateObject(relativePath, deliveryImage);
                        if (result.statusCode == 200)
                        {
                            order.DeliveredImage = url;
                        }
                    }
                    else
                    {
                        order.DeliveredImage = "";
                    }

                    // The ids and subtotal are copied out before the wallet postings. The fee
                    // percentages are taken from the order rather than the current zone settings,
                    // so later rate changes do not affect an order that has already been priced.
                    Guid OrderId=order.Id;
                    Guid KitchenId=order.KitchenId;
                    decimal orderSubTotal=order.SubTotal;
                    order.OrderCompletionTime = DateTime.UtcNow;
                    var KitchenServiceFees=new KitchenZoneDataViewModel();
                    KitchenServiceFees.ServiceFeeCommission = order.ServiceFeePercentage;
                    KitchenServiceFees.KitchenCommission = order.KitchenFeePercentage;
                    KitchenServiceFees.RiderCommission = order.RiderFeePercentage;
                   

                    if (KitchenServiceFees != null)
                    {
                        
                        // The percentages are whole numbers and are divided by 100. Example with
                        // SubTotal 200 and ServiceFeePercentage 5: the Solvono wallet is credited
                        // (5/100)*200 = 10 as an OrderServiceFee transaction.
                        var SolvonoWallet=await _userRepository.GetUserWalletAsync(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                        decimal SolvonoServiceFee= (KitchenServiceFees.ServiceFeeCommission/100)* orderSubTotal;
                        SolvonoWallet.Balance += SolvonoServiceFee;
                        WalletTransaction SolvonoTransaction = new WalletTransaction()
                        {
                            OrderId = OrderId,
                            WalletId = SolvonoWallet.Id,
                            Amount = SolvonoServiceFee,
                            TransactionType = TransactionType.OrderServiceFee,
                            Description = $"Order complete by kitchen. Solvono service fee {SolvonoServiceFee} added to solvono wallet against order: {order.InvoiceNo}",
                            TransactionDate = timenow,
                            Status = TransactionStatus.Completed
                        };
                        await _userRepository.AddWalletTransactionAsync(SolvonoTransaction, cancellationToken);


                        // The kitchen commission is also credited to the Solvono wallet and
                        // recorded against SolvonoWallet.Id. With KitchenFeePercentage 15 and
                        // SubTotal 200, that is 30.
                        var KitchenWallet = await _userRepository.GetKitchenWalletAsync(KitchenId, cancellationToken);
                        decimal KitchenCommission = (KitchenServiceFees.KitchenCommission / 100) * orderSubTotal;
                        SolvonoWallet.Balance += KitchenCommission;
                        WalletTransaction KitchenCommissionTransaction = new WalletTransaction()
                        {
                            OrderId = OrderId,
                            WalletId = SolvonoWallet.Id,
                            Amount = KitchenCommission,
                            TransactionType = TransactionType.OrderKitchenCommission,
                            Description = $"Order complete by kitchen. Solvono commission amount {KitchenCommission} from kitchen added to solvono wallet against order: {order.InvoiceNo}",
                            TransactionDate = timenow,
                            Status = TransactionStatus.Completed
                        };
                        await _userRepository.AddWalletTransactionAsync(KitchenCommissionTransaction, cancellationToken);

                        // The kitchen is paid the subtotal minus the commission minus the order
                        // discount. With 200, 30 and a 20 discount, kitchenFee = 150. The service
                        // fee above is not subtracted here.
                        kitchenFee = orderSubTotal - KitchenCommission - order.Discount;
                        KitchenWallet.Balance += kitchenFee;
                        WalletTransaction KitchenTransaction = new WalletTransaction()
                        {
                            OrderId = OrderId,
                            WalletId = KitchenWallet.Id,
                            Amount = kitchenFee,
                            TransactionType = TransactionType.OrderCompleted,
                            Description = $"You competed order: {order.InvoiceNo}. Order payment amount {kitchenFee} added to your wallet",
                            TransactionDate = timenow,
                            Status = TransactionStatus.Completed
                        };
                        await _userRepository.AddWalletTransactionAsync(KitchenTransaction, cancellationToken);

                        // Delivery money is split only when DeliveryFee is positive. With
                        // DeliveryFee 10 and RiderFeePercentage 20, Solvono gets 2 and the
                        // kitchen, which made the delivery, gets 8. Each side gets its own wallet
                        // transaction.
                        if (order.DeliveryFee > 0)
                        {
                            decimal DeliverySolvonoCommissionAmount = (KitchenServiceFees.RiderCommission / 100) * order.DeliveryFee;
                            kitchenRiderFee = order.DeliveryFee - DeliverySolvonoCommissionAmount;
                            KitchenWallet.Balance += kitchenRiderFee;
                            SolvonoWallet.Balance += DeliverySolvonoCommissionAmount;
                            WalletTransaction KitchenDeliveryTransaction = new WalletTransaction()
                            {
                                OrderId = OrderId,
                                WalletId = SolvonoWallet.Id,
                                Amount = DeliverySolvonoCommissionAmount,
                                TransactionType = TransactionType.OrderDeliverySolvonoCommission,
                                Description = $"Order complete by kitchen. Solvono kitchen delivery commission fee {DeliverySolvonoCommissionAmount} wallet add-up against order id: {order.InvoiceNo}",
                                TransactionDate = timenow,
                                Status = TransactionStatus.Completed
                            };
                            await _userRepository.AddWalletTransactionAsync(KitchenDeliveryTransaction, cancellationToken);
                            WalletTransaction KitchenDeliveryCreditTransaction = new WalletTransaction()
                            {
                                OrderId = OrderId,
                                WalletId = KitchenWallet.Id,
                                Amount = kitchenRiderFee,
                                TransactionType = TransactionType.OrderCompleted,
                                Description = $"You delivered order: {order.InvoiceNo}. Delivery fee amount {kitchenRiderFee} added to your wallet",
                                TransactionDate = timenow,
                                Status = TransactionStatus.Completed
                            };
                            await _userRepository.AddWalletTransactionAsync(KitchenDeliveryCreditTransaction, cancellationToken);
                        }
                      
                        // Both wallets are marked for update only after all balance changes. They
                        // are written by the SaveChangesAsync below, together with the order and
                        // the wallet transactions, inside the same transaction.
                        _userRepository.UpdateWalletAsync(SolvonoWallet);
                        _userRepository.UpdateWalletAsync(KitchenWallet);


                    }
                    // The rider search is removed for a completed kitchen delivery, as it is for a
                    // reject or cancel.
                    await _kitchenRepository.RemoveOrderRiderSearchAsync(order.Id, cancellationToken);

                    response.Message = "Order completed sucessfully";
                }




                // Every path that reaches this point shares one update. The order's new status,
                // reasons, times and image are saved with the payment and wallet changes, then
                // committed together.
                order.UpdatedAt = timenow;
                 await _orderRepository.UpdateAsync(order, cancellationToken);

                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
                // After this line the change is durable. A later exception still reaches the outer
                // catch, but the data has already been committed.
                commitStatus = true;

                // Notifications run in their own try, after the commit. A failure there is logged
                // as a warning and the response still reports 200.
                try
                {
                    if (order.Status == OrderStatus.DELIVERED)
                    {
                        // A delivered order notifies the kitchen of its total credit, kitchenFee +
                        // kitchenRiderFee (150 + 8 = 158 in the example above), and tells the
                        // customer. Every other status uses the general customer notification.
                        await SendKitchenOrderCompletedNotificationsAsync(order, kitchenFee+kitchenRiderFee, cancellationToken);
                    }
                    else
                    {
                        await SendCustomerOrderNotificationsAsync(order, cancellationToken);
                    }

                   
                }
                catch (Exception innerEx)
                {
                    _logger.Warning(innerEx, "Notification failed but order was created successfully.");
                }
                response.Status = 200;
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation and other errors both roll back and return 408 or 500, and the log
                // records whether the commit had already happened.
                _logger.Error($"Operation was canceled during updatecategoryasync. commitStatus: {commitStatus}");
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"An unexpected error occurred during UpdateOrderStatusAsync. commitStatus: {commitStatus}");
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;

          
        }

        /// <summary>
        /// Sends the push messages for an order the kitchen completed, one to the kitchen and one
        /// to the customer, and saves a notification record for each. It returns quietly when no
        /// recipient details are found. For each recipient, a failed push or a failed record save
        /// is logged and does not stop the other recipient.
        /// </summary>
        private async Task SendKitchenOrderCompletedNotificationsAsync(Order order,decimal kitchenWalletAddup, CancellationToken cancellationToken)
        {
            // The recipient details hold, for the kitchen and for the customer, whether a push is
            // wanted and the device token to use.
            var orderNotifyUsers = await _kitchenRepository.GetKitchenOrderStatusUpdateNotifyUsersDetailsAsync(order.Id, cancellationToken);
            if (orderNotifyUsers == null)
            {
                return;
            }

            if (orderNotifyUsers != null)
            {
                bool notificationsAdded = false;
                // The payload holds the invoice number, the status name and a type marker. The
                // next loop JSON-serializes each value, because a Firebase data payload accepts
                // only string values.
                var data = new Dictionary<string, object>
                {
                    { "Order", new { order.InvoiceNo, Status = order.Status.ToString() } },
                    { "type", "Order" }
                };

                // Assign to Firebase message
                var newData = new Dictionary<string, string>();
                if (data != null)
                {
                    foreach (KeyValuePair<string, object> entry in data)
                    {
                        string val = JsonConvert.SerializeObject(entry.Value);
                        newData.Add(entry.Key, val);
                    }
                }

                // This text goes both into the kitchen's push and into its stored notification,
                // and reports the wallet amount passed in.
                string message = $"Kitchen completed order. Amount {kitchenWalletAddup} has been added to your wallet.";
                // pushStatus records the outcome for each recipient: no push wanted, no usable
                // token, sent, or failed. It is reset for the customer below, and saved with each
                // notification record.
                NotificationPushStatus pushStatus = NotificationPushStatus.NoPushRequired;

                // === Kitchen Notification ===
                if (!orderNotifyUsers.Kitchen.Send_Push)
                {
                    pushStatus = NotificationPushStatus.NoPushRequired;
                }
                else if (string.IsNullOrEmpty(orderNotifyUsers.Kitchen.DeviceToken) || orderNotifyUsers.Kitchen.DeviceToken.Length <= 10)
                {
                    // A token that is empty or 10 characters or shorter is treated as missing, so
                    // no send is attempted.
                    pushStatus = NotificationPushStatus.NoDeviceToken;
                }
                else
                {
                    try
                    {

                        await _firebaseNotificationService.SendNotificationAsync(
                             orderNotifyUsers.Kitchen.DeviceToken,
                        NotificationConstants.OrderFirebaseNotification.NewOrder.Title, message, newData, cancellationToken);
                        pushStatus = NotificationPushStatus.SentSuccessfully;
                    }
                    catch (Exception ex)
                    {
                        pushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Completed Order by kitchen: Notification To kitchen. DeviceToken: {orderNotifyUsers.Kitchen.DeviceToken}");
                    }
                }

                try
                {
                    // The kitchen notification record is saved whatever the push result, with that
                    // result stored in Push.
                    var kitchenNotification = new AppKitchenNotification()
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = message,
                        OrderId = order.Id,
                        KitchenId = order.KitchenId,
                        Push = pushStatus
                    };

                    await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotification, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, $"Kitcchen completed order. Failed to save kitchen notification to the database.");
                }

                // === Customer Notification ===
               
                message = $"Order delivered by kitchen!";
                // The customer's stored Details is the short "Order delivered by kitchen!" text.
                // The push sends a longer thank-you message.
                if (!orderNotifyUsers.Customer.Send_Push)
                {
                    pushStatus = NotificationPushStatus.NoPushRequired;
                }
                else if (string.IsNullOrEmpty(orderNotifyUsers.Customer.DeviceToken) || orderNotifyUsers.Customer.DeviceToken.Length <= 10)
                {
                    pushStatus = NotificationPushStatus.NoDeviceToken;
                }
                else
                {
                    try
                    {
                        await _firebaseNotificationService.SendNotificationAsync(
                             orderNotifyUsers.Customer.DeviceToken,
                             NotificationConstants.OrderFirebaseNotification.NewOrder.Title, $"Your order has been successfully delivered by kitchen! Enjoy your meal, and thank you for choosing us!", newData, cancellationToken);
                        pushStatus = NotificationPushStatus.SentSuccessfully;
                    }
                    catch (Exception ex)
                    {
                        pushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Completed Order by kitchen: Notification To Customer. DeviceToken: {orderNotifyUsers.Customer.DeviceToken}");
                    }
                }

                try
                {
                    var customerNotification = new AppCustomerNotification()
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = message,
                        OrderId = order.Id,
                        CustomerId = order.CustomerId,
                        Push = pushStatus
                    };

                    await _kitchenRepository.AddCustomerNotificationAsync(customerNotification, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, $"Kitcchen completed order. Failed to save customer notification to the database.");
                }

                // Save once if either was added

                if (notificationsAdded)
                {
                    // The notification records are saved with a single SaveChangesAsync, and only
                    // if at least one was added. This save happens after the order's transaction
                    // has been committed, so it is separate from it.
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
            }

           

        }


    }

}
