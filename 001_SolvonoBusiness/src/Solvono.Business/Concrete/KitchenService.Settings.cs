/*
 * Handles kitchen settings and admin actions. Each method returns a ResponseDto whose Status holds
 * an HTTP-style code: 400 for bad input, 401 for an unparseable user id, 404 for a missing record,
 * 408 on cancellation and 500 otherwise. Most methods get the acting user from the JWT through
 * _jwtToken.ExtractUserId and load that user's kitchen, order, user or column row. They change a
 * few fields, stamp UpdatedAt with UTC time, then call UpdateAsync and SaveChangesAsync. Admin
 * methods take a kitchenId instead. BlockKitchen sets BlockById and BlockReason, and
 * UpdateKitchenStatusAsync clears them when the current status is Blocked. Only
 * ApproveOrRejectKitchenRequestAsync uses a _unitOfWork transaction and sends a push afterwards.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.Entities;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Constants;
using Solvono.Shared.Helpers.CalculateCharges;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.Infrastructure.Services.NotificationService;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Updates the caller's kitchen address and coordinates. The checks run in order:
        /// coordinate format, then token user id, then kitchen lookup. Each failure returns at once
        /// with its own status, so nothing is written unless all three pass.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateLocationAsync(LocationDto locationDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // The coordinate string is checked before any lookup, so a malformed value is
                // rejected with 400 even when the token or kitchen would also fail.
                if(!CalculateDistanceChargesHelper.IsValidLatitudeLongitude(locationDto.LongitudeLatitude))
                {
                    _logger.Error("\n\n UpdateLocationAsync Invalid Latitude Longitude provided : " + locationDto.LongitudeLatitude);
                    response.Status = 400;
                    response.Message = "Invalid coordinates provided! Please try again with valid coordinates.";
                    response.Data = null;
                    return response;
                }
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n UpdateLocation Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                // The kitchen is loaded with asNoTracking set, so the edits below reach the store
                // through the explicit UpdateAsync call followed by SaveChangesAsync.
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, asNoTracking: true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("Kitchen not found" + UserId.ToString());
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;
                }
                // Empty or null fields keep the stored value, so a partial update is possible. For
                // example, Address "" with new coordinates changes only LongitudeLatitude, while
                // the old address stays.
                kitchen.Address = !string.IsNullOrEmpty(locationDto.Address) ? locationDto.Address : kitchen.Address;
                kitchen.LongitudeLatitude = !string.IsNullOrEmpty(locationDto.LongitudeLatitude) ? locationDto.LongitudeLatitude : kitchen.LongitudeLatitude;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Location updated sucessfully";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateLocation.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateLocation.");
                response.Status = 500;
                // The exception text is appended with no separator, so a failure message "Timeout"
                // produces "An unexpected error occurred.Timeout".
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Sets the status on the user linked to a kitchen, looked up by kitchen id rather than by
        /// the caller's token. The response returns the kitchen id, name and the new status.
        /// </summary>
        public async Task<ResponseDto<UpdateKitchenStatusDto>> UpdateKitchenStatusAsync(Guid kitchenId, UserStatus status, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<UpdateKitchenStatusDto>();
            try
            {

                // The user is loaded with the kitchen because the status lives on kitchen.User,
                // not on the kitchen row.
                var kitchen = await _kitchenRepository.GetKitchenWithUserAsync(kitchenId, true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("No record found.");
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;

                }
                // The check uses the status before the change. Any update of a currently blocked
                // kitchen clears the blocker id and reason set by BlockKitchen, even when the new
                // status is Blocked again.
                if(kitchen.User.Status == UserStatus.Blocked)
                {
                    kitchen.BlockById = null;
                    kitchen.BlockReason = "";
                }
                kitchen.User.Status = status;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Kitchen status updated sucessfully";
                // The DTO is built after saving, so it reflects the status that was written.
                response.Data = new UpdateKitchenStatusDto(kitchen.Id, kitchen.Name, kitchen.User.Status);

            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Update Kitchen Status.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during Update Kitchen Status.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Overwrites the first kitchen-column row owned by the calling user with the posted
        /// values. It then returns every column row for that user, mapped to DTOs.
        /// </summary>
        public async Task<ResponseDto<List<KitchenColumnDto>>> UpdateKitchenColumnAsync(KitchenColumnDto kitchenColumn, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<List<KitchenColumnDto>>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen column Status Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                // Only the first row for the user is edited. If the user has no row yet, the
                // result is 404 and no new row is created.
                var kitchenColumn1 = await _kitchenColumnRepository.GetFirstRowByUserIdAsync(UserId, null, null, true, cancellationToken);

                if (kitchenColumn1 == null)
                {
                    _logger.Error("No record found.");
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;

                }

                // The posted DTO's field names differ from the entity's, for example KitchenName
                // maps to Name and SolvonoNum maps to solvonoNumber. The copy is written field by
                // field rather than through the mapper.
                kitchenColumn1.KitchenId = kitchenColumn.KitchenId;
                kitchenColumn1.Name = kitchenColumn.KitchenName;
                kitchenColumn1.OwnerName = kitchenColumn.OwnerName;
                kitchenColumn1.solvonoNumber = kitchenColumn.SolvonoNum;
                kitchenColumn1.TotalOrders = kitchenColumn.TotalOrders;
                kitchenColumn1.formattedCreatedAt = kitchenColumn.formattedCreatedAt;
                kitchenColumn1.Revenue = kitchenColumn.Revenue;
                kitchenColumn1.Commission = kitchenColumn.Commission;


                // UserId comes from the token, not from the posted DTO, so the row stays tied to
                // the caller.
                kitchenColumn1.UserId = UserId;
                await _kitchenColumnRepository.UpdateAsync(kitchenColumn1, cancellationToken);
                await _kitchenColumnRepository.SaveChangesAsync(cancellationToken);

                // The list is read again after saving, so the response includes the row just
                // written alongside any others for the same user.
                var kitchenStatusFlowResponse = await _kitchenColumnRepository.GetAllAsyncDetail(x => x.UserId == UserId, cancellationToken);

                var dto = _mapper.Map<List<KitchenColumnDto>>(kitchenStatusFlowResponse);
                response.Status = 200;
                response.Message = "Kitchen Column updated sucessfully";
                response.Data = dto;

            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Update Kitchen column Status.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during Update Kitchen column Status.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Sets which delivery modes the caller's kitchen offers.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateDeliveryTypeAsync(DeliveryType deliveryType, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // C# allows any integer to be cast to an enum, so a posted value outside Delivery,
                // Pickup and Both would otherwise be stored. This explicit check rejects such
                // values with 400 before any token or database work.
                if(deliveryType != DeliveryType.Delivery && deliveryType != DeliveryType.Pickup && deliveryType != DeliveryType.Both)
                {
                    response.Status = 400;
                    response.Message = "Invalid DeliveryType posted!";
                    return response;
                }
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen language Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                // Loaded without tracking like the other kitchen settings, so the change is saved
                // through the UpdateAsync and SaveChangesAsync pair.
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, asNoTracking: true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("Kitchen not found." + UserId.ToString());
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    return response;
                }

                kitchen.DeliveryType = deliveryType;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "kitchen delivery type updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateDeliveryType.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateDeliveryType.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Changes who delivers a single order. It is allowed only for an order that belongs to the
        /// caller's own kitchen.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateOrderDeliverTypeAsync(OrderDeliverByDto orderDeliverByDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Rejects enum values outside the three named members, which an integer cast could
                // otherwise produce.
                if(orderDeliverByDto.OrderDeliverBy != OrderDeliverBy.Kitchen && orderDeliverByDto.OrderDeliverBy != OrderDeliverBy.Solvono && orderDeliverByDto.OrderDeliverBy != OrderDeliverBy.CustomerPickup)
                {
                    response.Status = 400;
                    response.Message = "Invalid order deliver by posted!";
                    return response;
                }
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen language Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var order = await _orderRepository.GetByIdAsync(orderDeliverByDto.OrderId, null, null, tracking: false, cancellationToken);
                // A missing order and an order owned by another kitchen both return the same 404.
                // The caller's kitchen id is fetched only when the order exists, because the ||
                // operator short-circuits.
                if (order == null || order.KitchenId != await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken))
                {
                    _logger.Error($"UpdateOrderDeliverTypeAsync: Order not found. UserId:  {UserId} , OrderId: {orderDeliverByDto.OrderId}");
                    response.Status = 404;
                    response.Message = "Order not found.";
                    return response;
                }
                // The check reads the order's current value, not the requested one. An order set
                // to Kitchen can be moved to CustomerPickup, but once it is CustomerPickup every
                // later request here returns 400.
                if(order.DeliverBy == OrderDeliverBy.CustomerPickup)
                {
                    response.Status = 400;
                    response.Message = "Cannot update! Customer will self pickup the order";
                    return response;
                }

                order.DeliverBy = orderDeliverByDto.OrderDeliverBy;
                order.UpdatedAt = DateTime.UtcNow;
                await _orderRepository.UpdateAsync(order, cancellationToken);
                // The order change is registered on _orderRepository but saved through
                // _kitchenRepository.SaveChangesAsync.
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Order delivery by status updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateOrderDeliverTypeAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateOrderDeliverTypeAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Turns free delivery on or off for the caller's kitchen. Both true and false are valid,
        /// so there is no input check before the token step.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateFreeDeliveryAsync(bool FreeDelivery, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n UpdateItemDeliveryAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, asNoTracking: true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("Kitchen not found." + UserId.ToString());
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    return response;
                }
                kitchen.FreeDelivery = FreeDelivery;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Item delivery updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateItemDeliveryAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateItemDeliveryAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Replaces the caller's kitchen address with the posted string.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateAddressAsync(string address, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // IsNullOrEmpty rejects null and "" with 400, but a whitespace-only value such as
                // "  " passes and is stored.
                if(string.IsNullOrEmpty(address))
                {
                    response.Status = 400;
                    response.Message = "Invalid address posted!";
                    return response;
                }
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen UpdateAddressAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, asNoTracking: true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("kitchen not found." + UserId.ToString());
                    response.Status = 404;
                    response.Message = "kitchen not found.";
                    return response;
                }
                // Unlike UpdateLocationAsync, this sets only the address and leaves
                // LongitudeLatitude unchanged.
                kitchen.Address = address;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "kitchen address updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateAddressAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateAddressAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Stores the posted language string on the caller's kitchen. There is no check against a
        /// list of known languages, so any non-empty string is kept.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateLanguageAsync(string language, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Same rule as the address check: null and "" return 400, and whitespace-only text
                // is accepted.
                if (string.IsNullOrEmpty(language))
                {
                    response.Status = 400;
                    response.Message = "Invalid language posted!";
                    return response;
                }
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen language Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, asNoTracking: true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("kitchen not found." + UserId.ToString());
                    response.Status = 404;
                    response.Message = "kitchen not found.";
                    return response;
                }
                kitchen.Language = language;
                kitchen.UpdatedAt = DateTime.UtcNow;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "kitchen language updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during SendNotificationEmailAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during SendNotificationEmailAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Resolves the caller from the token and loads their user record. It returns 404 when none
        /// exists. Otherwise it passes the user to UpdateAsync and saves.
        /// </summary>
        public async Task<ResponseDto<string>> WalletWithDrawAsync(decimal amount, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen Status Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                // The user is read without tracking, so the repository's UpdateAsync is the route
                // by which it is written back.
                var user = await _userRepository.GetByIdAsync(UserId, null, null, tracking: false, cancellationToken);
                if (user == null)
                {
                    _logger.Error("User not found." + UserId.ToString());
                    response.Status = 404;
                    response.Message = "User not found.";
                    return response;
                }
                await _userRepository.UpdateAsync(user, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Notification push status updated sucessfully";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during SendNotificationPush.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during SendNotificationPush.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        public async Task<ResponseDto<string>> PingRidersForDeliveryAsync(KitchenRidersDto ridersDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                response.Status = 200;
                response.Message = "Delivery request has been shared to riders successfully";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during PingRidersForDeliveryAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during PingRidersForDeliveryAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Admin decision on a kitchen application. Acceptance activates the linked user. Rejection
        /// deletes the kitchen's timings, images, the kitchen, the owner's wallet and the owner's
        /// user record. Both branches run inside one unit-of-work transaction, and a push message
        /// follows when the user allows it.
        /// </summary>
        public async Task<ResponseDto<string>> ApproveOrRejectKitchenRequestAsync(Guid kitchenId,KitchenRequestDto dto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // The transaction opens before the first read, so every early return below must
                // roll back, and so must the catch blocks.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                var kitchen = await _kitchenRepository.GetKitchenWithUserAsync(kitchenId, true, cancellationToken);
                if (kitchen == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;

                }
                // Rejection is refused with 409 unless the user is Pending. Acceptance has no
                // status check, so it sets Active from any current status.
                if(!dto.Accepted && kitchen.User.Status != UserStatus.Pending)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "Cannot reject! Kitchen is not in pending state!";
                    return response;
                }
                if (dto.Accepted)
                {
                    kitchen.User.Status = UserStatus.Active;
                    kitchen.UpdatedAt = DateTime.UtcNow;
                    // A null Reason is stored as an empty string.
                    kitchen.ApprovalReason = dto.Reason != null ? dto.Reason : "";
                    await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                        // Changes are saved through the unit of work and then committed. The
                        // commit ends the transaction opened above.
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                    await _unitOfWork.CommitAsync(cancellationToken);
                }
                else
                {
                    await _userRepository.GetUserIdAgainstKitchenIdAsync(kitchenId, cancellationToken);
                    // Deletion order runs from the kitchen's dependent rows, to the kitchen, to
                    // the owner's wallet, and finally to the user itself.
                    await _kitchenRepository.DeleteKitchenTimingsAsync(kitchenId, cancellationToken);
                    await _kitchenRepository.DeleteKitchenImagesAsync(kitchenId, cancellationToken);
                    await _kitchenRepository.DeleteKitchenAsync(kitchenId, cancellationToken);
                    // kitchen.UserId is read from the entity loaded before the deletes, so it is
                    // still usable after the kitchen row is removed.
                    await _userRepository.DeleteWalletAsync(kitchen.UserId, cancellationToken);
                    await _userRepository.DeleteAsync(kitchen.UserId, cancellationToken);
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                    await _unitOfWork.CommitAsync(cancellationToken);
                }
                // The kitchen object stays in memory after a rejection. Its DeviceToken and
                // User.Send_Push can still be read below to send the decline message.
                var title = dto.Accepted
                                   ? "Congratulations! Your account has been approved. Welcome aboard!"
                                   : "We regret to inform you that your account application has been declined.";


                Dictionary<string, object>? customObject = new ()
                {
                    { "type", "AccountApproved" }
                };
                // FCM-style data payloads carry string values, so each entry is JSON-serialised.
                // The value "AccountApproved" becomes the JSON string literal, surrounding quotes
                // included.
                Dictionary<string, string> dataStringified = new Dictionary<string, string>();

                if (customObject != null)
                {
                    foreach (var entry in customObject)
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(entry.Value);
                        dataStringified.Add(entry.Key, json);
                    }
                }
                // A push is sent only when the user has push enabled and the device token is
                // non-empty and longer than 10 characters. Otherwise the method still returns 200.
                if (kitchen.User.Send_Push)
                {
                    if (!string.IsNullOrEmpty(kitchen.DeviceToken) && kitchen.DeviceToken.Length > 10)
                    {
                        // Send errors are caught here, so a failed push does not reach the outer
                        // handlers. This matters because those handlers would try a rollback after
                        // the commit and turn the result into 408 or 500.
                        try
                        {
                            // The push title is the new-order notification title constant, and the
                            // approval or decline sentence goes in as the message body.
                            await _firebaseNotificationService.SendNotificationAsync(
                                   kitchen.DeviceToken,
                                   NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                                   title,
                                   dataStringified,
                                   cancellationToken);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                response.Status = 200;
                response.Message = dto.Accepted?"Kitchen approved successfully":"Kitchen rejected and deleted sucessfully";

            }
            catch (OperationCanceledException)
            {
                // Rollback also runs when the failure comes after a commit, for example from the
                // push setup. It uses the same token that may already be cancelled.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during ApproveOrRejectKitchenRequestAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during ApproveOrRejectKitchenRequestAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Blocks a kitchen by id. The acting user from the token is recorded as the blocker, and
        /// the linked user's status becomes Blocked.
        /// </summary>
        public async Task<ResponseDto<string>> BlockKitchen(Guid kitchenId,KitchenRequestDto dto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                Guid UserId = new Guid();
                // The token id is required even though the target is given by kitchenId, because
                // it is stored as BlockById.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n Update Kitchen column Status Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                var kitchen = await _kitchenRepository.GetKitchenWithUserAsync(kitchenId, true, cancellationToken);
                if (kitchen == null)
                {
                    _logger.Error("No record found.");
                    response.Status = 404;
                    response.Message = "No record found.";
                    return response;

                }
                // These fields are cleared again by UpdateKitchenStatusAsync the next time the
                // status is changed while Blocked.
                kitchen.BlockById = UserId;
                kitchen.User.Status = UserStatus.Blocked;
                kitchen.UpdatedAt = DateTime.UtcNow;
                // dto.Reason is stored as given, so a null reason stays null here.
                // ApproveOrRejectKitchenRequestAsync, by contrast, turns null into "".
                kitchen.BlockReason = dto.Reason;
                await _kitchenRepository.UpdateAsync(kitchen, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Kitchen blocked sucessfully";

            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during BlockKitchen.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during BlockKitchen.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
