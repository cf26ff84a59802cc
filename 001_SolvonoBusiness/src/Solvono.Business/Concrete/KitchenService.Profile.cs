/*
 * Applies a partial profile update to the kitchen owned by the calling user and reports back only
 * the fields it changed. The user id comes from the JWT, the kitchen is loaded by that id, and
 * then each optional part of the update DTO is applied in turn: text fields, a new profile image,
 * added gallery images, removed gallery images and opening timings. Each file is uploaded to
 * object storage before its path is recorded. A failed step rolls back through the unit of work
 * and returns early. The previous profile image is removed from storage only after the kitchen
 * entity is saved, so a failed save leaves the old image in place.
 */
using System.Dynamic;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.Business.Abstract;
using Solvono.DataObject.Entities;
using Newtonsoft.Json;
using Solvono.DataObject.DTOs.Auth;
using Microsoft.AspNetCore.Http;
using Stripe;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    /// <summary>
    /// Returns a ResponseDto whose Data is an ExpandoObject holding only the changed properties.
    /// For example, a request carrying just Name and Image yields Data with Name and ImageUrl.
    /// Error paths return early with an HTTP-style code in Status and do not fill Data.
    /// </summary>
    public async Task<ResponseDto<ExpandoObject>> UpdateKitchenProfileAsync(KitchenProfileUpdateDto kitchenProfileUpdateDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<ExpandoObject>();
        // Properties are added only as each step succeeds, so the client can see which parts of
        // the request took effect.
        dynamic dynamicResponse = new ExpandoObject();
        try 
        {
            // GET USER ID FROM JWT TOKEN
            var userIdStr = await _jwtToken.ExtractUserId(cancellationToken);
    
            // A user id that does not parse as a GUID is answered with 401 before any kitchen
            // lookup happens.
            if (!Guid.TryParse(userIdStr, out Guid userId)) {
                _logger.Error($"\n\n UpdateKitchenProfileAsync Invalid GUID! UserId: {userIdStr}");
                response.Status = StatusCodes.Status401Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            var kitchenDetails = await _kitchenRepository.GetKitchenByUerIdAsync(userId, cancellationToken);
            
            // A null or empty value means "leave unchanged", so these four text fields cannot be
            // cleared through this method.
            if(!String.IsNullOrEmpty(kitchenProfileUpdateDto.Name)){
                kitchenDetails.Name = kitchenProfileUpdateDto.Name;
                dynamicResponse.Name = kitchenDetails.Name;
            }

            if(!String.IsNullOrEmpty(kitchenProfileUpdateDto.FirstName)){
                kitchenDetails.FirstName = kitchenProfileUpdateDto.FirstName;
                dynamicResponse.FirstName = kitchenDetails.FirstName;
            }

            if(!String.IsNullOrEmpty(kitchenProfileUpdateDto.LastName)){
                kitchenDetails.LastName = kitchenProfileUpdateDto.LastName;
                dynamicResponse.LastName = kitchenDetails.LastName;
            }

            if(!String.IsNullOrEmpty(kitchenProfileUpdateDto.Biography)){
                kitchenDetails.Biography = kitchenProfileUpdateDto.Biography;
                dynamicResponse.Biography = kitchenDetails.Biography;
            }
            // Stays null unless a new profile image is supplied; a non-blank value here triggers
            // removal of the old object after the save.
            string? previousProfileImage = null;
            if(kitchenProfileUpdateDto.Image != null)
            {

                // Remember previous image so it can be deleted once the update is saved
                previousProfileImage = kitchenDetails.Image;
                var image = kitchenProfileUpdateDto.Image;
                var folder = _config["FilePaths:ProfilePath"]!;
                // Prefixing the file name with the current UTC tick count gives repeated uploads
                // of the same name distinct paths, e.g. folder + "/" + ticks + "photo.jpg".
                var profilePicPath = folder + "/" + DateTime.UtcNow.Ticks.ToString() + image.FileName;
                var uploadPic = await _objectStorageService.CreateObject(profilePicPath, image);
                if(uploadPic.statusCode == 200)
                {
                    kitchenDetails.Image = profilePicPath;
                        // The response gets the value returned by GetObject for the new path,
                        // while the entity stores only the storage path itself.
                        dynamicResponse.ImageUrl = _objectStorageService.GetObject(profilePicPath, 30);
                }
                else
                {                    
                    // Any upload status other than 200 is passed straight back as the response
                    // status and message.
                    await _unitOfWork.RollbackAsync(cancellationToken); 
                    response.Status = uploadPic.statusCode;
                    response.Message = uploadPic.message;
                    return response;
                }      
            }

            if (kitchenProfileUpdateDto.New_Images != null && kitchenProfileUpdateDto.New_Images.Any())
            {
                var newKitchenImages = new List<KitchenImage>();
                var imageResponses = new List<string>();

                foreach (var item in kitchenProfileUpdateDto.New_Images)
                {
                    // KitchenId is taken from the loaded kitchen, so each new image row is linked
                    // to this kitchen.
                    var postKitchenImage = new KitchenImage { KitchenId = kitchenDetails.Id };

                    var folder = _config["FilePaths:KitchenImagesPath"]!;
                    var profilePicPath = folder + "/" + DateTime.UtcNow.Ticks.ToString() + item.FileName;
                    var uploadPic = await _objectStorageService.CreateObject(profilePicPath, item);

                    if (uploadPic.statusCode == 200)
                    {
                        postKitchenImage.Path = profilePicPath;
                        newKitchenImages.Add(postKitchenImage);
                        imageResponses.Add(_objectStorageService.GetObject(profilePicPath,30));
                    }
                    else
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);

                        response.Status = uploadPic.statusCode;
                        response.Message = uploadPic.message;

                        return response;
                    }
                }

                // Rows are added only after every upload in the loop has succeeded; one failed
                // upload returns before any rows are added.
                await _kitchenRepository.AddKitchenImages(newKitchenImages, cancellationToken);
                dynamicResponse.New_Images = imageResponses;
            }

            if(kitchenProfileUpdateDto.PreviousImages?.Any() == true)
            {
                // Only ids found among this kitchen's own KitchenImages are kept. For example,
                // requested ids [a, x], where only a belongs to the kitchen, give [a].
                var prevImageIds = kitchenProfileUpdateDto.PreviousImages.Where(id => kitchenDetails.KitchenImages.Any(i => i.Id == id)).ToArray();
                var imageResponses = await _kitchenRepository.GetKitchenImagesPathsAsync(prevImageIds, cancellationToken);
                
                // If none of the kept ids resolve to stored paths, the whole request fails with
                // 400 instead of ignoring the removal.
                if(imageResponses.Any()){
                    await _kitchenRepository.DeleteKitchenImages(prevImageIds, cancellationToken);
                    
                    var validPaths = imageResponses.Where(p => !string.IsNullOrWhiteSpace(p));

                    // Blank paths are skipped. A failed storage removal is only logged, so one bad
                    // object does not abort the update after the rows are already deleted.
                    foreach (var path in validPaths)
                    {
                        try
                        {
                            _objectStorageService.RemoveObject(path);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warning($"Failed to delete object at path: {path}, Exception: {ex.Message}");
                        }
                    }
                    dynamicResponse.Deleted_Image_Ids = prevImageIds;
                }
                else
                {                    
                    await _unitOfWork.RollbackAsync(cancellationToken); 
                    response.Status = 400;
                    response.Message = "Deleting images not found!";
                    return response;
                }
            }
            if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.KitchenTimingTypesJson))
            {
                try
                {
                // The string must deserialize to a wrapper holding a Timings list. A null or empty
                // list is skipped, and malformed JSON goes to the JsonException handler, which
                // returns 400.
                var timingsWrapper = JsonConvert.DeserializeObject<KitchenTimingWrapper>(kitchenProfileUpdateDto.KitchenTimingTypesJson);
                if (timingsWrapper?.Timings != null && timingsWrapper.Timings.Count > 0)
                {
                    var kitchenTimings = _mapper.Map<List<KitchenTiming>>(timingsWrapper.Timings)
                        .Select(t => {
                            if (t.SpecificDate.HasValue)
                            {
                                // Specific dates are converted from the owner's time zone to UTC
                                // before they are stored; timings without a date keep their mapped
                                // values.
                                t.SpecificDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(kitchenDetails.User.TimeZone, t.SpecificDate.Value);
                            }
                            t.KitchenId = kitchenDetails.Id;
                            return t;
                        })
                        .ToList();
            
                    await _kitchenRepository.UpdateKitchenTimings(kitchenTimings, cancellationToken);
                    dynamicResponse.KitchenTimings = timingsWrapper.Timings;
                }
                }
                catch (JsonException)
                {                    
                    await _unitOfWork.RollbackAsync(cancellationToken); 
                    _logger.Error("Invalid kitchen timings JSON in RegisterKitchenAsync");
                    response.Status = 400;
                    response.Message = "Invalid kitchen timings JSON.";
                    return response;
                }
                
            }
            // The text fields and the new profile image path on the entity are persisted only
            // here, after every earlier step has passed.
            await _kitchenRepository.UpdateAsync(kitchenDetails, cancellationToken);
            await _kitchenRepository.SaveChangesAsync(cancellationToken);

            // The old image is removed only after a successful save, so if the save throws, the
            // stored path still points at an existing object.
            if (!string.IsNullOrWhiteSpace(previousProfileImage))
            {
                try
                {
                    _objectStorageService.RemoveObject(previousProfileImage);
                }
                catch (Exception ex)
                {
                    _logger.Warning($"Failed to delete object at path: {previousProfileImage}, Exception: {ex.Message}");
                }
            }
            
            response.Status = 200;
            response.Message = "Kitchen profile updated successfully";
            response.Data = dynamicResponse;

        }
        catch (OperationCanceledException)
        {
            // Cancellation through the token is reported as 408. This catch has to come before the
            // general Exception catch, or it would never be reached.
            _logger.Error("Operation was canceled during UpdateKitchenProfileAsync.");
            response.Status = 408; // Request Timeout
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            // Any other exception returns 500, with the exception message appended to the response
            // message.
            _logger.Error(ex, "An unexpected error occurred during UpdateKitchenProfileAsync.");
            response.Status = 500; // Internal Server Error
            response.Message = "An unexpected error occurred: " + ex.Message;
        }

        return response;
    }
    
}
