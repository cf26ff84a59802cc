/*
 * Two async members of the kitchen service. SendCustomerOrderNotificationsAsync loads the kitchen
 * and customer recipients of an order. For each recipient it tries a Firebase push and adds an
 * in-app notification row that records how the push went, saving through the unit of work when at
 * least one row was added. UpdatekitchenAsync opens a unit-of-work transaction, validates the
 * request and applies partial profile changes to the caller's kitchen. It then uploads a new
 * profile picture and gallery images to object storage, removes the selected gallery images,
 * commits, and builds a view model. Each early return inside the transaction rolls back first, and
 * the replaced profile picture is removed from storage only after the commit.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Extensions;
using Solvono.Shared.Helpers.CalculateCharges;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        private async Task SendCustomerOrderNotificationsAsync(Order order, CancellationToken cancellationToken)
        {
            // Fetches both the kitchen and the customer recipient records for the order in one
            // call; a null result ends the method with nothing sent or stored.
            var OrderNotifyUsers = await _kitchenRepository.GetKitchenOrderStatusUpdateNotifyUsersDetailsAsync(order.Id, cancellationToken);
            if (OrderNotifyUsers == null)
                return;

            if (OrderNotifyUsers != null)
            {
                // Becomes true when either notification insert succeeds, so the final
                // SaveChangesAsync runs only when there is at least one row to persist.
                var notificationsAdded = false;

                var message = $"You updated order {order.InvoiceNo} status to {order.Status}";

                var data = new Dictionary<string, object>
                {
                    { "Order", new { id = order.InvoiceNo,  status = order.Status.ToString() } },
                    { "type", "Order" },
                };

                // The push payload takes string values, so each entry is JSON-serialized: Order
                // becomes an object string such as {"id":...,"status":"Ready"}, and the plain
                // string "Order" becomes "\"Order\"" with its quotes.
                var newData = new Dictionary<string, string>();

                if (data != null)
                {
                    foreach (var item in data)
                    {
                        var serialized = JsonConvert.SerializeObject(item.Value);
                        newData.Add(item.Key, serialized);
                    }
                }

                // Records the kitchen push outcome for its notification row: NoPush when the
                // kitchen has Send_Push off, NoToken when the token is empty or 10 characters or
                // fewer, and Sent or Failed after an attempt.
                NotificationPushStatus push = NotificationPushStatus.NoPush;

                if (!OrderNotifyUsers.Kitchen.Send_Push)
                    push = NotificationPushStatus.NoPush;
                else if (String.IsNullOrEmpty(OrderNotifyUsers.Kitchen.DeviceToken) || !(OrderNotifyUsers.Kitchen.DeviceToken.Length > 10))
                    push = NotificationPushStatus.NoToken;
                else
                {
                    // A push failure is logged and stored as Failed instead of being thrown, so
                    // the kitchen row is still added and the customer step still runs.
                    try
                    {
                        await _firebaseNotificationService.SendNotificationAsync(OrderNotifyUsers.Kitchen.DeviceToken, Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, message, newData, cancellationToken);
                        push = NotificationPushStatus.Sent;
                    }
                    catch (Exception ex)
                    {
                        push = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Completed Order by rider: Notification To Kitchen. DeviceToken: {OrderNotifyUsers.Kitchen.DeviceToken}");
                    }
                }

                // An insert failure only logs a warning and leaves notificationsAdded unchanged,
                // so the customer notification still goes ahead.
                try
                {
                    AppKitchenNotification notification = new AppKitchenNotification()
                    {
                        Type = Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = message,
                        OrderId = order.Id,
                        KitchenId = order.KitchenId,
                        Push = push
                    };

                    await _kitchenRepository.AddKitchenNotificationAsync(notification, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "rider cancelled order. Failed to save kitchen notification to the database.");
                }


                // Order Status Update
                message = order.Status switch
                { 
                    GlobalEnums.OrderStatus.Pending => $"Your order {order.InvoiceNo} is being processed. We will update you soon.",
                    GlobalEnums.OrderStatus.Confirmed => $"Your order {order.InvoiceNo} has been confirmed. Thank you for your patience.",
                    GlobalEnums.OrderStatus.Preparing => $"Your order {order.InvoiceNo} is currently being prepared. We'll notify you when it's ready.",
                    GlobalEnums.OrderStatus.Ready => $"Your order {order.InvoiceNo} is now ready for pickup.",
                    GlobalEnums.OrderStatus.OnWay => $"Your order {order.InvoiceNo} is now on its way! Expect delivery soon.",
                    GlobalEnums.OrderStatus.Delivered => $"Your order {order.InvoiceNo} has been successfully delivered. Enjoy your purchase!",
                    GlobalEnums.OrderStatus.Cancelled => $"Your order {order.InvoiceNo} has been cancelled.",
                    GlobalEnums.OrderStatus.Rejected => $"We're sorry, but your order {order.InvoiceNo} has been rejected.",
                    _ => $"Your order {order.InvoiceNo} status is updated to {order.Status.ToString()}."
                };

                // The same push variable is reassigned for the customer under the same rules, and
                // message now holds the status-specific customer text, with a generic fallback for
                // statuses not listed.
                if (!OrderNotifyUsers.Customer.Send_Push)
                    push = NotificationPushStatus.NoPush;
                else if (String.IsNullOrEmpty(OrderNotifyUsers.Customer.DeviceToken) || !(OrderNotifyUsers.Customer.DeviceToken.Length > 10))
                    push = NotificationPushStatus.NoToken;
                else
                {
                    try
                    {
                        // The customer receives the same title and data payload as the kitchen;
                        // only the message text differs.
                        await _firebaseNotificationService.SendNotificationAsync(OrderNotifyUsers.Customer.DeviceToken, Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, message, newData, cancellationToken);
                        push = NotificationPushStatus.Sent;

                    }
                    catch (Exception ex)
                    {
                        push = NotificationPushStatus.Failed;
                        _logger.Error(ex, $"Cancel Order by rider: Notification To Customer. DeviceToken: {OrderNotifyUsers.Customer.DeviceToken}");
                    }
                }

                // The customer row is added independently of the kitchen row, so either one can be
                // stored when the other fails.
                try
                {
                    AppCustomerNotification notification = new AppCustomerNotification()
                    {
                        Type = Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Type,
                        Title = Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        Details = message,
                        OrderId = order.Id,
                        CustomerId = order.CustomerId,
                        Push = push
                    };

                    await _kitchenRepository.AddCustomerNotificationAsync(notification, cancellationToken);
                    notificationsAdded = true;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "rider cancelled order. Failed to save customer notification to the database.");
                }

                // Runs SaveChangesAsync when at least one of the two inserts succeeded; if both
                // failed, nothing is saved.
                if (notificationsAdded)
                {
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
            }
        }
        /// <summary>
        /// Applies a partial update to the kitchen of the user named in the JWT and reports the
        /// outcome through ResponseDto.Status instead of throwing.
        /// </summary>
        public async Task<ResponseDto<UpdateKitchenViewModel>> UpdatekitchenAsync(UpdateKitchenDto updateKitchenDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<UpdateKitchenViewModel>();

            // The transaction is opened before any work. Every return inside the try either rolls
            // back or commits, and both catch blocks roll back.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                // A user id that does not parse as a Guid yields 401; in that case UserId is
                // Guid.Empty in the log line.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n Update UpdatekitchenAsync Invalid GUID! UserId: {UserId}");
                    response.Status = StatusCodes.Status401Unauthorized;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation

                // Uses reflection over every public property of the DTO. Strings count as empty
                // when null or "", other types only when null. For example, Name = "" with every
                // other field null is rejected with 400.
                var properties = updateKitchenDto.GetType().GetProperties();

                bool isAllEmptyOrNull = properties.All(prop => prop.PropertyType == typeof(string)
                ? string.IsNullOrEmpty((string)prop.GetValue(updateKitchenDto))
                : prop.GetValue(updateKitchenDto) == null
                );

                if (isAllEmptyOrNull)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    response.Data = new UpdateKitchenViewModel();
                    response.Status = StatusCodes.Status400BadRequest;
                    response.Message = "No update data provided. Please include at least one field to update.";
                    return response;
                }

                // Coordinates are checked only when supplied, and in trimmed form, which is the
                // same form stored later.
                if (updateKitchenDto.LongitudeLatitude != null)
                {
                    if (!CalculateDistanceChargesHelper.IsValidLatitudeLongitude(updateKitchenDto.LongitudeLatitude.Trim()))
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);

                        response.Data = new UpdateKitchenViewModel();
                        response.Status = StatusCodes.Status400BadRequest;
                        response.Message = "Wrong coordinates posted!";
                        return response;
                    }
                }
                #endregion

                #region Kithen Detail
                // Loads the caller's kitchen together with its User; both are dereferenced below
                // without a null check.
                var kitchenUser = await _kitchenRepository.GetUserWithKitchenAsync(UserId, false, cancellationToken);

                // One timestamp is shared by the User and kitchen UpdatedAt values.
                var currentTime = DateTime.UtcNow;
                // OwnerName is applied only when non-empty, so an empty string leaves the owner's
                // name unchanged.
                if (!String.IsNullOrEmpty(updateKitchenDto.OwnerName))
                {
                    kitchenUser.User.Name = updateKitchenDto.OwnerName;
                    kitchenUser.User.UpdatedAt = currentTime;
                }

                // Null fields keep their current values through ??. Unlike OwnerName, an empty
                // string here overwrites the stored value.
                kitchenUser.Name = updateKitchenDto.Name ?? kitchenUser.Name;
                kitchenUser.PhoneNumber = updateKitchenDto.PhoneNumber ?? kitchenUser.PhoneNumber;
                // The stored coordinates are trimmed in both branches, so an unchanged value is
                // also normalized.
                kitchenUser.LongitudeLatitude = updateKitchenDto.LongitudeLatitude != null ? updateKitchenDto.LongitudeLatitude.Trim() : kitchenUser.LongitudeLatitude.Trim();
                kitchenUser.Address = updateKitchenDto.Address ?? kitchenUser.Address;
                kitchenUser.Biography = updateKitchenDto.Biography ?? kitchenUser.Biography;
                // The kitchen's UpdatedAt is set on every successful pass, even when only images
                // change.
                kitchenUser.UpdatedAt = currentTime;

                await _kitchenRepository.UpdateAsync(kitchenUser, cancellationToken);

                #endregion
                #region KitchenPic
                // prevImage stays empty unless a new picture upload succeeds, and that empty value
                // is what skips the deletion after commit.
                string prevImage = string.Empty;
                if (updateKitchenDto.Image != null)
                {
                    var uploadedFile = updateKitchenDto.Image;
                    var filePath = _config["FilePaths:KitchenImagesPath"];
                    // The object key puts the current UTC tick count before the original file
                    // name. For example, ticks 638000000000000000 and photo.jpg give
                    // {path}/638000000000000000photo.jpg, so same-named uploads get distinct keys
                    // unless the ticks match.
                    string KitchenPicPath = $"{filePath}/{DateTime.UtcNow.Ticks.ToString() + uploadedFile.FileName}";

                    var uploadPic = await _objectStorageService.CreateObject(KitchenPicPath, uploadedFile);

                    // Any status other than 200 keeps the old picture, and the update continues
                    // without an error.
                    if (uploadPic.statusCode == 200)
                    {
                        prevImage = kitchenUser.Image;
                        kitchenUser.Image = KitchenPicPath;
                    }
                }
                #endregion

                #region Kitchen Images
                // New images are uploaded in order; the first upload that does not return 200
                // rolls back and returns the storage status code and message.
                if (updateKitchenDto.New_Images != null && updateKitchenDto.New_Images.Count() > 0)
                {
                    List<KitchenImage> newkitchenImages = new List<KitchenImage>();

                    var kichenimages = updateKitchenDto.New_Images;

                    for (int i = 0; i < kichenimages.Count(); i++)
                    {
                        var postkitchenImage = new KitchenImage() { KitchenId = kitchenUser.Id };

                        var upfile = kichenimages[i];
                        var filePath = _config["FilePaths:KitchenImagesPath"];
                        string KitchenPicPath = $"{filePath}/{DateTime.UtcNow.Ticks.ToString() + upfile.FileName}";

                        var uploadPic = await _objectStorageService.CreateObject(KitchenPicPath, upfile);

                        if (uploadPic.statusCode == 200)
                        {
                            postkitchenImage.Path = KitchenPicPath;
                            newkitchenImages.Add(postkitchenImage);
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);

                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                    }
                    // Image rows are added only after every upload in the loop has returned 200.
                    await _kitchenRepository.AddKitchenImages(newkitchenImages, cancellationToken);
                }

                if (updateKitchenDto.PreviousImages != null && updateKitchenDto.PreviousImages.Any())
                {
                    // The requested ids are filtered to images that belong to this kitchen, so ids
                    // of other kitchens' images are dropped before paths are fetched.
                    Guid[] prevImageIds = (await _kitchenRepository.GetKitchenImagesAsync(v => v.KitchenId == kitchenUser.Id && updateKitchenDto.PreviousImages.Contains(v.Id), null, true, cancellationToken)).Select(v => v.Id).ToArray();
                    List<string> paths = await _kitchenRepository.GetKitchenImagesPathsAsync(prevImageIds, cancellationToken);

                    // If no requested id matches, or no paths come back, the transaction is rolled
                    // back and 400 is returned.
                    if (prevImageIds.Any() && paths.Any())
                    {
                        await _kitchenRepository.DeleteKitchenImages(prevImageIds, cancellationToken);

                        // Storage removal happens before the commit. Null paths are skipped, and a
                        // failure only logs a warning, so the remaining objects are still
                        // attempted.
                        var validPaths = paths.Where(p => p != null);
                        foreach (var path in validPaths)
                        {
                            try
                            {
                                _objectStorageService.RemoveObject(path);
                            }
                            catch (Exception ex)
                            {
                                _logger.Warning("Failed to delete object at path: " + path + ", Exception: " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = StatusCodes.Status400BadRequest;
                        response.Message = "Deleting images noot founded!";
                        return response;
                    }
                }

                #endregion

                // Saves the pending repository changes inside the transaction, then commits it.
                await _kitchenRepository.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                // The replaced profile picture is removed only once the commit has succeeded, and
                // any storage error there is ignored.
                if(updateKitchenDto.Image != null && !String.IsNullOrEmpty(prevImage))
                {
                    try { _objectStorageService.RemoveObject(prevImage); }
                    catch (Exception e) { }
                }

                // Builds the result from the in-memory entity. An exception here is logged, and
                // the method still returns 200 with whichever fields were already filled.
                UpdateKitchenViewModel kitchenDetails = new UpdateKitchenViewModel();
                try
                {
                    kitchenDetails.Name = kitchenUser.Name;
                    kitchenDetails.OwnerName = kitchenUser.User.Name;
                    kitchenDetails.PhoneNumber = kitchenUser.PhoneNumber;
                    kitchenDetails.LongitudeLatitude = kitchenUser.LongitudeLatitude;
                    kitchenDetails.Address = kitchenUser.Address;
                    kitchenDetails.Biography = kitchenUser.Biography;
                    if (updateKitchenDto.New_Images != null && updateKitchenDto.New_Images != null)
                    {
                        // Gallery images are re-read for the user's kitchen, newest first, only
                        // when New_Images was sent; otherwise Kitchen_Images keeps its default.
                        var kitchenImages = await _kitchenRepository.GetKitchenImagesAsync(v => v.Kitchen.UserId == UserId, query => query.OrderByDescending(v => v.CreatedAt), true, cancellationToken);
                        kitchenDetails.Kitchen_Images = kitchenImages;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "exception in UpdatekitchenAsync UpdateKitchenViewModel ");
                }
                response.Status = StatusCodes.Status200OK;
                response.Message = "Kitchen updated successfully";
                response.Data = kitchenDetails;
            }
            catch (OperationCanceledException)
            {
                // Cancellation rolls back and maps to 408.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during UpdatekitchenAsync.");
                response.Status = StatusCodes.Status408RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other exception rolls back and returns 500 with the exception message
                // appended to the response text.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during UpdatekitchenAsync.");
                response.Status = StatusCodes.Status500InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

    }
}
