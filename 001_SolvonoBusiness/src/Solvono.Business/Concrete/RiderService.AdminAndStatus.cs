/*
 * Adds rider account administration and self-service status operations to the rider service:
 * approving or rejecting pending sign-ups, super-admin verification, deletion, blocking, the
 * rider's online toggle, per-user column settings and profile edits. Every method catches its own
 * errors and reports them through ResponseDto status codes, mapping cancellation to 408 and any
 * other exception to 500 with the exception text appended. Several methods take the acting user
 * from the JWT via _jwtToken.ExtractUserId and answer 401 when that value is not a GUID. Methods
 * that open a _unitOfWork transaction follow the order Begin, load, change, SaveChanges, Commit,
 * and roll back on early returns and in their catch blocks.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Extensions;
using Solvono.Shared.Helpers.CalculateCharges;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Reflection;

namespace Solvono.Business.Concrete;

public partial class RiderService : BaseService, IRiderService
{
    /// <summary>
    /// Accepting sets the user to Verified and stores the reason; rejecting is allowed only for a
    /// Pending user and removes the rider's vehicles, documents, wallet and user. Either way a push
    /// message may follow the commit. Example: a Verified rider with Accepted=false gets 409 and
    /// nothing changes. Accepting has no status check, so any existing rider can be set back to
    /// Verified.
    /// </summary>
    public async Task<ResponseDto<string>> ApproveOrRejectRiderRequestAsync(Guid riderId, RiderRequestDto dto, CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<string>();
        try
        {
            // The transaction is opened before the lookup so the read and all later writes share
            // it; each early return below rolls it back.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            var rider = await _riderRepository.GetRiderWithUserAsync(riderId, true, cancellationToken);

            if (rider == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 404;
                response.Message = "No record found.";
                return response;
            }

            // This guard applies only to rejection, because rejection deletes data and is limited
            // to riders still awaiting review.
            if (!dto.Accepted)
            {
                if (rider.User.Status !=GlobalEnums.UserStatus.Pending)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "Cannot reject! Rider is not in pending state!";
                    return response;
                }
            }

            if (dto.Accepted)
            {
                rider.User.Status = GlobalEnums.UserStatus.Verified;
                rider.User.UpdatedAt = DateTime.UtcNow;
                rider.UpdatedAt = DateTime.UtcNow;
                rider.ApprovalReason = dto.Reason ?? "";
                await _riderRepository.UpdateAsync(rider, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
            }
            else
            {
                // Vehicles and documents are removed by rider id, and the wallet and user by the
                // rider's UserId. All of these changes are written by one SaveChangesAsync and
                // committed together.
                await _riderRepository.DeleteRiderVehiclesAsync(riderId, cancellationToken);
                await _riderRepository.DeleteRiderDocumentsAsync(riderId, cancellationToken);
                await _userRepository.DeleteWalletAsync(rider.UserId, cancellationToken);
                await _userRepository.DeleteAsync(rider.UserId, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
            }


            //Rider Notification
            var body = dto.Accepted ? "Congratulations! Your account has been approved. Welcome aboard!" :
            "We regret to inform you that your account application has been declined.";

            // Both outcomes send the same "type" entry. Each value is JSON-serialized into the
            // string payload, so the string AccountApproved is stored with its JSON quotes
            // included.
            var data = new Dictionary<string, object>
            {
                ["type"] = "AccountApproved" 
            };

            var payload = new Dictionary<string, string>();
            if (data != null)
            {
                foreach (var item in data)
                {
                    var serializedValue = JsonConvert.SerializeObject(item.Value);
                    payload.Add(item.Key, serializedValue);
                }
            }

            // The push is sent only when the user has Send_Push enabled and the device token is
            // longer than 10 characters. Send errors are swallowed because the database work is
            // already committed at this point, so a notification failure cannot change the
            // reported outcome.
            if (rider.User.Send_Push && !string.IsNullOrEmpty(rider.DeviceToken) && rider.DeviceToken.Length > 10)
            {
                try
                {
                    await _firebaseNotificationService.SendNotificationAsync(
                        rider.DeviceToken,
                        NotificationConstants.OrderFirebaseNotification.NewOrder.Title,
                        body, payload,
                        cancellationToken);
                }
                catch (Exception)
                {
                }
            }


            // This success result is set only after the commit and the optional push have both
            // finished.
            response.Status = 200;
            response.Message = dto.Accepted ? "Rider approved successfully" : "Rider rejected and deleted sucessfully";


        }
        catch (OperationCanceledException ex1)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during ApproveOrRejectRiderRequest.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during ApproveOrRejectRiderRequest.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }


    /// <summary>
    /// Super-admin verification. Accepting sets VerifiedBySuper and records VerifiedAt, the
    /// caller's id as VerifiedById, and the reason. Rejecting sets UnVerifiedBySuper and overwrites
    /// only VerifiedReason, so VerifiedAt and VerifiedById keep their earlier values. Neither
    /// branch checks the rider's current status.
    /// </summary>
    public async Task<ResponseDto<string>> VerifiedOrUnVerified(Guid riderId, KitchenRequestDto dto, CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<string>();

        try
        {
            // Begin a database transaction
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // The verifier's id comes from the caller's token and is stored as VerifiedById when
            // the request is accepted.
            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                _logger.Error(@$"

 Verified Rider  Status Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                return response;
            }
            var rider = await _riderRepository.GetRiderWithUserAsync(riderId, true, cancellationToken);

            if (rider is null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 404;
                response.Message = "No record found.";
                return response;

            }

            if (dto.Accepted)
            {
                rider.User.Status = GlobalEnums.UserStatus.VerifiedBySuper;
                rider.UpdatedAt = DateTime.UtcNow;

                rider.VerifiedAt = DateTime.UtcNow;
                rider.VerifiedById = UserId;
                // A missing reason is stored as an empty string instead of null, the same as in
                // the approval flow.
                rider.VerifiedReason = dto.Reason ?? "";

                await _riderRepository.UpdateAsync(rider, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
            }
            else
            {
                rider.User.Status = GlobalEnums.UserStatus.UnVerifiedBySuper;
                rider.UpdatedAt = DateTime.UtcNow;
                rider.VerifiedReason = dto.Reason ?? "";

                await _riderRepository.UpdateAsync(rider, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
            }

            response.Status = 200;
            response.Message = dto.Accepted ? "Rider Verified successfully" : "Rider UnVerified  sucessfully";


        }
        catch (OperationCanceledException)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during VerifiedORUnVerifiedRequestAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during VerifiedORUnVerifiedRequestAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Uses the same deletion sequence as a rejected sign-up, but with no status check and no
    /// notification. It answers 404 when the rider id is unknown, and everything is committed in
    /// one transaction.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteRiderByIdAsync(Guid riderId, CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<string>();
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            var rider = await _riderRepository.GetRiderWithUserAsync(riderId, true, cancellationToken);
            if (rider == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 404;
                response.Message = "No record found.";
                return response;
            }
            await _riderRepository.DeleteRiderVehiclesAsync(riderId, cancellationToken);
            await _riderRepository.DeleteRiderDocumentsAsync(riderId, cancellationToken);
            await _userRepository.DeleteWalletAsync(rider.UserId, cancellationToken);
            await _userRepository.DeleteAsync(rider.UserId, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);
            response.Status = 200;
            response.Message = "Rider deleted successfully.";
        }
        catch (OperationCanceledException)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during DeleteRiderByIdAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during DeleteRiderByIdAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred: " + ex.Message;
        }
        return response;
    }


    /// <summary>
    /// Reads the column settings stored for the calling user and maps them to GetRiderColumnDto
    /// with AutoMapper. The method is read-only and opens no transaction, so its error paths only
    /// log and return.
    /// </summary>
    public async Task<ResponseDto<GetRiderColumnDto>> GetRiderColumnByUserIdAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                _logger.Error(@$"

 GetRiderColumnByUserIdAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<GetRiderColumnDto>
                {
                    Status = 401,
                    Message = "Invalid user ID format!"
                };
            }
            var query = await _riderRepository.GetRiderColumnsAsync(UserId, cancellationToken);
            if (query == null)
            {
                _logger.Error("Rider Column not found.");
                return new ResponseDto<GetRiderColumnDto>
                {
                    Status = 404,
                    Message = "Rider Column not found."
                };
            }

            var response = _mapper.Map<GetRiderColumnDto>(query);
            return new ResponseDto<GetRiderColumnDto>
            {
                Status = 200,
                Message = "Rider Column retrieved successfully.",
                Data = response
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during GetRiderColumns.");
            return new ResponseDto<GetRiderColumnDto>
            {
                Status = 408,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving the Rider columns: " + ex.Message);
            return new ResponseDto<GetRiderColumnDto>
            {
                Status = 500,
                Message = "An error occurred while retrieving the Rider columns: " + ex.Message
            };
        }

    }

    /// <summary>
    /// Replaces the calling user's existing column record, answering 404 if none exists; no record
    /// is created. Every field is copied from the DTO, including null or default values, so this is
    /// a full overwrite and not a partial patch. The record is read again after the update so the
    /// response shows what the repository returns after saving.
    /// </summary>
    public async Task<ResponseDto<RiderColumnDto>> UpdateRiderColumnAsync(RiderColumnDto RiderColumn, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<RiderColumnDto>();
        try
        {
            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                _logger.Error(@$"

 Update Rider column Status Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                return response;
            }
            var query = await _riderRepository.GetRiderColumnsAsync(UserId, cancellationToken);
            if (query == null)
            {
                _logger.Error("No record found.");
                response.Status = 404;
                response.Message = "No record found.";
                return response;
            }

            // The DTO's solvonoNum maps to the entity's solvonoNumber; the other fields copy
            // across by the same name.
            query.solvonoNumber = RiderColumn.solvonoNum;
            query.Name = RiderColumn.Name;
            query.PhoneNumber = RiderColumn.PhoneNumber;
            query.Email = RiderColumn.Email;
            query.formattedCreatedAt = RiderColumn.formattedCreatedAt;
            query.Revenue = RiderColumn.Revenue;
            query.Orders = RiderColumn.Orders;
            // UserId always comes from the token, so the record stays tied to the caller whatever
            // the request body holds.
            query.UserId = UserId;

            await _riderRepository.RiderColumnsUpdateAsync(query, cancellationToken);
            var updatedColumn = await _riderRepository.GetRiderColumnsAsync(UserId, cancellationToken);
            var Result = _mapper.Map<RiderColumnDto>(updatedColumn);

            response.Status = 200;
            response.Message = "Rider Column updated sucessfully";
            response.Data = Result;
        }
        catch (OperationCanceledException ex1)
        {
            _logger.Error("Operation was canceled during Update Rider column Status.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during Update Rider column Status.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }
    /// <summary>
    /// Marks the rider as Blocked and records the caller's id and dto.Reason. Unlike the other
    /// methods, the reason is not defaulted to an empty string, so it can be stored as null. There
    /// is no transaction here: changes are saved through the repository's SaveChangesAsync, so the
    /// catch blocks have nothing to roll back. The rider's prior status is not checked.
    /// </summary>
    public async Task<ResponseDto<string>> BlockRider(Guid riderId, RiderRequestDto dto, CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<string>();

        try
        {


            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                _logger.Error(@$"

 BlockRider Invalid GUID! UserId: {UserId}");
                return new ResponseDto<string>
                {
                    Message = "Invalid user ID format!",
                    Status = 401
                };
            }
            var rider = await _riderRepository.GetRiderWithUserAsync(riderId, true, cancellationToken);

            if (rider == null)
            {
                _logger.Error("No record found.");
                response.Status = 404;
                response.Message = "No record found.";
                return response;
            }

            rider.BlockById = UserId;
            rider.User.Status = GlobalEnums.UserStatus.Blocked;
            rider.User.UpdatedAt = DateTime.UtcNow;
            rider.UpdatedAt = DateTime.UtcNow;
            rider.BlockReason = dto.Reason;

            await _riderRepository.UpdateAsync(rider, cancellationToken);
            await _riderRepository.SaveChangesAsync(cancellationToken);

            response.Status = 200;
            response.Message = "Rider status updated sucessfully";


        }
        catch (OperationCanceledException ex1)
        {
            _logger.Error("Operation was canceled during BlockRider.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during BlockRider.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }
    /// <summary>
    /// Lets the calling rider switch Is_Online. Every path, including errors, echoes the requested
    /// value in Data. A request matching the current state gets 400. Otherwise an availability log
    /// row is added and the flag is changed, and both are written by one SaveChangesAsync. Example:
    /// if Is_Online is true and Status is false, a log row with IsOnline=false is stored, the rider
    /// goes offline, and the response is 200.
    /// </summary>
    public async Task<ResponseDto<bool>> UpdateOnlineStatusAsync(bool Status, CancellationToken cancellationToken = default)
    {
        var response = new ResponseDto<bool>();

        try
        {

            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                _logger.Error(@$"

 Update GetOnlineStatusAsync Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                response.Data = Status;
                return response;
            }
            // Finds the rider row by the caller's user id, not by rider id.
            var getRider = await _riderRepository.GetFirstRowByUserIdAsync(UserId, null, null, false, cancellationToken);
            if (getRider == null)
            {
                response.Status = 404;
                response.Message = "Rider not found.";
                response.Data = Status;
                return response;
                
            }
            if (getRider.Is_Online == Status)
            {
                // Example: Status=true on a rider already online gives 400 with "Rider is already
                // online", and no log row is written.
                var tr = Status ? "online" : "offline";
                response.Status = 400;
                response.Message = "Rider is already "+tr;
                response.Data = Status;
                return response;
            }
            // One timestamp is taken so the log entry records the moment of the change.
            DateTime statusChangedAt = DateTime.UtcNow;
            var riderLog = new RiderAvailabilityLog
            {
                RiderId = getRider.Id,
                IsOnline = Status,
                StatusChangedAt = statusChangedAt
            };
            await _riderRepository.AddAvailabilityLogAsync(riderLog, cancellationToken);

            getRider.Is_Online = Status;

            _riderRepository.UpdateAsync(getRider, default);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            response.Data = Status;
            response.Message = "Status updated successfully";
            response.Status = 200;


        }
        catch (OperationCanceledException ex1)
        {
            _logger.Error("Operation was canceled during GetOnlineStatusAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
            response.Data = Status;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during GetOnlineStatusAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
            response.Data = Status;
        }

        return response;
    }


    /// <summary>
    /// Partial profile update for the calling rider. The transaction starts before the try block,
    /// so every return path below must roll back or commit it. Order: token check, empty-request
    /// check, coordinate check, field updates, optional image upload, save, removal of the old
    /// image, commit, then building the view model.
    /// </summary>
    public async Task<ResponseDto<UpdateRiderProfileViewModel>> UpdateRiderAsync(UpdateRiderProfileDto updateRiderProfileDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<UpdateRiderProfileViewModel>();
        await _unitOfWork.BeginTransactionAsync(cancellationToken); // Begin transaction
        try
        {

            var isValidGuid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out Guid UserId);
            if (!isValidGuid)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(@$"

 Update UpdateRiderAsync Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                return response;
            }

            // Reflection reads every public property of the DTO. The request is rejected only when
            // each string property is null or empty and each other property is null. Example: a
            // request with only Image set passes, and a Name of "  " counts as provided.
            var updateData = updateRiderProfileDto.GetType().GetProperties();

            //Check if no data is provided
            if (updateData.All(prop =>
                prop.PropertyType == typeof(string) ? string.IsNullOrEmpty((string)prop.GetValue(updateRiderProfileDto)) : prop.GetValue(updateRiderProfileDto) == null))
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Data = new UpdateRiderProfileViewModel();
                response.Status = 400;
                response.Message = "No update data provided. Please include at least one field to update.";
                return response;
            }

            // Validate latitude and longitude if provided
            if (updateRiderProfileDto.LongitudeLatitude != null && !CalculateDistanceChargesHelper.IsValidLatitudeLongitude(updateRiderProfileDto.LongitudeLatitude.Trim()))
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Data = new UpdateRiderProfileViewModel();
                response.Status = 400;
                response.Message = "Wrong coordinates posted!";
                return response;
            }

            var riderUser = await _riderRepository.GetUserWithRiderAsync(UserId, false, cancellationToken);

            //Update user information
            var currentDate = DateTime.UtcNow;
            // Name and the vehicle fields use IsNullOrEmpty, so sending "" keeps the old value.
            // PhoneNumber, Address and Biography below use ??, so sending "" stores an empty
            // value. Example: Address "" clears the address, while VehicleModel "" leaves it
            // unchanged.
            if (!string.IsNullOrEmpty(updateRiderProfileDto.Name))
            {
                riderUser.User.Name = updateRiderProfileDto.Name;
                riderUser.User.UpdatedAt = currentDate;
            }

            if (!string.IsNullOrEmpty(updateRiderProfileDto.VehicleNumber))
            {
                // Vehicle edits always go to the first entry of RiderVehicles, and they update the
                // user's UpdatedAt, not a timestamp on the vehicle.
                riderUser.RiderVehicles.FirstOrDefault().VehicleNumber = updateRiderProfileDto.VehicleNumber;
                riderUser.User.UpdatedAt = currentDate;
            }

            if (!string.IsNullOrEmpty(updateRiderProfileDto.VehicleModel))
            {
                riderUser.RiderVehicles.FirstOrDefault().VehicleModel = updateRiderProfileDto.VehicleModel;
                riderUser.User.UpdatedAt = currentDate;
            }

            if (!string.IsNullOrEmpty(updateRiderProfileDto.LicenseNumber))
            {
                riderUser.RiderVehicles.FirstOrDefault().LicenseNumber = updateRiderProfileDto.LicenseNumber;
                riderUser.User.UpdatedAt = currentDate;
            }

            riderUser.PhoneNumber = updateRiderProfileDto.PhoneNumber ?? riderUser.PhoneNumber;
            // When no new coordinates are sent, the stored value is written back trimmed.
            riderUser.LongitudeLatitude = updateRiderProfileDto.LongitudeLatitude != null ? updateRiderProfileDto.LongitudeLatitude.Trim() : riderUser.LongitudeLatitude?.Trim();
            riderUser.Address = updateRiderProfileDto.Address ?? riderUser.Address;
            riderUser.Biography = updateRiderProfileDto.Biography ?? riderUser.Biography;
            riderUser.UpdatedAt = currentDate;


            // UpdateAsync is called before the image step; the new Image path, if any, is assigned
            // afterwards and before the single SaveChangesAsync call below.
            await _riderRepository.UpdateAsync(riderUser, cancellationToken);

            // The old path is captured before Image may be overwritten, so the replaced object can
            // be removed after the save.
            string prevImage = riderUser.Image; // Store the previous image path
            bool updatedNewImage = false;//As new image

            // Update profile image if provided
            if (updateRiderProfileDto.Image != null)
            {
                var image = updateRiderProfileDto.Image;
                var imagePath = _config["FilePaths:RiderImagesPath"];
                // Backslashes are turned into slashes so Path.GetFileName also takes the last
                // segment of Windows-style client names. Example: C:\pics\me.jpg becomes me.jpg.
                // The stored key is the configured folder, a slash, the current UTC tick count and
                // then the name with no separator, such as folder/{ticks}me.jpg.
                var fileName = Path.GetFileName(image.FileName.Replace('\\', '/'));
                var RiderPicPath = imagePath + "/" + DateTime.UtcNow.Ticks.ToString() + fileName;
                dynamic result = await _objectStorageService.CreateObject(RiderPicPath, image);

                // The upload result is dynamic, and only a statusCode of 200 counts as success.
                // Any other result leaves Image unchanged without an error, and the text fields
                // are still saved.
                if (result.statusCode == 200)
                {
                    riderUser.Image = RiderPicPath;
                    updatedNewImage = true;
                }
            }
            await _riderRepository.SaveChangesAsync(cancellationToken);


            //Remove Prev image
            if (!string.IsNullOrEmpty(prevImage) & updatedNewImage)
            {
                //Avoid rolling back due to file deletion issue. File isn't something we have to concern server about rolling back
                try
                {
                    _objectStorageService.RemoveObject(prevImage);
                }
                catch (Exception ex)
                {
                    _logger.Warning($"Failed to delete object at path: {prevImage}, Exception: {ex.Message}");
                }
            }

            // Committing after the storage cleanup means a failed commit goes to the catch block
            // and rolls back, while the old object may already be gone.
            await _unitOfWork.CommitAsync(cancellationToken); // Commit the transaction

            //Dashboard info
            var viewmodel = new UpdateRiderProfileViewModel();
            viewmodel.Name = riderUser.User.Name;
            viewmodel.PhoneNumber = riderUser.PhoneNumber;
            viewmodel.LongitudeLatitude = riderUser.LongitudeLatitude;
            viewmodel.Address = riderUser.Address;
            viewmodel.Biography = riderUser.Biography;
            // Vehicle fields appear in the response only when the rider has at least one vehicle;
            // otherwise they stay at their defaults.
            if (riderUser.RiderVehicles.Any())
            {
                viewmodel.VehicleNumber = riderUser.RiderVehicles.FirstOrDefault().VehicleNumber;
                viewmodel.VehicleModel = riderUser.RiderVehicles.FirstOrDefault().VehicleModel;
                viewmodel.LicenseNumber = riderUser.RiderVehicles.FirstOrDefault().LicenseNumber;
            }

            // The stored image path is passed to the object storage service to produce the
            // response image value; when no path is stored, Image is null.
            viewmodel.Image = !String.IsNullOrEmpty(riderUser.Image) ? _objectStorageService.GetObject(riderUser.Image, 30) : null;


            response.Status = 200;
            response.Message = "Rider updated successfully";
            response.Data = viewmodel;
        }
        catch (OperationCanceledException ex1)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during UpdateRiderAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "An unexpected error occurred during UpdateRiderAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }




}
