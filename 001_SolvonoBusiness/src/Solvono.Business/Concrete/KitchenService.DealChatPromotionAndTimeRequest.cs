/*
 * Kitchen-side write operations for the signed-in kitchen user: creating deals, linking chat
 * partners and saving chat history, adding promotions, asking a customer for more cooking time on
 * an order, and opening or closing the kitchen. Each method reads the caller's user id from the
 * JWT, resolves the kitchen that user owns through the kitchen repository, validates the input,
 * writes entities and commits them with a save call. Results come back in a ResponseDto whose
 * Status holds an HTTP-like code and whose Message holds a text, and every method ends in a
 * catch-all that returns 500 with the exception text. Chat history can only be saved for a chat id
 * the repository confirms for the caller's kitchen, so AddChatUserAsync has to have created that
 * chat link first. The order time request commits its data before sending push notifications, so a
 * failed push or notification record never undoes the request.
 */
using AutoMapper;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.DataObject.Entities;
using Microsoft.Extensions.Configuration;
using Serilog;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.User;
using Microsoft.EntityFrameworkCore;
using Object = System.Object;
using Microsoft.EntityFrameworkCore.Infrastructure;

using Solvono.Infrastructure.Services.NotificationService;
using Solvono.DataObject.DTOs.Customer;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Newtonsoft.Json;
using GlobalEnums = Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Creates a deal for the caller's kitchen and returns it as read back from the repository.
        /// The checks run in this order: caller id, a non-empty food list, a name not yet used for
        /// this kitchen, every food size variant id known to the repository, From not equal to To,
        /// and a From date not before today. Only then is the entity built, an optional image
        /// uploaded, its times converted to UTC, and the deal and its food links saved together in
        /// one commit.
        /// </summary>
        public async Task<ResponseDto<DealsViewModel>> AddDealAsync(AddDealDto dealdto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<DealsViewModel>();
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n Update AddDealAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // ToList materialises the ids once, so the emptiness check and the DealFood
                // projection below read the same list; a null FoodSizeVariantIds makes ToList
                // throw, and the outer catch turns that into a 500.
                var foodids = dealdto.FoodSizeVariantIds.ToList();

                if (!foodids.Any())
                {
                    response.Status = 404;
                    response.Message = "Food items are required!";
                    response.Data = null;
                    return response;
                }

                // One call supplies both the kitchen id, which scopes the duplicate-name check and
                // owns the new deal, and the kitchen's time zone, which is used for the UTC
                // conversion and for reading the deal back.
                GetIdWithTimeZoneViewModel KitchenData = await _kitchenRepository.GetUsersKitchenIdWithTimeZoneAsync(UserId, cancellationToken).ConfigureAwait(false);
                if (await _kitchenRepository.DealExistsAsync(KitchenData.Id, dealdto.Name, cancellationToken).ConfigureAwait(false))
                {
                    response.Status = 404;
                    response.Message = "Deal already exists!";
                    response.Data = null;
                    return response;
                }

                if (!await _kitchenRepository.FoodSizeVariantsExistsAsync(foodids, cancellationToken).ConfigureAwait(false))
                {
                    response.Status = 404;
                    response.Message = "Foods missing!";
                    response.Data = null;
                    return response;
                }

                // Only exact equality is rejected here; a From later than To is not compared and
                // passes.
                if (dealdto.From == dealdto.To)
                {
                    response.Status = 400;
                    response.Message = "Dates cannot be same";
                    response.Data = null;
                    return response;
                }

                if (dealdto.From == dealdto.To)
                {
                    response.Status = 404;
                    response.Message = "Dates cannot be equal";
                    response.Data = null;
                    return response;
                }

                // Only the date part is compared, against the current UTC day, and it uses the
                // value as sent, before the time-zone conversion further down; a From on today's
                // UTC date passes whatever its hour, while one dated yesterday returns 400.
                if (dealdto.From.Date < DateTime.UtcNow.Date)
                {
                    response.Status = 400;
                    response.Message = "From date cannot be in the past. It must be today or a future date.";
                    response.Data = null;
                    return response;
                }

                // The mapper builds the entity, then both enum fields are set by casting the DTO's
                // numbers; a C# enum cast does not check the value, so a number outside the
                // defined members is stored as it is.
                var deal = _mapper.Map<Deal>(dealdto);
                deal.DiscountType = (GlobalEnums.DiscountType)dealdto.DiscountType;
                deal.ItemAvailability = (GlobalEnums.ItemAvailability)dealdto.ItemAvailability;

                //Image
                if (dealdto.Image != null)
                {
                    var file = dealdto.Image;
                    var folderPath = _config["FilePaths:DealImagesPath"];
                    // The storage key is the configured folder, a slash, the current UTC tick
                    // count and the original file name with no separator, e.g. folder "deals" and
                    // "a.png" give "deals/<ticks>a.png", so two uploads with the same file name
                    // get different keys.
                    var DealPicPath = folderPath + "/" + DateTime.UtcNow.Ticks.ToString() + file.FileName;
                    var result = await _objectStorageService.CreateObject(DealPicPath, file);
                    // Only a 200 from object storage sets the path; on any other status deal.Image
                    // keeps whatever the mapper gave it, and the deal is still saved.
                    if (result.statusCode == 200)
                    {
                        deal.Image = DealPicPath;
                    }
                }
                else
                {
                    // With no upload the deal is stored with an empty image path.
                    deal.Image = "";
                }

                // Convert User Local Time To UTC according to The Time Zone

                deal.From = !string.IsNullOrEmpty(KitchenData.TimeZone) ? _timeZoneHelper.ConvertUserLocalTimeToUtc(KitchenData.TimeZone, deal.From) : deal.From;
                // When the kitchen has no time zone, From and To are stored exactly as received;
                // otherwise both are treated as the kitchen's local time and turned into UTC.
                deal.To = !string.IsNullOrEmpty(KitchenData.TimeZone) ? _timeZoneHelper.ConvertUserLocalTimeToUtc(KitchenData.TimeZone, deal.To) : deal.To;

                deal.KitchenId = KitchenData.Id;
                // deal.Id is read right after AddAsync and before the single save below, so the
                // link rows take whatever Id the entity holds at this point.
                await _dealRepository.AddAsync(deal, cancellationToken);

                var dealFoods = foodids.Select(id => new DealFood
                {
                    DealId = deal.Id,
                    FoodSizeVariantId = id
                }).ToList();
                await _kitchenRepository.AddDealFoodsAsync(dealFoods, cancellationToken);

                // One save commits the deal and all its food links together, so a failure here
                // leaves neither in place.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // The response is read back through the repository with the kitchen's time zone
                // rather than mapped from the entity in memory.
                DealsViewModel addeddeal = await _kitchenRepository.GetDealAsync(deal.Id, KitchenData.TimeZone, cancellationToken);

                response.Data = addeddeal;
                response.Status = 200;
                response.Message = "Deal created sucessfully";
            }
            catch (OperationCanceledException)
            {
                // OperationCanceledException is caught before the general catch, so a cancelled
                // token reports 408 instead of 500.
                _logger.Error("Operation was canceled during AddDealAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddDealAsync.");
                response.Status = 500;
                // The exception text is appended directly to the message returned to the caller.
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Links a customer or a rider to the caller's kitchen as a chat partner, so that chat
        /// history can later be stored against that link. The user must exist in the matching role
        /// and must not already be linked to this kitchen; both failures return 400. On success
        /// Data stays null and only Status and Message are set.
        /// </summary>
        public async Task<ResponseDto<string>> AddChatUserAsync(AddChatUserDto addChatUserDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n AddChatUserAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken).ConfigureAwait(false);
                // Only Customer takes this branch; any other ChatMode value, not just Rider, is
                // handled as a rider.
                if (addChatUserDto.ChatMode == GlobalEnums.UserChatMode.Customer)
                {
                    //check if customer exists
                    if (!await _kitchenRepository.CustomerExistsAsync(addChatUserDto.UserId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Oop! Customer does not exist!";
                        return response;
                    }
                    //check if customer already added to chat
                    if (await _kitchenRepository.CustomerChatExistsAsync(KitchenId, addChatUserDto.UserId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Customer already added to chat!";
                        return response;
                    }
                    // The link records its creation time in UTC; nothing else about the chat is
                    // set here.
                    var chatCustomer = new KitchenCustomerChat
                    {
                        KitchenId = KitchenId,
                        CustomerId = addChatUserDto.UserId,
                        CreatedAt = DateTime.UtcNow
                    };
                    await _kitchenRepository.AddKitchenCustomerChat(chatCustomer, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    //check if rider exists
                    if (!await _kitchenRepository.RiderExistsAsync(addChatUserDto.UserId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Oop! Rider does not exist!";
                        return response;
                    }
                    //check if rider already added to chat
                    if (await _kitchenRepository.RiderChatExistsAsync(KitchenId, addChatUserDto.UserId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Rider already added to chat!";
                        return response;
                    }
                    var chatRider = new KitchenRiderChat
                    {
                        KitchenId = KitchenId,
                        RiderId = addChatUserDto.UserId,
                        CreatedAt = DateTime.UtcNow
                    };
                    await _kitchenRepository.AddKitchenRiderChat(chatRider, cancellationToken).ConfigureAwait(false);
                }
                // One save commits whichever link the branch added.
                await _kitchenRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "User added to chat successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddChatUser.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddChatUser.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Appends a batch of chat messages to an existing kitchen-customer or kitchen-rider chat.
        /// Unlike the other methods it reads the caller id with Guid.Parse, so a malformed id
        /// throws a FormatException and ends in the catch-all as 500 rather than 401. Each entry in
        /// Chatting becomes one history row carrying that entry's Mode and Message.
        /// </summary>
        public async Task<ResponseDto<string>> AddChatHistoryAsync(KitchenUserChattingDto kitchenUserChattingDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Both lists are created up front, but only the one matching the chat mode is
                // filled below.
                var customerHistory = new List<KitchenCustomerChatHistory>();
                var riderHistory = new List<KitchenRiderChatHistory>();

                // The mode is checked before any database call; here, unlike AddChatUserAsync, a
                // value that is neither Customer nor Rider is refused with 400.
                if (kitchenUserChattingDto.ChatMode != GlobalEnums.UserChatMode.Customer && kitchenUserChattingDto.ChatMode != GlobalEnums.UserChatMode.Rider)
                {
                    response.Status = 400;
                    response.Message = "Sorry! Wrong mode selected";
                    return response;
                }

                // An empty batch returns 400; a null Chatting throws inside Any and ends as 500.
                if (!kitchenUserChattingDto.Chatting.Any())
                {
                    response.Status = 400;
                    response.Message = "Sorry! Empty chat cannot be saved.";
                    return response;
                }
                var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(Guid.Parse(await _jwtToken.ExtractUserId(cancellationToken)), cancellationToken).ConfigureAwait(false);


                if (kitchenUserChattingDto.ChatMode == GlobalEnums.UserChatMode.Customer)
                {
                    //check if signed in user has chat with customer
                    if (!await _kitchenRepository.CustomerChatForHistoryExistsAsync(KitchenId, kitchenUserChattingDto.KitcheChatId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Failed! Chat does not exist!";
                        return response;
                    }
                    // One history row per message, in the order received; no timestamp is set on
                    // the rows here.
                    foreach (var chat in kitchenUserChattingDto.Chatting)
                    {
                        customerHistory.Add(new KitchenCustomerChatHistory
                        {
                            KitchenCustomerChatId = kitchenUserChattingDto.KitcheChatId,
                            Mode = chat.Mode,
                            Message = chat.Message,
                        });
                    }
                }
                else if (kitchenUserChattingDto.ChatMode == GlobalEnums.UserChatMode.Rider)
                {
                    //check if signed in user chat with rider
                    if (!await _kitchenRepository.RiderChatForHistoryExistsAsync(KitchenId, kitchenUserChattingDto.KitcheChatId, cancellationToken).ConfigureAwait(false))
                    {
                        response.Status = 400;
                        response.Message = "Failed! Chat does not exist!";
                        return response;
                    }
                    foreach (var chat in kitchenUserChattingDto.Chatting)
                    {
                        riderHistory.Add(new KitchenRiderChatHistory
                        {
                            KitchenRiderChatId = kitchenUserChattingDto.KitcheChatId,
                            Mode = chat.Mode,
                            Message = chat.Message

                        });
                    }
                }

                // Only one list can hold rows after the branches above, so the else-if simply
                // picks the filled one.
                if (customerHistory.Any())
                {
                    _kitchenRepository.AddKitchenCustomerChatHistory(customerHistory, cancellationToken);
                }
                else if (riderHistory.Any())
                {
                    _kitchenRepository.AddKitchenRiderChatHistory(riderHistory, cancellationToken);
                }

                // One save commits the whole batch of history rows.
                await _kitchenRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Chat history saved successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddChatHistoryAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddChatHistoryAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        //Kitchen AddPromotion
        public async Task<ResponseDto<AddedPromotionViewModel>> AddPromotionAsync(AddAppPromotionDto promotionDto, CancellationToken cancellationToken = default)
        {
            // Adds a promotion owned by the caller and the caller's kitchen and returns its new id
            // and promo code. Percentage discounts are range-checked first; the mapped promotion
            // then starts Active and gets a code from the shared promo code helper before it is
            // saved.
            var response = new ResponseDto<AddedPromotionViewModel>();
            try
            {
                //Current User
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n AddBannerAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // Only an explicit true triggers the range check, so a fixed-amount promotion,
                // false or null, accepts any Discount; for percentages 0 and 101 return 400, while
                // 100 passes.
                if (promotionDto.Is_Percentage == true)
                {
                    if (promotionDto.Discount <= 0 || promotionDto.Discount > 100)
                    {
                        response.Status = 400;
                        response.Message = "Percentage amount must be between 1 and 100!";
                        return response;
                    }
                }


                Guid kitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);
                var promotion = _mapper.Map<Promotion>(promotionDto);

                // New promotions always start Active, whatever the mapper set, and carry both the
                // user and the kitchen as owners.
                promotion.Status = GlobalEnums.OfferStatus.Active;
                promotion.UserId = UserId;
                promotion.KitchenId = kitchenId;
                promotion.PromoCode = Solvono.Shared.Helpers.GeneralHelpers.PromoCodeGeneratorHelper.GeneratePromoCode(8);

                await _promotionRepository.AddAsync(promotion, cancellationToken);
                // The promotion's Id is read after this save to build the response.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                // The response returns only the new id and the generated code, not the full
                // promotion.
                response.Data = new AddedPromotionViewModel() { Id = promotion.Id, PromoCode = promotion.PromoCode };
                response.Message = "Promotion added successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Kitchen: AddPromotionAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddPromotionAsync.");
                response.Status = 500;
                response.Message = "Error while adding promotion: " + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Asks the order's customer to accept a longer cooking time. After the caller and order
        /// checks, the extra time is added to the order at once, a Pending request with a
        /// two-minute expiry is stored, and both are committed. Only then are push notifications
        /// sent and notification rows saved for the customer and the kitchen. This method has no
        /// separate catch for cancellation: a cancellation before the notification block ends as
        /// 500, and one inside that block is only logged and still returns 200.
        /// </summary>
        public async Task<ResponseDto<string>> CreateOrderTimeRequestAsync(CreateOrderTimeRequestDto createOrderTimeRequestDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                //Current User
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n CreateOrderTimeRequestAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // The order is loaded by id alone; ownership is checked right after against the
                // caller's kitchen.
                var order = await _orderRepository.GetByIdAsync(createOrderTimeRequestDto.OrderId, cancellationToken: cancellationToken).ConfigureAwait(false);

                if (order == null)
                {
                    response.Status = 400;
                    response.Message = "Order not found!";
                    return response;
                }
                var userKitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken).ConfigureAwait(false);
                // An order of another kitchen gets the same 400 "Order not found!" as a missing
                // one.
                if (order.KitchenId != userKitchenId)
                {
                    response.Status = 400;
                    response.Message = "Order not found!";
                    return response;
                }
                // Only Rejected, Cancelled and Returned orders are refused; any other status goes
                // on to the time request.
                if (order.Status == GlobalEnums.OrderStatus.Rejected)
                {
                    response.Status = 400;
                    response.Message = "Failed! Order is rejected!";
                    return response;
                }
                else if (order.Status == GlobalEnums.OrderStatus.Cancelled)
                {
                    response.Status = 400;
                    response.Message = "Failed! Order is cancelled!";
                    return response;
                }
                else if (order.Status == GlobalEnums.OrderStatus.Returned)
                {
                    response.Status = 400;
                    response.Message = "Failed! Order is returned!";
                    return response;
                }


                // The extra time is added when the request is created, not when the customer
                // accepts it; e.g. a CookingTime of 20 with a request of 10 is saved as 30.
                order.CookingTime += createOrderTimeRequestDto.RquestTime;
                // the customer answers this request (order-time-request-accept) within the expiry time the message gives
                var timeRequest = new OrderTimeRequest { OrderId = order.Id, Status = GlobalEnums.Status.Pending, ExpiryTime = TimeSpan.FromMinutes(2), CreatedAt = DateTime.UtcNow };
                await _kitchenRepository.CreateOrderTimeRequestAsync(timeRequest, cancellationToken);

                // This save commits both the changed cooking time and the request, so
                // timeRequest.Id can be used in the push payload below.
                await _unitOfWork.SaveChangesAsync();


                // Everything from here on is best effort: any exception is logged by the catch at
                // the end of this block, and the response is still 200 because the request is
                // already saved.
                try
                {
                    var customerPushDetails = await _kitchenRepository.GetKitchenOrderStatusUpdateNotifyUsersDetailsAsync(order.Id, cancellationToken).ConfigureAwait(false);

                    // When the repository returns no details, no push is sent and no notification
                    // row is written.
                    if (customerPushDetails != null)
                    {

                        // The parts are joined with no separators, e.g. reason "Busy" and time 15
                        // give "BusyNew requst time is : 15Request expiry time is 02 minutes".
                        var message = createOrderTimeRequestDto.Reason;
                        message += $"New requst time is : {createOrderTimeRequestDto.RquestTime}";
                        message += "Request expiry time is 02 minutes";
                        //Customer Push
                        var CustomerData = new Dictionary<string, object>
                        {
                            { "Order",
                                new
                                {
                                  orderId = createOrderTimeRequestDto.OrderId.ToString(),
                                  orderTimeRequestId = timeRequest.Id.ToString(),
                                  invoiceNo = order.InvoiceNo,
                                  expectedTime = createOrderTimeRequestDto.RquestTime.ToString(),
                                  reason = createOrderTimeRequestDto.Reason,
                                }
                            },
                            { "type", (NotificationConstants.OrderFirebaseNotification.OrderTimeRequest.Type) }
                        };
                        // The push data is a string-to-string map, so every value is serialised to
                        // JSON text: the order object becomes a JSON object string, and a plain
                        // string value keeps its surrounding quotes.
                        var newData = new Dictionary<string, string>();
                        GlobalEnums.NotificationPushStatus customerPushStatus;

                        if (CustomerData != null)
                        {
                            foreach (var kvp in CustomerData)
                            {
                                string jsonString = JsonConvert.SerializeObject(kvp.Value);
                                newData.Add(kvp.Key, jsonString);
                            }
                        }

                        // Push status is chosen in order: opted out gives NotAllowed, then a null,
                        // empty or short token gives EmptyToken, and only after that is a send
                        // attempted.
                        customerPushStatus = GlobalEnums.NotificationPushStatus.NotAllowed;
                        string customerDeviceToken = customerPushDetails.Customer.DeviceToken;

                        if (!customerPushDetails.Customer.Send_Push)
                        {
                            customerPushStatus = GlobalEnums.NotificationPushStatus.NotAllowed;
                        }
                        else
                            if (string.IsNullOrEmpty(customerDeviceToken) || customerDeviceToken.Length <= 10)
                        {
                            customerPushStatus = GlobalEnums.NotificationPushStatus.EmptyToken;
                        }
                        else
                        {
                            try
                            {
                                // The title comes from the order-status-update constants while the
                                // data's type field comes from the order-time-request constants; a
                                // send that throws is logged and recorded as Failed instead of
                                // ending the method.
                                await _firebaseNotificationService.SendNotificationAsync(customerDeviceToken,
                                    NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Title,
                                    message, newData, cancellationToken).ConfigureAwait(false);
                                customerPushStatus = GlobalEnums.NotificationPushStatus.Sent;
                            }
                            catch (Exception ex)
                            {
                                customerPushStatus = GlobalEnums.NotificationPushStatus.Failed;
                                _logger.Error(ex, "CreateOrderTimeRequestAsync: Send notification to customer failed. DeviceToken: " + customerDeviceToken);
                            }
                        }

                        // The customer's notification row is saved whatever the push outcome,
                        // carrying that outcome in Push; if this save fails, only a warning is
                        // logged.
                        try
                        {
                            var notification = new AppCustomerNotification
                            {
                                Type = NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Type,
                                Title = NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Title,
                                Details = message,
                                OrderId = createOrderTimeRequestDto.OrderId,
                                CustomerId = order.CustomerId,
                                Push = customerPushStatus
                            };
                            await _kitchenRepository.AddCustomerNotificationAsync(notification, cancellationToken).ConfigureAwait(false);
                            await _kitchenRepository.SaveChangesAsync(cancellationToken);

                        }
                        catch (Exception ex)
                        {
                            _logger.Warning(ex, "Failed to save SendCustomerOrderNotificationsAsync to the database.");

                        }



                        //Kitchen Push

                        GlobalEnums.NotificationPushStatus kitchenPushStatus;

                        // The kitchen push repeats the customer steps with the same message and
                        // data; a null Customer or Kitchen in the details throws at its first use
                        // and skips the rest of the notification block.
                        string kitchenDeviceToken = customerPushDetails.Kitchen.DeviceToken;

                        if (!customerPushDetails.Kitchen.Send_Push)
                        {
                            kitchenPushStatus = GlobalEnums.NotificationPushStatus.NotAllowed;
                        }
                        else
                            if (string.IsNullOrEmpty(kitchenDeviceToken) || kitchenDeviceToken.Length <= 10)
                        {
                            kitchenPushStatus = GlobalEnums.NotificationPushStatus.EmptyToken;
                        }
                        else
                        {
                            try
                            {
                                await _firebaseNotificationService.SendNotificationAsync(kitchenDeviceToken,
                                    NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Title,
                                    message, newData, cancellationToken).ConfigureAwait(false);
                                kitchenPushStatus = GlobalEnums.NotificationPushStatus.Sent;
                            }
                            catch (Exception ex)
                            {
                                kitchenPushStatus = GlobalEnums.NotificationPushStatus.Failed;
                                _logger.Error(ex, "CreateOrderTimeRequestAsync: Send notification to kitchen failed. DeviceToken: " + kitchenDeviceToken);
                            }
                        }

                        try
                        {
                            // The kitchen's notification row is stored against the order's kitchen
                            // with the kitchen's own push outcome.
                            var kitchenNotification = new AppKitchenNotification
                            {
                                Type = NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Type,
                                Title = NotificationConstants.OrderFirebaseNotification.OrderStatusUpdate.Title,
                                Details = message,
                                OrderId = createOrderTimeRequestDto.OrderId,
                                KitchenId = order.KitchenId,
                                Push = kitchenPushStatus
                            };
                            await _kitchenRepository.AddKitchenNotificationAsync(kitchenNotification, cancellationToken).ConfigureAwait(false);
                            await _kitchenRepository.SaveChangesAsync(cancellationToken);

                        }

                        catch (Exception ex)
                        {
                            _logger.Warning(ex, "Failed to save SendCustomerOrderNotificationsAsync to the database.");

                        }

                    }

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "customerPushDetails: An unexpected error occurred during CreateOrderTimeRequestAsync.");
                }

                // 200 is set once the request is saved, whether or not any notification went out.
                response.Status = 200;
                response.Message = "Request time created successfully.";
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during CreateOrderTimeRequestAsync.");
                response.Status = 500;
                // The caller gets the exception text appended to a fixed prefix.
                response.Message = "Error while adding promotion: " + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Opens or closes the caller's kitchen. Asking for the state the kitchen is already in
        /// returns 400, e.g. true on an open kitchen gives "Kitchen is already open", so repeating
        /// a call is not silently accepted. On a change the new state is saved and returned in Data
        /// with 200.
        /// </summary>
        public async Task<ResponseDto<bool?>> UpdateAvailabilityStatusAsync(bool Status, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<bool?>();
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n Update GetKtichenAvailabilityStatusAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // A caller with no kitchen returns 404 before any state is compared.
                var kitchen = await _kitchenRepository.GetKitchenAsync(UserId, false, cancellationToken).ConfigureAwait(false);
                if (kitchen == null)
                {
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    response.Data = null;
                    return response;
                }

                if (kitchen.IsAvailable == Status)
                {
                    var state = Status ? "open" : "closed";
                    response.Status = 400;
                    response.Message = "Kitchen is already " + state;
                    response.Data = null;
                    return response;
                }

                kitchen.IsAvailable = Status;
                // UpdatedAt is stamped only when the state really changes, because the same-state
                // case has already returned.
                kitchen.UpdatedAt = DateTime.UtcNow;

                // UpdateAsync marks the kitchen as changed and the unit-of-work save commits it;
                // both run before the response is filled.
                await _kitchenRepository.UpdateAsync(kitchen).ConfigureAwait(false);
                await _unitOfWork.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

                response.Message = Status ? "Kitchen is open" : "Kitchen is closed";
                response.Data = Status;
                response.Status = 200;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetKtichenAvailabilityStatusAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetKtichenAvailabilityStatusAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
