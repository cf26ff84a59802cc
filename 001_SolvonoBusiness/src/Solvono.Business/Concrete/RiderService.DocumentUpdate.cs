/*
 * Updates the signed-in rider's vehicle details, identity fields and document images inside one
 * unit-of-work transaction, and returns only the values it changed in a dynamic result. The user
 * id comes from the JWT, and the rider is loaded with its vehicles, user and documents. Each
 * non-empty DTO field then overwrites the stored value. New files are uploaded to object storage
 * before the database is saved, and a failed upload rolls back and returns the storage status.
 * Replaced front and back images are removed from storage only after commit.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Concrete;

public partial class RiderService : BaseService, IRiderService
{
    /// <summary>
    /// Data holds a key only for each value actually changed; a DTO with only VehicleModel set
    /// yields just VehicleModel. Status is 401 for an unparsable user id, the storage status on a
    /// failed upload, 400 when none of the images to delete are found, 408 on cancellation, 500 on
    /// other exceptions and 200 on success.
    /// </summary>
    public async Task<ResponseDto<ExpandoObject>> UpdateRiderDocumentAsync(
        UpdateRiderDocumentDto updateDto,
        CancellationToken cancellationToken
    )
    {
        var response = new ResponseDto<ExpandoObject>();
        // Declared dynamic so properties can be attached as each field changes; it is cast back to
        // ExpandoObject when placed in the response.
        dynamic result = new ExpandoObject();

        // The transaction opens before any check, so every early return below must call
        // RollbackAsync first.
        await _unitOfWork.BeginTransactionAsync(cancellationToken);
        try
        {
            // user id taken from token
            if (
                !Guid.TryParse(
                    await _jwtToken.ExtractUserId(cancellationToken),
                    out Guid userId
                )
            )
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = StatusCodes.Status401Unauthorized;
                response.Message = "Invalid user ID format!";
                return response;
            }

            // The rider is expected to come with RiderVehicles, User and Documents populated,
            // since all three are read below.
            var rider = await _riderRepository.GetRiderDetailsByUserIdAsync(
                userId,
                false,
                cancellationToken
            );
            // One timestamp is shared by User.UpdatedAt and rider.UpdatedAt so both record the
            // same moment.
            var now = DateTime.UtcNow;
            // Old image paths are kept until after commit, so a rollback never leaves the rider
            // pointing at an object that was already removed.
            string? oldFront = null;
            string? oldBack = null;

            //============ UPDATE DATA ============
            var vehicle = rider.RiderVehicles.FirstOrDefault();

            // Only the first vehicle is edited, and vehicle fields are skipped when the rider has
            // none. User.UpdatedAt is set whenever a vehicle exists, even if no vehicle field
            // changed.
            if (vehicle != null)
            {
                // A null or empty value means leave unchanged, so these fields cannot be cleared
                // through this method.
                if (!string.IsNullOrEmpty(updateDto.VehicleNumber))
                {
                    vehicle.VehicleNumber = updateDto.VehicleNumber;
                    result.VehicleNumber = vehicle.VehicleNumber;
                }
                if (!string.IsNullOrEmpty(updateDto.VehicleModel))
                {
                    vehicle.VehicleModel = updateDto.VehicleModel;
                    result.VehicleModel = vehicle.VehicleModel;
                }
                if (!string.IsNullOrEmpty(updateDto.LicenseNumber))
                {
                    vehicle.LicenseNumber = updateDto.LicenseNumber;
                    result.LicenseNumber = vehicle.LicenseNumber;
                }
                rider.User.UpdatedAt = now;
            }

            // Rider-level fields follow the same rule: only non-empty values overwrite.
            if (!string.IsNullOrEmpty(updateDto.FoodHandlersPermit))
            {
                rider.FoodHandlersPermit = updateDto.FoodHandlersPermit;
                result.FoodHandlersPermit = rider.FoodHandlersPermit;
            }

            if (!string.IsNullOrEmpty(updateDto.SocialSecurityNumber))
            {
                rider.SocialSecurityNumber = updateDto.SocialSecurityNumber;
                result.SocialSecurityNumber = rider.SocialSecurityNumber;
            }

            if (!string.IsNullOrEmpty(updateDto.InsuranceCard))
            {
                rider.InsuranceCard = updateDto.InsuranceCard;
                result.InsuranceCard = rider.InsuranceCard;
            }

            if (updateDto.Front != null)
            {
                if (!string.IsNullOrWhiteSpace(rider.Front))
                {
                    oldFront = rider.Front;
                }
                // The path is ProfilePath, a slash, the current tick count and the file name. With
                // ProfilePath "p" and file "a.jpg" it becomes "p/" followed by the ticks and
                // "a.jpg". The tick prefix keeps repeated uploads of one file name apart.
                string frontPath =
                    _config["FilePaths:ProfilePath"]
                    + "/"
                    + DateTime.UtcNow.Ticks
                    + updateDto.Front.FileName;

                dynamic uploadResult = await _objectStorageService.CreateObject(
                    frontPath,
                    updateDto.Front
                );

                // The upload result is read dynamically, and only a statusCode of exactly 200
                // counts as success.
                if (uploadResult.statusCode == 200)
                {
                    rider.Front = frontPath;
                    // The response carries what GetObject returns for the new path, while the
                    // entity stores the raw path.
                    result.Front = _objectStorageService.GetObject(frontPath, 30);
                }
                else
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = (int)uploadResult.statusCode;
                    response.Message = (string)uploadResult.message;

                    return response;
                }
            }

            // The back image follows the same flow as the front. The variable named frontPath here
            // holds the back image's path.
            if (updateDto.Back != null)
            {
                if (!string.IsNullOrWhiteSpace(rider.Back))
                {
                    oldBack = rider.Back;
                }

                string frontPath =
                    _config["FilePaths:ProfilePath"]
                    + "/"
                    + DateTime.UtcNow.Ticks
                    + updateDto.Back.FileName;

                dynamic uploadResult = await _objectStorageService.CreateObject(
                    frontPath,
                    updateDto.Back
                );

                if (uploadResult.statusCode == 200)
                {
                    rider.Back = frontPath;
                    result.Back = _objectStorageService.GetObject(frontPath, 30);
                }
                else
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = (int)uploadResult.statusCode;
                    response.Message = (string)uploadResult.message;

                    return response;
                }
            }

            // Images are uploaded in order. The first failed upload rolls back and returns, so
            // none of the RiderDocuments collected so far reach the repository.
            if (updateDto.New_Images?.Any() == true)
            {
                List<RiderDocuments> docImages = new List<RiderDocuments>();
                List<KitchenImageResponseDto> imageResponses = new List<KitchenImageResponseDto>();
                foreach (var image in updateDto.New_Images)
                {
                    string path =
                        _config["FilePaths:KitchenImagesPath"]
                        + "/"
                        + DateTime.UtcNow.Ticks
                        + image.FileName;

                    dynamic uploadResult = await _objectStorageService.CreateObject(path, image);

                    if (uploadResult.statusCode == 200)
                    {
                        docImages.Add(
                            new RiderDocuments()
                            {
                                RiderId = rider.Id,
                                Title = image.FileName,
                                Image = path,
                            }
                        );
                    }
                    else
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = (int)uploadResult.statusCode;
                        response.Message = (string)uploadResult.message;

                        return response;
                    }
                }

                // Responses are built after this call and read Id from these same entity objects.
                await _riderRepository.AddRiderDocumentImages(docImages, cancellationToken);

                foreach (var doc in docImages)
                {
                    imageResponses.Add(
                        new KitchenImageResponseDto()
                        {
                            Id = doc.Id,
                            Url = _objectStorageService.GetObject(doc.Image, 30),
                        }
                    );
                }
                result.New_Images = imageResponses;

            }

            // The delete step runs after any new images are added, so one request can add and
            // remove documents together.
            if (updateDto.PreviousImages?.Any() == true)
            {
                // Ids not among this rider's own documents are dropped. For example, [5, 9]
                // becomes [5] when the rider owns only document 5.
                updateDto.PreviousImages = updateDto.PreviousImages.Where(id => rider.Documents.Any(d => d.Id == id)).ToArray();
                var paths = await _riderRepository.GetRiderDocumentImagesPathsAsync(
                    updateDto.PreviousImages!,
                    cancellationToken
                );

                // When no paths come back, the whole update rolls back, including field changes
                // and additions made earlier in this call.
                if (!paths.Any())
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = StatusCodes.Status400BadRequest;
                    response.Message = "Deleting images not found!";
                    return response;
                }

                // Rows are deleted before their stored objects, and a failed object removal is
                // only logged, so it never aborts the update.
                await _riderRepository.DeleteRiderDocumentImages(
                    updateDto.PreviousImages!,
                    cancellationToken
                );

                foreach (var path in paths)
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        try
                        {
                            _objectStorageService.RemoveObject(path);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warning(
                                $"Failed to delete object at {path}. Exception: {ex.Message}"
                            );
                        }
                    }
                }

                // The response echoes the filtered id list, not the ids the caller sent.
                result.DeletedImages = updateDto.PreviousImages;
            }

            rider.UpdatedAt = now;
            //============ UPDATE DATA ============

            await _riderRepository.UpdateAsync(rider, cancellationToken);
            // Changes are saved inside the open transaction and become durable only at
            // CommitAsync.
            await _riderRepository.SaveChangesAsync(cancellationToken);

            await _unitOfWork.CommitAsync(cancellationToken);
            // Replaced front and back objects are removed only once the new paths are committed. A
            // failed removal is logged and the response still reports success.
            foreach (var oldPath in new[] { oldFront, oldBack })
            {
                if (string.IsNullOrWhiteSpace(oldPath))
                    continue;
                try
                {
                    _objectStorageService.RemoveObject(oldPath);
                }
                catch (Exception ex)
                {
                    _logger.Warning(
                        $"Failed to delete object at {oldPath}. Exception: {ex.Message}"
                    );
                }
            }
            response.Status = StatusCodes.Status200OK;
            response.Message = "Rider Documents updated successfully";
            // Casting back from dynamic gives Data its declared ExpandoObject type.
            response.Data = (ExpandoObject?)result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation anywhere in the try block rolls back and is reported as a timeout
            // instead of an error.
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error("Operation was canceled during UpdateRiderDocumentAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "Unexpected error in UpdateRiderDocumentAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            // The exception message is passed through to the caller in the response.
            response.Message = $"Unexpected error: {ex.Message}";
        }
        return response;
    }
}
