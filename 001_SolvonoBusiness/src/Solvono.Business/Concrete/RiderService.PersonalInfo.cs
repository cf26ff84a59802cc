/*
 * Updates the signed-in rider's personal profile inside a unit-of-work transaction and returns
 * only the values it changed. The user id is read from the JWT, the rider is loaded, non-empty
 * text fields and the vehicle type are copied onto it, and an optional new image is uploaded to
 * object storage before the save and commit. Each early exit and each caught exception rolls back
 * and sets a status code on the response. The old image is removed only after the commit, so a
 * failed save keeps it.
 */
using AutoMapper;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService,IRiderService
    {
        public async Task<ResponseDto<ExpandoObject>> UpdateRiderPersonalInfoAsync(UpdateRiderPersonalInoDto updateRiderProfileDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<ExpandoObject>();
            // Gets a property for each field actually applied, so the returned Data omits anything
            // left unchanged.
            dynamic dynamicResponse = new ExpandoObject();
            // The transaction starts before the user id is checked, so even the invalid-id exit
            // has to roll back.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid userId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    // After a failed TryParse the out variable is Guid.Empty, so this log always
                    // shows an empty GUID.
                    _logger.Error($"\n\n Update UpdateRiderAsync Invalid GUID! UserId: {userId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // The later steps read both the rider's User and its RiderVehicles from this
                // result.
                Rider riderUser = await _riderRepository.GetUserWithRiderAsync(userId, false, cancellationToken);
                // One timestamp is shared so the rider's and the user's UpdatedAt match.
                DateTime currentDate = DateTime.UtcNow;
                string prevImage = null;

                // Only the first vehicle is changed. If the rider has no vehicle, the requested
                // type is ignored and not echoed back.
                if (updateRiderProfileDto.VehicalType != null)
                {
                    var vehicle = riderUser.RiderVehicles.FirstOrDefault();
                    if (vehicle != null)
                    {
                        vehicle.VehicalType = (VehicalType)updateRiderProfileDto.VehicalType.Value;
                        riderUser.User.UpdatedAt = currentDate;

                        dynamicResponse.VehicalType = vehicle.VehicalType;
                    }
                }

                // Null or empty means "leave as is", so these fields cannot be cleared through
                // this method.
                if (!string.IsNullOrEmpty(updateRiderProfileDto.FirstName))
                {
                    riderUser.FirstName = updateRiderProfileDto.FirstName;
                    dynamicResponse.FirstName = riderUser.FirstName;
                }
                if (!string.IsNullOrEmpty(updateRiderProfileDto.MiddleName))
                {
                    riderUser.MiddleName = updateRiderProfileDto.MiddleName;
                    dynamicResponse.MiddleName = riderUser.MiddleName;
                }
                if (!string.IsNullOrEmpty(updateRiderProfileDto.LastName))
                {
                    riderUser.LastName = updateRiderProfileDto.LastName;
                    dynamicResponse.LastName = riderUser.LastName;
                }
                if (!string.IsNullOrEmpty(updateRiderProfileDto.Biography))
                {
                    riderUser.Biography = updateRiderProfileDto.Biography;
                    dynamicResponse.Biography = riderUser.Biography;
                }
                // Bumped on every call, even when no field changed.
                riderUser.UpdatedAt = currentDate;

                if (updateRiderProfileDto.Image != null)
                {
                    // Captured only when a replacement arrives, so the old image is deleted only
                    // when it is replaced.
                    prevImage = riderUser.Image;

                    string profilePath = _config["FilePaths:ProfilePath"];
                    // The tick count prefix keeps repeated uploads of the same file name from
                    // sharing a key.
                    string profilePicPath = $"{profilePath}/{DateTime.UtcNow.Ticks}{updateRiderProfileDto.Image.FileName}";

                    // The result is dynamic, so statusCode and message are resolved at runtime.
                    dynamic uploadPic = await _objectStorageService.CreateObject(profilePicPath, updateRiderProfileDto.Image);
                    if (uploadPic.statusCode == 200)
                    {
                        riderUser.Image = profilePicPath;
                        // The entity keeps the storage path, while the response gets whatever
                        // GetObject returns for that path.
                        dynamicResponse.ImageUrl = _objectStorageService.GetObject(profilePicPath, 30);
                    }
                    else
                    {
                        // Nothing has been saved yet, so rolling back discards the edits, and the
                        // storage status and message are passed through unchanged.
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = (int)uploadPic.statusCode;
                        response.Message = uploadPic.message;
                        return response;
                    }
                }

                // Update repository
                await _riderRepository.UpdateAsync(riderUser, cancellationToken);
                // Changes are saved inside the open transaction and only become durable at the
                // commit below.
                await _riderRepository.SaveChangesAsync(cancellationToken);

                await _unitOfWork.CommitAsync(cancellationToken);

                // A failed removal is only logged, and the response still reports success.
                if (!string.IsNullOrEmpty(prevImage))
                {
                    try
                    {
                        _objectStorageService.RemoveObject(prevImage);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning($"Failed to delete previous image: {prevImage}. Error: {ex.Message}");
                    }
                }

                // Success message
                response.Status = 200;
                response.Message = "Rider Personal Info updated successfully";
                response.Data = dynamicResponse;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);  // Explicit rollback on timeout
                _logger.Error("Operation was canceled during UpdateRiderAsync.");
                // A cancellation surfaces as 408 rather than the generic 500 below.
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);  // Rollback on error
                _logger.Error(ex, "An unexpected error occurred during UpdateRiderAsync.");
                response.Status = 500;
                // The exception text is appended directly to the message returned to the caller.
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
    }
}
