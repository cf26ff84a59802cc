/*
 * Handles write operations on a kitchen account and its related records: verifying or rejecting a
 * kitchen, deleting a kitchen together with its owner user, editing promotions and deals, clearing
 * an order's pending rider searches and deleting chat threads. Each method reports its outcome as
 * a ResponseDto whose Status holds an HTTP code instead of throwing. Cancellation is mapped to 408
 * and any other exception to 500. Methods that change several tables open a unit-of-work
 * transaction and roll it back on failed lookups and in their catch blocks. Single-entity edits
 * rely on one SaveChangesAsync call. The caller's JWT user id is read wherever ownership or audit
 * fields are needed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.Extensions.Configuration;
using Solvono.Shared.Constants;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Threading;
using Hangfire.Storage;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.User;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    /// <summary>
    /// Sets the kitchen owner's user status from dto.Accepted. True marks the user Verified and
    /// stamps VerifiedAt, UpdatedAt and VerifiedById with the caller taken from the JWT. False
    /// marks the user UnVerified and only refreshes UpdatedAt and the reason. An unknown kitchen id
    /// gives 404.
    /// </summary>
    public async Task<ResponseDto<string>> VerifiedOrUnVerified(
     Guid kitchenId, KitchenRequestDto dto,
     CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<string>();
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            // The caller's id becomes VerifiedById below, so a token whose user id is not a GUID
            // ends the request with 401 before any kitchen is loaded.
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
            {
                _logger.Error($"\n\n Verified Kitchen  Status Invalid GUID! UserId: {UserId}");
                response.Status = StatusCodes.Status401Unauthorized;
                response.Message = "Invalid user ID format!";
                return response;
            }

            // The kitchen is loaded together with its User because the status being changed lives
            // on the user, not on the kitchen row.
            var getKitchen = await _kitchenRepository.GetKitchenWithUserAsync(kitchenId, true, cancellationToken);
            if (getKitchen == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = StatusCodes.Status404NotFound;
                response.Message = "No record found.";
                return response;
            }
            if (dto.Accepted)
            {
                getKitchen.User.Status = GlobalEnums.UserStatus.Verified;

                getKitchen.UpdatedAt = DateTime.UtcNow;
                getKitchen.VerifiedAt = DateTime.UtcNow;
                getKitchen.VerifiedById = UserId;
                // A null reason is stored as an empty string, here and in the rejection branch, so
                // this method never writes a null VerifiedReason.
                getKitchen.VerifiedReason = dto.Reason == null ? "" : dto.Reason;
                await _kitchenRepository.UpdateAsync(getKitchen, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // The change is committed before any notification work, so a push failure further
                // down cannot undo the verification.
                await _unitOfWork.CommitAsync(cancellationToken);
                var HandleKitchenVerfiedMessageDescription = dto.Accepted ? "Congratulations! Your account has been Verified. Welcome aboard!" : "We regret to inform you that your account application has been declined.";
                // Each payload value is JSON-serialized into the string map the notification
                // service takes. The plain string RequestVerfied is therefore sent with its JSON
                // quotes included, as "RequestVerfied".
                var data = new Dictionary<string, object> { { "type", "RequestVerfied" } };
                var jsonStringsDictionary = new Dictionary<string, string>();
                if (data is not null && data.Any())
                {
                    foreach (var x in data)
                    {
                        var jsonStr = JsonConvert.SerializeObject(x.Value);
                        jsonStringsDictionary.Add(x.Key, jsonStr);
                    }
                }
                //---------------SEND APP NOTIFICATION ----------
                if (getKitchen.User.Send_Push && !string.IsNullOrEmpty(getKitchen.DeviceToken) && getKitchen.DeviceToken.Length > 10)
                {
                    // A push is attempted only when the user has Send_Push on and the device token
                    // is non-empty and longer than 10 characters. A token of exactly 10 characters
                    // is skipped.
                    try
                    {
                        await _firebaseNotificationService.SendNotificationAsync(
                            getKitchen.DeviceToken,
                            NotificationConstants.OrderFirebaseNotification.KitchenVerified.Title,
                            HandleKitchenVerfiedMessageDescription,
                            jsonStringsDictionary,
                            cancellationToken);
                    }
                    catch (Exception)
                    {
                        // Don't fail the whole operation if push notification fails
                    }
                }
            }
            else
            {
                // Rejection leaves VerifiedAt and VerifiedById untouched and sends no push
                // notification.
                getKitchen.User.Status = GlobalEnums.UserStatus.UnVerified;
                getKitchen.UpdatedAt = DateTime.UtcNow;
                getKitchen.VerifiedReason = dto.Reason == null ? "" : dto.Reason;
                await _kitchenRepository.UpdateAsync(getKitchen, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
            }
            response.Status = StatusCodes.Status200OK;
            // Both outcomes return 200, so only the message tells an accepted kitchen from a
            // rejected one.
            response.Message = dto.Accepted ? "Kitchen Verified successfully" : "Kitchen UnVerified  sucessfully";
        }
        catch (OperationCanceledException)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during VerifiedORUnVerifiedRequestAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during VerifiedORUnVerifiedRequestAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Removes a kitchen and the user account behind it in one transaction. It deletes the timings,
    /// the images, the kitchen row, the owner's wallet and finally the user, then does a single
    /// save and commit. If any step throws, the rollback in the catch blocks undoes the whole set.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteKitchenByIdAsync(
      Guid kitchenId,
      CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<String>();

        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            // Fetch the kitchen along with related entities
            var kitchen = await _kitchenRepository.GetKitchenWithUserAsync(kitchenId, true, cancellationToken);

            // The kitchen is loaded only to confirm that it exists and to get its UserId for the
            // wallet and user deletes.
            if (kitchen == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = StatusCodes.Status404NotFound;
                response.Message = "No kitchen found with the given ID.";
                return response;
            }


            // Delete related KitchenTimings and KitchenImages
            await _kitchenRepository.DeleteKitchenTimingsAsync(kitchenId, cancellationToken);
            await _kitchenRepository.DeleteKitchenImagesAsync(kitchenId, cancellationToken);
            // Dependent timing and image rows are removed before the kitchen row, and the wallet
            // is removed before the user it belongs to.
            await _kitchenRepository.DeleteKitchenAsync(kitchenId, cancellationToken);
            await _userRepository.DeleteWalletAsync(kitchen.UserId, cancellationToken);
            await _userRepository.DeleteAsync(kitchen.UserId, cancellationToken);
            // Save changes
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);
            response.Status = StatusCodes.Status200OK;
            response.Message = "Kitchen deleted successfully.";
        }
        catch (OperationCanceledException)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during DeleteKitchenByIdAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during DeleteKitchenByIdAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred: " + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Copies the DTO onto an existing promotion through AutoMapper. Mapping onto the loaded
    /// instance changes only the fields covered by the mapping profile. The range check applies
    /// only to percentage discounts, and fixed-amount discounts are not range-checked here. There
    /// is no explicit transaction, only one SaveChangesAsync.
    /// </summary>
    public async Task<ResponseDto<string>> UpdatePromotionAsync(UpdateAppPromotionDto promotionDto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Fetch the promotion by ID
            var promotion = await _promotionRepository.GetByIdAsync(promotionDto.Id, cancellationToken: cancellationToken);
            if (promotion == null)
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Promotion not found."
                };
            }
            // The accepted percentage range is greater than 0 and at most 100. A Discount of 0 or
            // 101 returns 400, while 100 passes.
            if (promotionDto.Is_Percentage)
            {
                if (promotionDto.Discount <= 0 || promotionDto.Discount > 100)
                {
                    return new ResponseDto<string>
                    {
                        Status = StatusCodes.Status400BadRequest,
                        Message = "Percentage amount must be between 1 and 100!"
                    };
                }
            }
            // Map the updated values to the promotion entity
            _mapper.Map(promotionDto, promotion);

            // Save changes to the database
            await _promotionRepository.UpdateAsync(promotion, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new ResponseDto<string>
            {
                Status = StatusCodes.Status200OK,
                Message = "Promotion updated successfully."
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during BlockKitchen.");

            return new ResponseDto<string>
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out"
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while updating the promotion: " + ex.Message);
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while updating the promotion: " + ex.Message
            };
        }
    }

    /// <summary>
    /// Changes only the Status of an existing promotion to the value sent in the DTO. An unknown id
    /// yields 404, and no other field is touched.
    /// </summary>
    public async Task<ResponseDto<string>> UpdatePromotionStatusAsync(UpdateAppPromotionStatsDto updatePromotionDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var promotion = await _promotionRepository.GetByIdAsync(updatePromotionDto.Id, cancellationToken: cancellationToken);

            if (promotion == null)
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Promotion not found."
                };
            }

            // Update the promo code status
            promotion.Status = updatePromotionDto.status;

            // Save changes to the database
            await _promotionRepository.UpdateAsync(promotion, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new ResponseDto<string>
            {
                Status = StatusCodes.Status200OK,
                Message = "Promotion status updated successfully."
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during UpdatePromotionStatusAsync.");
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out"
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while updating the promotion status: " + ex.Message);
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while updating the promotion status: " + ex.Message
            };
        }
    }

    // Cancels all rider searches for orders search were made
    public async Task<ResponseDto<string>> CancelOrderRiderSearchAsync(Guid OrderId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A token whose user id is not a GUID, and an order that does not belong to a kitchen
            // owned by the caller, both return the same 404 as having no searches. The response
            // therefore does not show whether the order exists.
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId) || await _orderRepository.GetByIdAsync(OrderId, o => o.Kitchen.UserId == UserId, null, false, cancellationToken) == null)
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "No rider searches found."
                };
            }

            // Get rider search records associated with the order
            var riderSearches = await _kitchenRepository.GetOrderRiderSearchesAsync(OrderId, cancellationToken);

            // An order with no pending rider-search records also answers 404 instead of being
            // treated as already cleared.
            if (!riderSearches.Any())
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "No rider searches found."
                };
            }

            // Remove rider search records
            await _kitchenRepository.DeleteOrderRiderSearchesAsync(riderSearches, cancellationToken);
            // All of the order's search records are removed by this single SaveChangesAsync, with
            // no explicit transaction.
            await _unitOfWork.SaveChangesAsync();

            return new ResponseDto<string>
            {
                Status = StatusCodes.Status200OK,
                Message = "Order rider searches cleared successfully!"
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during CancelOrderRiderSearchAsync.");
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out"
            };
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"An error occurred while CancelRiderSearchAsync agianst orderid: {OrderId}");

            return new ResponseDto<string>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while cancel rider searches. " + ex.Message
            };
        }
    }

    /// <summary>
    /// Partially updates a deal: each nullable DTO field left null keeps the stored value, and each
    /// supplied value replaces it. The steps run in this order: name uniqueness, scalar fields, the
    /// From/To equality check, image upload, then food replacement. Only after the save is the old
    /// image removed and the deal re-read in the kitchen's time zone for the response.
    /// </summary>
    public async Task<ResponseDto<DealsViewModel>> UpdateDealAsync(UpdateDealDto dealdto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<DealsViewModel>();

        try
        {
            // **1. Authenticate User**
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
            {
                _logger.Error($"\n\n Update UpdateDealAsync Invalid GUID! UserId: {UserId}");
                response.Status = StatusCodes.Status401Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            var Deal = await _dealRepository.GetByIdAsync(dealdto.Id, null, null, false, cancellationToken);
            if (Deal is null)
            {
                response.Status = StatusCodes.Status404NotFound;
                response.Message = "Deal not found!";
                response.Data = null;
                return response;
            }
            // ✅ Validate Name
            if (dealdto.Name != null && dealdto.Name != Deal.Name)
            {
                // Name uniqueness is checked within the deal's own kitchen, and only when the name
                // actually changes, so resending the current name is not flagged. A clash returns
                // 404 as written.
                if (await _kitchenRepository.DealExistsAsync(Deal.KitchenId, dealdto.Name, cancellationToken))
                {
                    response.Status = StatusCodes.Status404NotFound;
                    response.Message = "deal already exists!";
                    response.Data = null;
                    return response;
                }
                Deal.Name = dealdto.Name;
            }

            // The caller's kitchen supplies the time zone that is used both to convert From and To
            // and to format the deal returned at the end.
            var KitchenData = await _kitchenRepository.GetUsersKitchenIdWithTimeZoneAsync(UserId, cancellationToken);
            if (dealdto.DiscountType.HasValue)
            {
                Deal.DiscountType = (GlobalEnums.DiscountType)dealdto.DiscountType.Value;
            }
            Deal.Discount = dealdto.Discount ?? Deal.Discount;
            if (dealdto.ItemAvailability.HasValue)
            {
                Deal.ItemAvailability = (GlobalEnums.ItemAvailability)dealdto.ItemAvailability.Value;
            }
            Deal.IsFreeDelivery = dealdto.IsFreeDelivery ?? Deal.IsFreeDelivery;

            // From and To arrive in the kitchen's local time and are stored in UTC. When the
            // kitchen has no time zone, a supplied value is dropped and the stored one is kept, so
            // the dates cannot be moved until a time zone is set.
            Deal.From = dealdto.From != null
                                       ? (string.IsNullOrEmpty(KitchenData.TimeZone) ? Deal.From : _timeZoneHelper.ConvertUserLocalTimeToUtc(KitchenData.TimeZone, dealdto.From.Value))
                                       : Deal.From;

            Deal.To = dealdto.To != null
               ? (string.IsNullOrEmpty(KitchenData.TimeZone) ? Deal.To : _timeZoneHelper.ConvertUserLocalTimeToUtc(KitchenData.TimeZone, dealdto.To.Value))
               : Deal.To;

            Deal.SheduleFrom = dealdto.SheduleFrom ?? Deal.SheduleFrom;
            Deal.SheduleTo = dealdto.SheduleTo ?? Deal.SheduleTo;
            // The check runs on the merged values. Sending only a From that equals the stored To
            // is rejected just as sending two equal values would be.
            if (Deal.From == Deal.To)
            {
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Dates cannot be same";
                response.Data = null;
                return response;
            }
            Deal.IsActive = dealdto.IsActive ?? Deal.IsActive;
            Deal.UpdatedAt = DateTime.UtcNow;

            //---------- Handle image picture -------
            string prevPath = string.Empty;

            // The new image is stored under the configured deal folder, with the current UTC tick
            // count put in front of the file name so repeat uploads of the same name do not
            // collide. Only a 200 from storage swaps Deal.Image and remembers the old path. Any
            // other result keeps the current image without reporting an error.
            if (dealdto.Image != null)
            {
                var formFile = dealdto.Image;
                var DealPicturePath = _config["FilePaths:DealImagesPath"];
                var DealPicPath = DealPicturePath + "/" + DateTime.UtcNow.Ticks.ToString() + formFile.FileName;
                //Uploading image to object storage
                var res = await _objectStorageService.CreateObject(DealPicPath, formFile);
                if (res.statusCode == 200)
                {
                    prevPath = Deal.Image;
                    Deal.Image = DealPicPath;
                }
            }
            // A null list leaves the deal's foods as they are, and an empty list is refused with
            // 404. A non-empty list must name only existing size variants. It then replaces the
            // whole set: the old DealFood rows are deleted before the new ones are added.
            if (dealdto.FoodSizeVariantIds != null)
            {
                var foodids = dealdto.FoodSizeVariantIds.ToList();
                if (!foodids.Any())
                {
                    response.Status = StatusCodes.Status404NotFound;
                    response.Message = "Food items are required!";
                    response.Data = null;
                    return response;
                }
                else
                {
                    var checkFoodExists = await _kitchenRepository.FoodSizeVariantsExistsAsync(foodids, cancellationToken);
                    if (!checkFoodExists)
                    {
                        response.Status = StatusCodes.Status404NotFound;
                        response.Message = "Foods missing!";
                        response.Data = null;
                        return response;
                    }
                    var dealFoods = foodids.Select(id => new DealFood
                    {
                        DealId = Deal.Id,
                        FoodSizeVariantId = id
                    }).ToList();

                    await _kitchenRepository.DeleteDealFoodsAsync(Deal.Id, cancellationToken);
                    await _kitchenRepository.AddDealFoodsAsync(dealFoods, cancellationToken);
                }
            }

            await _dealRepository.UpdateAsync(Deal, cancellationToken); // the deal was read untracked
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The old image is deleted only after the new path has been saved. A storage error
            // here is ignored, so it cannot turn a completed update into an error response.
            if (!String.IsNullOrEmpty(prevPath))
            {
                try
                {
                    _objectStorageService.RemoveObject(prevPath);
                }
                catch (Exception)
                {
                }
            }
            // The deal is re-read so the response shows the stored values rendered in the
            // kitchen's time zone, rather than the entity that was just edited.
            var result = await _kitchenRepository.GetDealAsync(Deal.Id, KitchenData.TimeZone, cancellationToken);
            response.Data = result;
            response.Status = StatusCodes.Status200OK;
            response.Message = "Deal updated sucessfully";
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during UpdateDealAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during UpdateDealAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Deletes a deal by id after removing its DealFood links, then saves once through the deal
    /// repository without a transaction. An unknown id gives 404.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteDealAsync(Guid Id, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string>();
        try
        {

            var category = await _dealRepository.GetByIdAsync(Id, cancellationToken: cancellationToken);
            if (category is null)
            {
                _logger.Error("Deal not found.");
                response.Status = StatusCodes.Status404NotFound;
                response.Message = "Deal not found!";
                return response;
            }
            await _kitchenRepository.DeleteDealFoodsAsync(Id, cancellationToken);
            await _dealRepository.DeleteAsync(Id, cancellationToken);
            await _dealRepository.SaveChangesAsync(cancellationToken);
            response.Status = StatusCodes.Status200OK;
            response.Message = "Deal deleted successfully.";
            response.Data = null;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during DeleteDealAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during DeleteDealAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        return response;
    }

    /// <summary>
    /// Deletes a batch of chat threads belonging to the caller's kitchen, either customer chats or
    /// rider chats depending on UserType, inside a transaction opened before the try block. The
    /// repository must confirm the ids against the kitchen before that branch deletes anything. A
    /// single rejected id therefore refuses the whole batch with 400.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteChatUserAsync(DeleteChatUserDto deleteChatUserDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string>();
        await _unitOfWork.BeginTransactionAsync(cancellationToken);
        try
        {

            // Only the Customer and Rider modes pass. The empty block lets these two fall through,
            // and every other mode is rolled back with 400.
            if (deleteChatUserDto.UserType == GlobalEnums.UserChatMode.Customer ||
                deleteChatUserDto.UserType == GlobalEnums.UserChatMode.Rider) { }
            else
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Wrong user type provided!";
                return response;
            }
            // Only a null list is refused here. An empty list goes on to the repository check.
            if (deleteChatUserDto.ChatIds == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Please select any chat to delete!";
                return response;
            }
            // Guid.Parse throws FormatException when the token's user id is not a GUID. That lands
            // in the general catch as a 500 with rollback, not as a 401.
            var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(Guid.Parse(await _jwtToken.ExtractUserId(cancellationToken)), cancellationToken);
            if (deleteChatUserDto.UserType == GlobalEnums.UserChatMode.Customer)
            {
                var chatIdsNotFound = await _kitchenRepository.CustomerChatIdsExistsAsync(KitchenId, deleteChatUserDto.ChatIds, cancellationToken);
                if (!chatIdsNotFound)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = StatusCodes.Status400BadRequest;
                    response.Message = "Some chat ids are wrong or doesn't exists";
                    return response;
                }
                await _kitchenRepository.DeleteChatCustomersAsync(deleteChatUserDto.ChatIds, cancellationToken);
            }
            if (deleteChatUserDto.UserType == GlobalEnums.UserChatMode.Rider)
            {
                var chatIds = await _kitchenRepository.RiderChatIdsExistsAsync(KitchenId, deleteChatUserDto.ChatIds, cancellationToken);
                if (!chatIds)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = StatusCodes.Status400BadRequest;
                    response.Message = "Some chat ids are wrong or doesn't exists";
                    return response;
                }
                await _kitchenRepository.DeleteChatRidersAsync(deleteChatUserDto.ChatIds, cancellationToken);
            }

            // The success response is filled in before saving. If SaveChangesAsync or CommitAsync
            // throws, the catch blocks overwrite it with 408 or 500.
            response.Status = StatusCodes.Status200OK;
            response.Data = null;
            response.Message = "Chat deleted successfully.";
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);
            return response;
        }
        catch (OperationCanceledException)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during DeleteChatUserAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during DeleteChatUserAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        return response;
    }
}
