/*
 * Lets the signed-in rider change their own address fields, lets a caller set any rider's account
 * status, and lets the signed-in rider claim an order that is ready for pickup. Each public method
 * turns failures into a ResponseDto status instead of throwing: 408 on cancellation, 500 with the
 * exception text on any other error. AcceptOrderAsync does every step inline: it validates,
 * assigns the rider, removes the order's search record, saves once and loads the order details.
 * AcceptOrderAsync1 runs the same checks and writes through AcceptOrderAndUpdateEntitiesAsync,
 * which reports its outcome as a tuple. It then calls SendOrderAcceptedNotificationsAsync, which
 * pushes to the kitchen, customer and rider and records each push through SendPushAndSaveAsync.
 */
using AutoMapper;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.AspNetCore.Http;
using Solvono.Infrastructure.Repositories;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Microsoft.IdentityModel.Tokens;
using Solvono.DataObject.Entities;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Services.NotificationService;
using Newtonsoft.Json;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        /// <summary>
        /// This is a partial update, and the response carries only the fields that were actually
        /// written. For example, a DTO with only PostCode set changes PostCode and returns Data
        /// containing just PostCode.
        /// </summary>
        public async Task<ResponseDto<ExpandoObject>> UpdateRiderAddressAsync(DataObject.DTOs.Rider.RiderLocationUpdateDto riderLocationUpdateDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<ExpandoObject>();
            // The ExpandoObject starts with no members, and each field branch below adds its own
            // member. An empty DTO therefore still saves and returns 200 with an empty object.
            dynamic dynamicResponse = new ExpandoObject();

            try
            {
                // The rider comes from the request token, not from the DTO. A token value that is
                // not a GUID returns 401 before any database access.
                var userIdString = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(userIdString, out Guid userId))
                {
                    _logger.Error("\n\n UpdateRiderAddressAsync: Invalid GUID!");

                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
            
                // Fetch the rider by user ID
                var rider = await _riderRepository.GetUserWithRiderAsync(userId,false, cancellationToken);

                // Update properties only if the incoming value is not null or empty
                if (!string.IsNullOrEmpty(riderLocationUpdateDto.Address))
                {
                    // A null or empty incoming value leaves the stored value untouched, so this
                    // endpoint cannot clear a field back to empty.
                    rider.Address = riderLocationUpdateDto.Address;
                    dynamicResponse.Address = rider.Address;
                }

                if (!string.IsNullOrEmpty(riderLocationUpdateDto.Address1))
                {
                    rider.Address1 = riderLocationUpdateDto.Address1;
                    dynamicResponse.Address1 = rider.Address1;
                }

                if (!string.IsNullOrEmpty(riderLocationUpdateDto.Address2))
                {
                    rider.Address2 = riderLocationUpdateDto.Address2;
                    dynamicResponse.Address2 = rider.Address2;
                }

                if (!string.IsNullOrEmpty(riderLocationUpdateDto.PostCode))
                {
                    rider.PostCode = riderLocationUpdateDto.PostCode;
                    dynamicResponse.PostCode = rider.PostCode;
                }

                if (!string.IsNullOrEmpty(riderLocationUpdateDto.LongitudeLatitude))
                {
                    rider.LongitudeLatitude = riderLocationUpdateDto.LongitudeLatitude;
                    dynamicResponse.LongitudeLatitude = rider.LongitudeLatitude;
                }

                // Save changes to the database
               await _riderRepository.UpdateAsync(rider,cancellationToken);
               // This method commits through _riderRepository, while the accept methods commit
               // through _unitOfWork.
               await _riderRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Rider address updated successfully";
                response.Data = dynamicResponse;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateRiderAddressAsync.");

                // Any OperationCanceledException is reported as a timeout, whether the token was
                // cancelled by a timeout or by the caller.
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "An unexpected error occurred during UpdateRiderAddressAsync.");

                response.Status = 500;
                // The raw exception message is appended to the text returned to the client.
                response.Message = "An unexpected error occurred: " + exception.Message;
            }

            return response;
        }
        /// <summary>
        /// The rider is chosen by the riderId argument, not by the token. The new status is written
        /// to the linked User record, which is loaded together with the rider.
        /// </summary>
        public async Task<ResponseDto<UpdateRiderStatusDto>> UpdateRiderStatusAsync(Guid riderId, GlobalEnums.UserStatus status, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<UpdateRiderStatusDto>();
            try
            {
                var rider = await _riderRepository.GetRiderWithUserAsync(riderId, true, cancellationToken);

                if (rider == null)
                {
                    _logger.Error("No record found.");
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;
                }
                // Block details are cleared whenever the current status is Blocked, whatever the
                // new status is. Setting Blocked again on a blocked rider also empties BlockById
                // and BlockReason.
                if (rider.User.Status == GlobalEnums.UserStatus.Blocked)
                {
                    rider.BlockById = null;
                    rider.BlockReason = "";
                }
                rider.User.Status = status;
                rider.User.UpdatedAt = DateTime.UtcNow;
                rider.UpdatedAt = DateTime.UtcNow;

                await _riderRepository.UpdateAsync(rider, cancellationToken);
                await _riderRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Rider status updated sucessfully";
                // The response echoes the rider id, the user's name and the status just stored.
                response.Data = new UpdateRiderStatusDto(rider.Id, rider.User.Name, rider.User.Status);
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during update rider status.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "An unexpected error occurred during update rider status.");

                response.Status = 500;
                response.Message = "An unexpected error occurred." + exception.Message;
            }
            return response;
        }
        /// <summary>
        /// The checks run in a fixed order and the first one that fails returns: token GUID, rider
        /// exists, order exists, order is Ready_For_Pickup, order not already held by this rider,
        /// order not held by another rider, rider available. Only after all of them pass are the
        /// order and rider changed and saved together. No notifications are sent here, unlike
        /// AcceptOrderAsync1.
        /// </summary>
        public async Task<ResponseDto<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel>> AcceptOrderAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel>();          

            try
            {
                var userIdString =await _jwtToken.ExtractUserId(cancellationToken);

                Guid userId;
                if (!Guid.TryParse(userIdString, out userId))
                {
                    _logger.Error($"\n\n AcceptOrderAsync Invalid GUID! UserId: {userId}");

                    return new ResponseDto<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }
                // The rider is looked up by the user id taken from the token.
                var rider = await _riderRepository.GetRiderAsync(userId, false, cancellationToken);

                if (rider == null)
                {
                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Rider not found!";
                    return response;
                }
                // Fetch the order by its ID
                var orderToDeliver = await _orderRepository.GetByIdAsync(OrderId, null, null, false, cancellationToken);

                if (orderToDeliver == null)
                {
                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order not found!";
                    return response;
                }
                // Only orders in Ready_For_Pickup can be claimed. Any other status returns 400.
                if (orderToDeliver.Status != OrderStatus.Ready_For_Pickup) // Ensure the correct status check
                {
                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order status is not ready for pickup!";
                    return response;
                }

                // This check runs before the general non-null check so that a rider who already
                // holds the order gets its own message.
                if (orderToDeliver.RiderId == rider.Id)
                {
                    orderToDeliver.RiderId = null;

                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order is already assigned to you!";
                    return response;
                }
                // An order held by any other rider is refused. Assignment goes to whichever rider
                // passes these checks first.
                if (orderToDeliver.RiderId != null)
                {
                    orderToDeliver.RiderId = null;

                    response.Data = null;
                    response.Status = 400;
                    response.Message = "Order is already assigned to a rider!";
                    return response;
                }
                
                // Ensure the rider is available before accepting the order
                bool riderIsAvailable = await _riderRepository.IsRiderAvailableAsync(rider.Id, cancellationToken);
                // Availability is checked only after all the order checks, so problems with the
                // order are reported ahead of this 404.
                if (!riderIsAvailable)
                {
                    response.Status = 404;
                    response.Message = "Rider status is unavailable for now!";
                    return response;
                }
                // Assign the rider to the order
                DateTime updateTime = DateTime.UtcNow;     
                // The same updateTime value stamps both the order and the rider.
                orderToDeliver.RiderId = rider.Id;          
                orderToDeliver.UpdatedAt = updateTime;

                // OrderPickIds is a comma-separated list of order ids. For an empty or blank value
                // with order A it becomes "A", and "A" plus order B becomes "A,B".
                if (string.IsNullOrWhiteSpace(rider.OrderPickIds))
                {
                    rider.OrderPickIds = OrderId.ToString();
                }
                else
                {
                    rider.OrderPickIds += $",{OrderId}";
                }

                // Update the order
                await _orderRepository.UpdateAsync(orderToDeliver, cancellationToken);

                // Update rider
                rider.UpdatedAt = updateTime;
                // The rider is left flagged as available after taking this order.
                rider.IsAvailable = true;
                await _riderRepository.UpdateAsync(rider, cancellationToken);

                // The search-record cleanup has its own try block. A failure while looking up or
                // removing it is only logged, and the save below still commits the assignment.
                try
                {
                    //delete order search rider
                    var orderSearchRider = await _riderRepository.GetOrderSearchRiderAsync(OrderId, false, cancellationToken);
                    if (orderSearchRider != null)
                    {
                        _riderRepository.RemoveOrderSearchRiderAsync(orderSearchRider);
                    }
                }
                catch (Exception removeException)
                {
                    _logger.Error(removeException, "An unexpected error occurred during AcceptOrderAsync, RemoveOrderSearchRiderAsync.");
                }

                // Save changes to the database
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Get Order Details
                var order = await _kitchenRepository.GetOrderDetailsWithFoodAsync(OrderId, cancellationToken);

                // Data is the detail view model from _kitchenRepository, loaded after the commit,
                // so it reflects the new assignment.
                response.Data =order;
                response.Status = 200;
                response.Message = "Order accepted sucessfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AcceptOrderAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "An unexpected error occurred during AcceptOrderAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + exception.Message;
            }
            return response;

        }

        /// <summary>
        /// This applies the same acceptance rules as AcceptOrderAsync through
        /// AcceptOrderAndUpdateEntitiesAsync. On failure it copies that helper's status and message
        /// into the response. On success it also sends notifications and returns the details they
        /// loaded.
        /// </summary>
        public async Task<ResponseDto<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel>> AcceptOrderAsync1(Guid OrderId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel>();

            try
            {
                // Only the flag, message and status code are used here. The returned rider and
                // order are ignored.
                var (update, rider, order, errorMessage, statusCode) = await AcceptOrderAndUpdateEntitiesAsync(OrderId, cancellationToken);

                if (!update)
                {
                    response.Status = statusCode;
                    response.Message = errorMessage;
                    return response;
                }

                // ✅ Send notification after successfully updating entities
                var orderData = await SendOrderAcceptedNotificationsAsync(OrderId, "Rider has accepted order" ,cancellationToken);


                // If sending notifications throws, the catch below returns 500, even though the
                // assignment was already saved by the helper.
                response.Data = orderData;
                response.Status = 200;
                response.Message = "Order accepted successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AcceptOrderAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "An unexpected error occurred during AcceptOrderAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + exception.Message;
            }

            return response;
        }

        /// <summary>
        /// Updates rider assignment for an order.
        /// </summary>
        private async Task<(bool update, Solvono.DataObject.Entities.Rider? rider, Solvono.DataObject.Entities.Order? order, string? errorMessage, int statusCode)> AcceptOrderAndUpdateEntitiesAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            // The result tuple reads update=false with a message and status code on any rejected
            // check, in which case nothing has been saved. On success it reads true, the rider and
            // order, a null message and 200.
            var userIdString = await _jwtToken.ExtractUserId(cancellationToken);
            if (!Guid.TryParse(userIdString, out var userId))
                return (false, null, null, "Invalid user ID format!", 401);

            var rider = await _riderRepository.GetRiderAsync(userId, false, cancellationToken);
            if (rider == null)
                return (false, null, null, "Rider not found!", 400);

            var order = await _orderRepository.GetByIdAsync(OrderId, null, null, false, cancellationToken);
            if (order == null)
                return (false, null, null, "Order not found!", 400);

            // The checks, messages and status codes match AcceptOrderAsync one for one, so both
            // endpoints report the same outcomes.
            if (order.Status != OrderStatus.Ready_For_Pickup)
                return (false, null, null, "Order status is not ready for pickup!", 400);

            if (order.RiderId == rider.Id)
                return (false, null, null, "Order is already assigned to you!", 400);

            if (order.RiderId != null)
                return (false, null, null, "Order is already assigned to a rider!", 400);

            if (!await _riderRepository.IsRiderAvailableAsync(rider.Id, cancellationToken))
                return (false, null, null, "Rider status is unavailable for now!", 404);

            // ✅ Update rider and order
            var updateTime = DateTime.UtcNow;
            order.RiderId = rider.Id;
            order.UpdatedAt = updateTime;
            rider.UpdatedAt = updateTime;
            rider.IsAvailable = true;
            // This is the same comma-separated append as in AcceptOrderAsync. Existing "A" with
            // order B gives "A,B".
            rider.OrderPickIds = string.IsNullOrWhiteSpace(rider.OrderPickIds)
                ? OrderId.ToString()
                : $"{rider.OrderPickIds},{OrderId}";

            await _orderRepository.UpdateAsync(order, cancellationToken);
            await _riderRepository.UpdateAsync(rider, cancellationToken);


            // ✅ Cleanup order search rider
            try
            {
                var orderSearchRider = await _riderRepository.GetOrderSearchRiderAsync(OrderId, false, cancellationToken);
                if (orderSearchRider != null)
                {
                    _riderRepository.RemoveOrderSearchRiderAsync(orderSearchRider);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error removing order search rider.");
            }

            // One save commits the order change, the rider change and the search-record removal
            // together.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return (true, rider, order, null, 200);
        }

        /// <summary>
        /// The order details are loaded once, and one payload is built and shared by all three
        /// recipients. The kitchen is notified first, then the customer, then the rider if one is
        /// attached. Each call to SendPushAndSaveAsync saves its own record. The loaded details are
        /// also the method's return value.
        /// </summary>
        private async Task<DataObject.DTOs.Order.RiderOrderNotificationDetailsViewModel> SendOrderAcceptedNotificationsAsync(Guid orderId, string message, CancellationToken cancellationToken)
        {
            var order = await _kitchenRepository.GetOrderDetailsWithFoodAsync(orderId, cancellationToken);

            // OrderFoods is serialized on its own and embedded as a string. The "Order" payload
            // therefore holds a nested JSON string rather than an array, and a client must parse
            // it a second time.
            var orderData = JsonConvert.SerializeObject(new
            {
                id = order.Id,
                kitchen = new
                {
                    id = order.Kitchen.Id,
                    name = order.Kitchen.Name,
                    image = order.Kitchen.Image,
                    geolocation = order.Kitchen.Geolocation,
                    distance = order.Kitchen.Distance,
                    address = order.Kitchen.Address,
                    rating = new
                    {
                        totalRatings = order.Kitchen.Rating.TotalRatings,
                        ratedByUsers = order.Kitchen.Rating.RatedByUsers,
                    }
                },
                customer = new
                {
                    Address = order.Customer.Address,
                    Geolocation = order.Customer.Geolocation,
                },
                OrderFood = JsonConvert.SerializeObject(order.OrderFoods),
                deliveryFee = order.DeliveryFee,
            });

            // Push data values are strings, so the whole order payload goes under one "Order" key,
            // alongside the notification "type".
            var newData = new Dictionary<string, string>
                {
                    ["Order"] = orderData,
                    ["type"] = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
                };

            // Send to Kitchen
            var kitchenNotification = new AppKitchenNotification
            {
                KitchenId = order.Kitchen.Id,
                OrderId = order.Id,
                Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                Details = message,
                Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
            };

            // The kitchen's Send_Push flag decides only whether a push is attempted. The kitchen
            // notification record is stored either way.
            await SendPushAndSaveAsync(order.Kitchen.DeviceToken, order.Kitchen.Send_Push, kitchenNotification, newData, cancellationToken);

            // Send to Customer
            var customerNotification = new AppCustomerNotification
            {
                CustomerId = order.Customer.Id,
                OrderId = order.Id,
                Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                Details = message,
                Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
            };

            await SendPushAndSaveAsync(order.Customer.DeviceToken, order.Customer.Send_Push, customerNotification, newData, cancellationToken);

            // Send to Rider
            if (order.Rider != null)
            {
                // This block is skipped when the loaded order has no Rider, and then no rider
                // record is stored.
                var riderNotification = new AppRiderNotification
                {
                    RiderId = order.Rider.Id,
                    OrderId = order.Id,
                    Title = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Title,
                    Details = message,
                    Type = NotificationConstants.OrderFirebaseNotification.OrderAccepted.Type,
                };

                await SendPushAndSaveAsync(order.Rider.DeviceToken, order.Rider.Send_Push, riderNotification, newData, cancellationToken);
            }

            return order;
        }

        /// <summary>
        /// The push status is chosen as follows: sendPush false gives NotSend; a null, empty or
        /// short token (10 characters or fewer, e.g. "abc") gives Fail_Empty_FCM; a send that
        /// throws gives Failed; otherwise Success. The record is then stored with that status.
        /// </summary>
        private async Task SendPushAndSaveAsync(string token, bool sendPush, object notification, Dictionary<string, string> newData, CancellationToken cancellationToken)
        {
            var pushStatus = NotificationPushStatus.NotSend;

            if (sendPush)
            {
                if (!string.IsNullOrEmpty(token) && token.Length > 10)
                {
                    try
                    {
                        // The push title and body are fixed values. The caller's message reaches
                        // only the stored record's Details.
                        await _firebaseNotificationService.SendNotificationAsync(
                            token,
                            NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                            "Your order has been accepted.",
                            newData,
                            cancellationToken
                        );
                        pushStatus = NotificationPushStatus.Success;
                    }
                    catch (Exception ex)
                    {
                        pushStatus = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Push failed for token {token}");
                    }
                }
                else
                {
                    pushStatus = NotificationPushStatus.Fail_Empty_FCM;
                }
            }

            // The Push assignment is resolved at runtime, so it works for any of the three
            // notification types. An object without a settable Push member would throw here.
            dynamic notif = notification;
            notif.Push = pushStatus;

            // The record's runtime type picks the repository method. An object of any other type
            // is not stored, but the save below still runs.
            if (notification is AppKitchenNotification kitchenNotif)
            {
                await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotif, cancellationToken);
            }
            else if (notification is AppCustomerNotification customerNotif)
            {
                await _kitchenRepository.AddCustomerNotificationAsync(customerNotif, cancellationToken);
            }
            else if (notification is AppRiderNotification riderNotif)
            {
                await _kitchenRepository.AddRiderNotificationAsync(riderNotif, cancellationToken);
            }

            // Each recipient's record is committed separately. If a later recipient fails, the
            // earlier records stay saved.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

    }
}
