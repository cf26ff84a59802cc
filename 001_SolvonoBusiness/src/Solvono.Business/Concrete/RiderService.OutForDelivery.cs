/*
 * Moves an assigned order to out-for-delivery for the calling rider, lets a rider delete one of
 * their own documents along with its stored file, and provides two private helpers that notify the
 * kitchen, customer and rider about a completed or rider-cancelled order. The public methods read
 * the caller's id from the JWT, check ownership, stage changes through the repositories and commit
 * them with the shared unit of work before any side effect such as a push or an object-storage
 * removal. Every notification path follows one pattern: build a payload whose values are
 * JSON-encoded strings, pick a push status from the recipient's opt-in flag and device token,
 * attempt a Firebase push only when both allow it, then store a notification record carrying that
 * status. Failures after the main commit are logged rather than returned, so the response reflects
 * the state change and not whether delivery worked.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using System.Threading;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        /// <summary>
        /// OutforDeliveryAsync
        /// </summary>
        /// <param name="OrderId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns> 
        public async Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> OutforDeliveryAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            // Filled in step by step. Each early exit returns a 400 with Data null, and a success
            // leaves Status 200 with Data holding the order details loaded after the commit.
            var response = new ResponseDto<RiderOrderNotificationDetailsViewModel>();
            try
            {
                {
                    // Check if the parsed GUID is valid
                    if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var _userId))
                    {
                        // When TryParse fails, the out variable is left at Guid.Empty, so this log
                        // line always shows the empty GUID rather than the raw claim value.
                        _logger.Error($"\n\n OutforDeliveryAsync Invalid GUID! UserId: {_userId}");
                        // This is the one early exit that builds a fresh response instead of
                        // filling the shared one, and it reports 401 because the token itself
                        // could not be turned into a user id.
                        return new ResponseDto<RiderOrderNotificationDetailsViewModel>
                        {
                            Message = "Invalid user ID format!",
                            Status = 401
                        };
                    }

                    // The rider is looked up by the user id taken from the token, not by anything
                    // in the request, so a caller can only act as themselves.
                    var rider = await _riderRepository.GetRiderAsync(_userId, false, cancellationToken);
                    if (rider == null)
                    {
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Rider not found!";
                        return response;
                    }

                    // The order is loaded by the id from the request. Existence, status and
                    // assignment are then checked in that order, and the first failing check
                    // decides the message returned.
                    var order = await _orderRepository.GetByIdAsync(OrderId, null, null, false, cancellationToken);

                    if (order == null)
                    {
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order not found!";
                        return response;
                    }

                    // Only ReadyForPickup orders may move on. A second call on an order that is
                    // already OutForDelivery stops here with 400, so the delivery timestamp is not
                    // stamped twice.
                    if (order.Status != OrderStatus.ReadyForPickup)
                    {
                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order status is not ready for pickup!";
                        return response;
                    }

                    if (!order.RiderId.HasValue)
                    {
                        order.RiderId = null;

                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order is not assigned to any rider!";
                        return response;
                    }

                    // Both ids are Guid values here, so the comparison is lifted over the nullable
                    // RiderId, which the previous check already ensured has a value. An order
                    // assigned to a different rider is rejected.
                    if (order.RiderId != rider.Id)
                    {
                        order.RiderId = null;

                        response.Data = null;
                        response.Status = 400;
                        response.Message = "Order is not assigned to you!";
                        return response;
                    }

                    // Update order status to OutForDelivery  
                    var updateTime = DateTime.UtcNow;

                    // A single timestamp feeds OutForDeiveryTime, the order's UpdatedAt and the
                    // rider's UpdatedAt, so all three hold exactly the same instant.
                    order.Status = OrderStatus.OutForDelivery;
                    order.OutForDeiveryTime = updateTime;
                    order.UpdatedAt = updateTime;

                    // Both updates are only staged here. The following SaveChangesAsync commits
                    // order and rider together, so neither row is written without the other.
                    await _orderRepository.UpdateAsync(order, cancellationToken);

                    // The rider row changes only in UpdatedAt, which records that this rider acted
                    // on the order.
                    rider.UpdatedAt = updateTime;
                    await _riderRepository.UpdateAsync(rider, cancellationToken);

                    // Save changes to the database
                    await _unitOfWork.SaveChangesAsync(cancellationToken);

                    // Everything from here runs after the status change is committed. The catch
                    // below turns any exception, including a cancellation while sending, into a
                    // warning, so the caller still gets 200 because the order did move.
                    try
                    {
                        // Retrieve order details along with notification details
                        var acceptedOrder = await _kitchenRepository.GetOrderDetailsWithFoodAsync(OrderId, cancellationToken);
                        // Data is set before the payload is built, so if a later step throws, the
                        // response still carries the order details alongside the 200 status.
                        response.Data = acceptedOrder;

                        // Serialize OrderFoods
                        string orderFoods = JsonConvert.SerializeObject(acceptedOrder.OrderFoods);

                        // Prepare notification data
                        Dictionary<string, object> keyValuePairs = new()
                        {
                            { "Order", new
                                {
                                    acceptedOrder.Id,
                                    Kitchen= new
                                    {
                                        acceptedOrder.Kitchen.Id,
                                        acceptedOrder.Kitchen.Name,
                                        acceptedOrder.Kitchen.Image,
                                        acceptedOrder.Kitchen.Geolocation,
                                        acceptedOrder.Kitchen.Distance,
                                        acceptedOrder.Kitchen.Address,
                                        Rating = new
                                        {
                                            acceptedOrder.Kitchen.Rating.TotalRatings,
                                            acceptedOrder.Kitchen.Rating.RatedByUsers
                                        }
                                    },
                                    Address = new
                                    {
                                        acceptedOrder.Customer.Address,
                                        acceptedOrder.Customer.Geolocation,
                                    },
                                    OrderFoods = orderFoods,
                                    acceptedOrder.DeliveryFee
                                }
                            },
                            { NotificationConstants.Payload.TYPE, NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type }
                        };

                        // Push data must be string to string, so each value is JSON-encoded. For
                        // example, the anonymous Order object becomes one JSON object string, and
                        // a plain string value such as a type name gains surrounding quote
                        // characters.
                        Dictionary<string, string> newData = [];

                        // Serialize each value to ensure proper string conversion
                        if (keyValuePairs != null)
                        {
                            foreach (var kvp in keyValuePairs)
                            {
                                var jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(kvp.Value);
                                newData.Add(kvp.Key, jsonValue);
                            }
                        }

                        // General notification String
                        string notificationString = $"Rider is out for delivery. Order {acceptedOrder.InvoiceNo}.";

                        // Send notification User Kitchen
                        NotificationPushStatus notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                        // Token rule shared by all recipients in this file: Send_Push false gives
                        // DeviceUserNotifcationfalse; a null, empty or at most 10-character token
                        // gives InvalidDeviceToken; otherwise a push is attempted. A 10-character
                        // token is rejected, while an 11-character one is tried.
                        var kitchenDeviceToken = acceptedOrder.Kitchen.DeviceToken;
                        if (!acceptedOrder.Kitchen.Send_Push)
                        {
                            notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                        }
                        else if (string.IsNullOrEmpty(kitchenDeviceToken) || kitchenDeviceToken.Length <= 10)
                        {
                            notificationKitchenPushStatus = NotificationPushStatus.InvalidDeviceToken;
                        }
                        else
                        {
                            try
                            {
                                // Attempt to send notification
                                await _firebaseNotificationService.SendNotificationAsync(kitchenDeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notificationString, newData, cancellationToken);
                                notificationKitchenPushStatus = NotificationPushStatus.Sent;
                            }
                            catch (Exception ex)
                            {
                                // A failed send is recorded as Failed on the stored notification
                                // instead of stopping the method, so the customer and rider are
                                // still handled.
                                notificationKitchenPushStatus = NotificationPushStatus.Failed;
                                _logger.Error(ex, $"OutforDeliveryAsync: KitchenNotficattion: All retry attempts to send notification failed. OrderId: {OrderId} DeviceToken: {kitchenDeviceToken}");
                            }
                        }

                        // Save notification to database
                        try
                        {
                            // The record is stored whatever the push outcome, with Push holding
                            // that outcome, so the in-app notification list exists even when no
                            // push reached the device.
                            var kitchenNotificationItem = new AppKitchenNotification
                            {
                                Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
                                Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                                Details = "Rider is out for delivery",
                                OrderId = acceptedOrder.Id,
                                KitchenId = acceptedOrder.Kitchen.Id,
                                Push = notificationKitchenPushStatus
                            };

                            await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotificationItem, cancellationToken);
                            // Each recipient's record is committed separately, so a save error for
                            // the kitchen record is logged here and the customer and rider steps
                            // still run.
                            await _unitOfWork.SaveChangesAsync(cancellationToken);
                        }
                        catch (Exception dbEx)
                        {
                            _logger.Error(dbEx, "Failed to save rider order accept Send Kitchen OrderNotificationsAsync to the database.");
                        }

                        // Send notification User Customer
                        NotificationPushStatus notificationCustomerPushStatus;
                        // The customer branch repeats the kitchen logic with its own token, opt-in
                        // flag and message, which names the invoice number.
                        var CustomerDeviceToken = acceptedOrder.Customer.DeviceToken;
                        if (!acceptedOrder.Customer.Send_Push)
                        {
                            notificationCustomerPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                        }
                        else if (string.IsNullOrEmpty(CustomerDeviceToken) || CustomerDeviceToken.Length <= 10)
                        {
                            notificationCustomerPushStatus = NotificationPushStatus.InvalidDeviceToken;
                        }
                        else
                        {
                            try
                            {
                                // Attempt to send notification
                                await _firebaseNotificationService.SendNotificationAsync(CustomerDeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, $"Your order {acceptedOrder.InvoiceNo} is out for delivery", newData, cancellationToken);
                                notificationCustomerPushStatus = NotificationPushStatus.Sent;
                            }
                            catch (Exception ex)
                            {
                                notificationCustomerPushStatus = NotificationPushStatus.Failed;
                                _logger.Error(ex, $"OutforDeliveryAsync: Customer Notficattion: All retry attempts to send notification failed. OrderId: {OrderId} DeviceToken: {CustomerDeviceToken}");
                            }
                        }

                        // Save notification to database
                        try
                        {
                            // CustomerId comes from the reloaded order details, not from the
                            // entity updated earlier.
                            var customerNotificationItem = new AppCustomerNotification
                            {
                                Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
                                Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                                Details = $"Your order {acceptedOrder.InvoiceNo} is out for delivery",
                                OrderId = acceptedOrder.Id,
                                CustomerId = acceptedOrder.Customer.Id,
                                Push = notificationCustomerPushStatus
                            };

                            // The customer notification goes through the kitchen repository, which
                            // also stores the kitchen and rider notification records.
                            await _kitchenRepository.AddCustomerNotificationAsync(customerNotificationItem, cancellationToken);
                            await _unitOfWork.SaveChangesAsync(cancellationToken);
                        }
                        catch (Exception dbEx)
                        {
                            _logger.Error(dbEx, "Failed to save rider order accept Send Customer OrderNotificationsAsync to the database.");
                        }


                        // Send notification User Rider
                        if (acceptedOrder.Rider != null)
                        {
                            NotificationPushStatus notificationRiderPushStatus;
                            var RiderDeviceToken = acceptedOrder.Rider.DeviceToken;

                            if (!acceptedOrder.Rider.Send_Push)
                            {
                                notificationRiderPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                            }
                            else if (string.IsNullOrEmpty(RiderDeviceToken) || RiderDeviceToken.Length <= 10)
                            {
                                notificationRiderPushStatus = NotificationPushStatus.InvalidDeviceToken;
                            }
                            else
                            {
                                try
                                {
                                    // Attempt to send notification
                                    await _firebaseNotificationService.SendNotificationAsync(RiderDeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, $"Your are out for delivery with order {acceptedOrder.InvoiceNo}", newData, cancellationToken);
                                    notificationRiderPushStatus = NotificationPushStatus.Sent;
                                }
                                catch (Exception ex)
                                {
                                    notificationRiderPushStatus = NotificationPushStatus.Failed;
                                    _logger.Error(ex, $"OutforDeliveryAsync: Rider Notficattion: All retry attempts to send notification failed. OrderId: {OrderId} DeviceToken: {RiderDeviceToken}");
                                }
                            }

                            // Save notification to database
                            try
                            {
                                // RiderId is read from the reloaded details, which is non-null
                                // inside this block.
                                var riderNotificationItem = new AppRiderNotification
                                {
                                    Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
                                    Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                                    Details = $"Your are out for delivery with order {acceptedOrder.InvoiceNo}",
                                    OrderId = acceptedOrder.Id,
                                    RiderId = acceptedOrder.Rider.Id,
                                    Push = notificationRiderPushStatus
                                };

                                // Committed on its own like the kitchen and customer records, with
                                // failures only logged.
                                await _kitchenRepository.AddRiderNotificationAsync(riderNotificationItem, cancellationToken);
                                await _unitOfWork.SaveChangesAsync(cancellationToken);
                            }
                             catch (Exception dbEx)
                             {
                                _logger.Error(dbEx, "Failed to save rider order accept Send Rider OrderNotificationsAsync to the database.");
                            }

                        }
                    }
                    catch (Exception notifEx)
                    {
                        // Log the notification failure without affecting the main operation
                        _logger.Warning(notifEx, "Notification failed but order was created successfully.");
                    }


                    // Set after the notification block whether or not it threw, so 200 means only
                    // that the status change was saved.
                    response.Status = 200;
                    response.Message = "Order out for delivery sucessfully";


                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellations in the outer block land here, that is during lookup,
                // validation or the main save; cancellations during notifications were already
                // absorbed by the inner catch.
                _logger.Error($"Operation was canceled during OutforDeliveryAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"An unexpected error occurred during OutforDeliveryAsync.");
                response.Status = 500;
                // The exception text is appended to the message returned to the caller, so the
                // response shows the raw error description.
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// DeleteDocumentAsync
        /// </summary>
        /// <param name="DocumentId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<ResponseDto<string>> DeleteDocumentAsync(Guid DocumentId, CancellationToken cancellationToken)
        {
            // Ends as 401 for an unreadable user id, 404 when the document is missing or not
            // owned, 200 on success, and 408 or 500 on cancellation or an error.
            var response = new ResponseDto<string>();
            try
            {
                {
                    // Check if the parsed GUID is valid
                    if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var _userId))
                    {
                        _logger.Error($"\n\n DeleteDocumentAsync Invalid GUID! UserId: {_userId}");
                        response.Status = 401;
                        response.Message = "Invalid user ID format!";
                        response.Data = null;
                        return response;
                    }

                    // The rider and the document are both fetched before any check, so the single
                    // test below can cover all three failure cases at once.
                    var rider = await _riderRepository.GetRiderAsync(_userId, false, cancellationToken);
                    var riderDocuments = await _riderRepository.GetDocumentAsync(DocumentId, cancellationToken);
                    // A missing rider, a missing document, and a document owned by another rider
                    // all give the same 404, so the response does not reveal whether another
                    // rider's document exists.
                    if (riderDocuments == null || rider == null || riderDocuments.RiderId != rider.Id)
                    {
                        response.Status = 404;
                        response.Message = "Document not found!";
                        response.Data = null;
                        return response;
                    }

                    // The image path is copied before the entity is removed, so the stored file
                    // can still be found after the database row is gone.
                    var prevImage = riderDocuments.Image;

                    // Delete document
                    _riderRepository.DeleteDocumentAsync(riderDocuments);

                    // Save changes to the database
                    await _unitOfWork.SaveChangesAsync(cancellationToken);

                    // The database delete is committed first and the file is removed afterwards.
                    // If storage removal fails, the row is still gone and only a warning is
                    // logged, which can leave the object behind in storage.
                    if (!string.IsNullOrEmpty(prevImage))
                    {
                        // Delete the old image from object storage
                        try
                        {
                            // Called synchronously; any exception it throws is caught below and
                            // does not change the 200 result.
                            _objectStorageService.RemoveObject(prevImage);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warning($"DeleteDocumentAsync: Failed to delete object at path: {prevImage}, Exception: {ex.Message}");
                        }
                    }

                    // Reached only after the row deletion is saved, whether or not the stored file
                    // was removed.
                    response.Status = 200;
                    response.Message = "Document deleted sucessfully";
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the id lookup, fetches or save is reported as 408 with Data
                // left null.
                _logger.Error($"Operation was canceled during DeleteDocumentAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"An unexpected error occurred during DeleteDocumentAsync.");
                response.Status = 500;
                // As in the other public method, the exception message is appended to the text
                // returned to the caller.
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Loads the kitchen, customer and optional rider for the order, pushes a completion
        /// message to each that can receive one, and stages a notification record per recipient.
        /// Only one save runs at the end, unlike the per-record saves in OutforDeliveryAsync, and
        /// exceptions from the lookup or that final save reach the caller.
        /// </summary>
        async Task SendOrderCompletedNotificationsAsync(Order order, decimal kitchenWalletAddup, decimal riderWalletAddup, CancellationToken cancellationToken)
        {
            // Retrieve order notify users
            var notifyOrderViewModel = await _kitchenRepository.GetOrderNotifyUsersAsync(order.Id, cancellationToken);
            // When the order has no notify data, the method returns without sending anything or
            // staging any records.
            if (notifyOrderViewModel == null)
            {
                return;
            }

            if (notifyOrderViewModel != null)
            {
                bool notificationsAdded = false;

                // The payload holds only the invoice number and the order's current status name,
                // and its type value is the literal "Order" rather than a constant.
                Dictionary<string, object> keyValuePairs = new()
                {
                    { "Order", new { invoicNumber = order.InvoiceNo, status = order.Status.ToString()} },
                    { NotificationConstants.Payload.TYPE, "Order" }
                };

                // Same encoding as in OutforDeliveryAsync. For example, the type value "Order" is
                // stored as the seven-character string with its quotes included.
                Dictionary<string, string> newData = [];

                // Serialize each value to ensure proper string conversion
                if (keyValuePairs != null)
                {
                    foreach (var kvp in keyValuePairs)
                    {
                        var jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(kvp.Value);
                        newData.Add(kvp.Key, jsonValue);
                    }
                }

                // The decimal is printed with its own scale and the current culture, so 12.50m
                // appears as 12.50 while 12.5m appears as 12.5.
                string notificationString = $"Order completed by rider. Amount {kitchenWalletAddup} has been added to your wallet.";

                // Overwritten in every branch below; the initial value only satisfies definite
                // assignment.
                NotificationPushStatus notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;

                if (!notifyOrderViewModel.Kitchen.Send_Push)
                {
                    notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                }
                else if (string.IsNullOrEmpty(notifyOrderViewModel.Kitchen.DeviceToken) || notifyOrderViewModel.Kitchen.DeviceToken.Length <= 10)
                {
                    notificationKitchenPushStatus = NotificationPushStatus.InvalidDeviceToken;
                }
                else
                {
                    try
                    {

                        // Attempt to send notification
                        await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Kitchen.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notificationString, newData, cancellationToken);
                        // Set only when SendNotificationAsync returns without throwing; a throw
                        // leaves Failed instead.
                        notificationKitchenPushStatus = NotificationPushStatus.Sent;
                    }
                    catch (Exception ex)
                    {
                        notificationKitchenPushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Completed Order by rider: Notification To Kitchen. DeviceToken: {notifyOrderViewModel.Kitchen.DeviceToken}");
                    }
                }


                // Save notification to database
                try
                {
                    // Kitchen and order ids come from the passed-in order, not from the notify
                    // view model, so they match the entity the caller holds.
                    var kitchenNotificationItem = new AppKitchenNotification
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = $"Order completed by rider. Amount {kitchenWalletAddup} has been added to your wallet.",
                        OrderId = order.Id,
                        KitchenId = order.KitchenId,
                        Push = notificationKitchenPushStatus
                    };

                    // Only staged here; notificationsAdded records that the final save has
                    // something to write.
                    await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotificationItem, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, "rider cancelled order. Failed to save kitchen notification to the database.");

                }

                NotificationPushStatus notificationCustomerPushStatus;
                // Uses the same opt-in and token-length rule as the kitchen branch, with the token
                // from the notify view model.
                if (!notifyOrderViewModel.Customer.Send_Push)
                {
                    notificationCustomerPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                }
                else if (string.IsNullOrEmpty(notifyOrderViewModel.Customer.DeviceToken) || notifyOrderViewModel.Customer.DeviceToken.Length <= 10)
                {
                    notificationCustomerPushStatus = NotificationPushStatus.InvalidDeviceToken;
                }
                else
                {
                    try
                    {
                        // Attempt to send notification
                        await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Customer.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, $"Your order has been successfully delivered with our rider! Enjoy your meal, and thank you for choosing us!", newData, cancellationToken);
                        notificationCustomerPushStatus = NotificationPushStatus.Sent;
                    }
                    catch (Exception ex)
                    {
                        notificationCustomerPushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Cancel Order by rider: Notification To Customer. DeviceToken: {notifyOrderViewModel.Customer.DeviceToken}");
                    }
                }

                // Save notification to database
                try
                {
                    // CustomerId comes from the order entity, and Push records the outcome decided
                    // above.
                    var customerNotificationItem = new AppCustomerNotification
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = $"Order delivered with our rider!",
                        OrderId = order.Id,
                        CustomerId = order.CustomerId,
                        Push = notificationCustomerPushStatus
                    };

                    await _kitchenRepository.AddCustomerNotificationAsync(customerNotificationItem, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, "rider cancelled order. Failed to save customer notification to the database.");
                }


                // Notify rider
                if (notifyOrderViewModel.Rider != null)
                {
                    NotificationPushStatus notificationRiderPushStatus;
                    // Built once so the push body and the stored Details carry the same text,
                    // including the rider's wallet amount.
                    string notifyString = $"You have completed order: {order.InvoiceNo}. Amount {riderWalletAddup} has been added to your wallet.";

                    if (!notifyOrderViewModel.Rider.Send_Push)
                    {
                        notificationRiderPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                    }
                    else if (string.IsNullOrEmpty(notifyOrderViewModel.Rider.DeviceToken) || notifyOrderViewModel.Rider.DeviceToken.Length <= 10)
                    {
                        notificationRiderPushStatus = NotificationPushStatus.InvalidDeviceToken;
                    }
                    else
                    {
                        try
                        {
                            // Attempt to send notification

                            await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Rider.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notifyString, newData, cancellationToken);
                            notificationRiderPushStatus = NotificationPushStatus.Sent;
                        }
                        catch (Exception ex)
                        {
                            notificationRiderPushStatus = NotificationPushStatus.Failed;
                            _logger.Error(ex, $"Completed Order by rider: Notification To Rider. DeviceToken: {notifyOrderViewModel.Rider.DeviceToken}");
                        }
                    }

                    // Save notification to database
                    try
                    {
                        // order.RiderId!.Value throws when the order has no rider id. That
                        // exception is caught below and logged, so the rider record is skipped
                        // while the kitchen and customer records can still be saved.
                        var riderNotificationItem = new AppRiderNotification
                        {
                            Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                            Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                            Details = notifyString,
                            OrderId = order.Id,
                            RiderId = order.RiderId!.Value,
                            Push = notificationRiderPushStatus
                        };

                        await _kitchenRepository.AddRiderNotificationAsync(riderNotificationItem, cancellationToken);
                        notificationsAdded = true;
                    }
                    catch (Exception dbEx)
                    {
                        _logger.Warning(dbEx, "rider cancelled order. Failed to save kitchen notification to the database.");
                    }
                }

                // The single commit runs only if at least one record was staged, so when all three
                // staging calls fail no save is attempted.
                if (notificationsAdded)
                {
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
            }
        }



        /// <summary>
        /// Same flow as the completion helper, with cancellation wording, and the notification text
        /// variable is reassigned for each recipient. Exceptions from the notify lookup or the
        /// final save reach the caller.
        /// </summary>
        async Task SendOrderCancelNotificationsAsync(Order order, CancellationToken cancellationToken)
        {
            // Retrieve order notify users
            var notifyOrderViewModel = await _kitchenRepository.GetOrderNotifyUsersAsync(order.Id, cancellationToken);
            // When the order has no notify data, the method returns without sending anything or
            // staging any records.
            if (notifyOrderViewModel == null)
            {
                return;
            }

            if (notifyOrderViewModel != null)
            {
                bool notificationsAdded = false;

                // The status name is taken from the order as passed in, so the payload shows
                // whatever status the caller left on it.
                Dictionary<string, object> keyValuePairs = new()
                {
                    { "Order", new { invoicNumber = order.InvoiceNo, status = order.Status.ToString()} },
                    { NotificationConstants.Payload.TYPE, "Order" }
                };

                Dictionary<string, string> newData = [];

                // Serialize each value to ensure proper string conversion
                if (keyValuePairs != null)
                {
                    foreach (var kvp in keyValuePairs)
                    {
                        var jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(kvp.Value);
                        newData.Add(kvp.Key, jsonValue);
                    }
                }

                // This first value serves as both the kitchen push body and the kitchen record's
                // Details; it is replaced before the customer step.
                string notificationString = "Order cancelled by a rider. Searching a new rider now";

                NotificationPushStatus notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;

                if (!notifyOrderViewModel.Kitchen.Send_Push)
                {
                    notificationKitchenPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                }
                else if (string.IsNullOrEmpty(notifyOrderViewModel.Kitchen.DeviceToken) || notifyOrderViewModel.Kitchen.DeviceToken.Length <= 10)
                {
                    notificationKitchenPushStatus = NotificationPushStatus.InvalidDeviceToken;
                }
                else
                {
                    try
                    {

                        // Attempt to send notification
                        await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Kitchen.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notificationString, newData, cancellationToken);
                        // Reached only when the push call returned normally; a throw falls through
                        // to Failed.
                        notificationKitchenPushStatus = NotificationPushStatus.Sent;
                    }
                    catch (Exception ex)
                    {
                        notificationKitchenPushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Cancel Order by rider: Notification To Kitchen. DeviceToken: {notifyOrderViewModel.Kitchen.DeviceToken}");
                    }
                }


                // Save notification to database
                try
                {
                    // Details reuses the kitchen text above, so the stored record and the push
                    // match word for word.
                    var kitchenNotificationItem = new AppKitchenNotification
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = notificationString,
                        OrderId = order.Id,
                        KitchenId = order.KitchenId,
                        Push = notificationKitchenPushStatus
                    };

                    await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotificationItem, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, "rider cancelled order. Failed to save kitchen notification to the database.");

                }

                // Reassigned after the kitchen record is staged, so the kitchen record keeps the
                // earlier text and the customer gets this one.
                notificationString = "Rider cancelled. Searching a new rider now";

                NotificationPushStatus notificationCustomerPushStatus;
                if (!notifyOrderViewModel.Customer.Send_Push)
                {
                    notificationCustomerPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                }
                else if (string.IsNullOrEmpty(notifyOrderViewModel.Customer.DeviceToken) || notifyOrderViewModel.Customer.DeviceToken.Length <= 10)
                {
                    notificationCustomerPushStatus = NotificationPushStatus.InvalidDeviceToken;
                }
                else
                {
                    try
                    {
                        // Attempt to send notification
                        await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Customer.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notificationString, newData, cancellationToken);
                        // Set only after a successful push; a throw leaves Failed.
                        notificationCustomerPushStatus = NotificationPushStatus.Sent;
                    }
                    catch (Exception ex)
                    {
                        notificationCustomerPushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Cancel Order by rider: Notification To Customer. DeviceToken: {notifyOrderViewModel.Customer.DeviceToken}");
                    }
                }

                // Save notification to database
                try
                {
                    // CustomerId comes from the order entity, and Details holds the customer text.
                    var customerNotificationItem = new AppCustomerNotification
                    {
                        Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = notificationString,
                        OrderId = order.Id,
                        CustomerId = order.CustomerId,
                        Push = notificationCustomerPushStatus
                    };

                    await _kitchenRepository.AddCustomerNotificationAsync(customerNotificationItem, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception dbEx)
                {
                    _logger.Warning(dbEx, "rider cancelled order. Failed to save customer notification to the database.");
                }

                // Notify rider
                if (notifyOrderViewModel.Rider != null)
                {
                    NotificationPushStatus notificationRiderPushStatus;
                    // Reassigned again for the rider, inserting the invoice number; it feeds both
                    // the push body and the stored Details.
                    notificationString = $"You have cancelled order: {order.InvoiceNo}";

                    if (!notifyOrderViewModel.Rider.Send_Push)
                    {
                        notificationRiderPushStatus = NotificationPushStatus.DeviceUserNotifcationfalse;
                    }
                    else if (string.IsNullOrEmpty(notifyOrderViewModel.Rider.DeviceToken) || notifyOrderViewModel.Rider.DeviceToken.Length <= 10)
                    {
                        notificationRiderPushStatus = NotificationPushStatus.InvalidDeviceToken;
                    }
                    else
                    {
                        try
                        {
                            // Attempt to send notification

                            await _firebaseNotificationService.SendNotificationAsync(notifyOrderViewModel.Rider.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notificationString, newData, cancellationToken);
                            notificationRiderPushStatus = NotificationPushStatus.Sent;
                        }
                        catch (Exception ex)
                        {
                            notificationRiderPushStatus = NotificationPushStatus.Failed;
                            _logger.Error(ex, $"Cancel Order by rider: Notification To Rider. DeviceToken: {notifyOrderViewModel.Rider.DeviceToken}");
                        }
                    }

                    // Save notification to database
                    try
                    {
                        // As in the completion helper, a null RiderId makes .Value throw inside
                        // this try, so the rider record is skipped and a warning is logged.
                        var riderNotificationItem = new AppRiderNotification
                        {
                            Type = NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                            Title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                            Details = notificationString,
                            OrderId = order.Id,
                            RiderId = order.RiderId!.Value,
                            Push = notificationRiderPushStatus
                        };

                        await _kitchenRepository.AddRiderNotificationAsync(riderNotificationItem, cancellationToken);
                        notificationsAdded = true;
                    }
                    catch (Exception dbEx)
                    {
                        _logger.Warning(dbEx, "rider cancelled order. Failed to save kitchen notification to the database.");
                    }
                }

                // One commit for all staged records, skipped when nothing was staged.
                if (notificationsAdded)
                {
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
            }
        }
    }
}
