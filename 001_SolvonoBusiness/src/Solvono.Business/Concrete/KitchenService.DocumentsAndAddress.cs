/*
 * Updates the kitchen that belongs to the calling user, found through the user id in the JWT: one
 * method changes its document fields and document files, the other its address fields. Both follow
 * the same path. They parse the user id, load the kitchen, copy only the non-empty input values
 * onto it, and save it through the repository. They return a ResponseDto whose ExpandoObject data
 * holds only the values that were changed. Failures become status codes: 401 for an id that is not
 * a GUID, 408 for cancellation, 500 for any other exception, plus upload or missing-image errors
 * in the document method.
 */
using AutoMapper;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Dynamic;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Text fields are applied first, then new files are uploaded and their rows added, then
        /// the listed previous documents are deleted. The kitchen entity is saved last, so the
        /// field changes are persisted only if no image step returned early.
        /// </summary>
        public async Task<ResponseDto<ExpandoObject>> UpdateKitchenDocumentAsync(KitchenDocumentUpdateDto kitchenDocumentUpdateDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<ExpandoObject>();
            dynamic dynamicResponse = new ExpandoObject();
            try
            {
                var userId = await _jwtToken.ExtractUserId(cancellationToken);

                // A user id that does not parse as a GUID returns 401 before any repository or
                // storage call.
                if (!Guid.TryParse(userId, out var guidUserId))
                {
                    _logger.Error($"\n\n Update GetOnlineStatusAsync Invalid GUID! UserId: {userId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var Kitchendetails = await _kitchenRepository.GetKitchenByUerIdAsync(guidUserId, cancellationToken);

                // A null or empty value means "leave unchanged", so a document field cannot be
                // cleared to empty through this method. Each applied value is also echoed into
                // dynamicResponse, which keeps the returned data limited to what changed.
                if (!string.IsNullOrEmpty(kitchenDocumentUpdateDto.License))
                {
                    Kitchendetails.License = kitchenDocumentUpdateDto.License;
                    dynamicResponse.License = Kitchendetails.License;
                }
                if (!string.IsNullOrEmpty(kitchenDocumentUpdateDto.SocialSecurityNumber))
                {
                    Kitchendetails.SocialSecurityNumber = kitchenDocumentUpdateDto.SocialSecurityNumber;
                    dynamicResponse.SocialSecurityNumber = Kitchendetails.SocialSecurityNumber;
                }
                if (!string.IsNullOrEmpty(kitchenDocumentUpdateDto.FoodHandlersPermit))
                {
                    Kitchendetails.FoodHandlersPermit = kitchenDocumentUpdateDto.FoodHandlersPermit;
                    dynamicResponse.FoodHandlersPermit = Kitchendetails.FoodHandlersPermit;

                }



                // A null New_Images list and an empty one are both skipped.
                if (kitchenDocumentUpdateDto.New_Images != null && kitchenDocumentUpdateDto.New_Images.Any())
                {
                    var newkitchenImages = new List<KitchenDocuments>();
                    var imageResponses = new List<KitchenImageResponseDto>();

                    foreach (var image in kitchenDocumentUpdateDto.New_Images)
                    {
                        var postkitchenImage = new KitchenDocuments()
                        {
                            KitchenId = Kitchendetails.Id,
                        };

                        var kitchenImagePath = _config["FilePaths:KitchenImagesPath"];
                        // The key is the configured folder, a slash, the current UTC tick count
                        // and the file name. For example, folder "kitchen", ticks
                        // 638000000000000000 and "a.pdf" give "kitchen/638000000000000000a.pdf".
                        // The tick prefix keeps repeated uploads of the same file name apart.
                        var kitchenPicPath = kitchenImagePath + "/" + DateTime.UtcNow.Ticks.ToString() + image.FileName;
                        var uploadPic = await _objectStorageService.CreateObject(kitchenPicPath, image);

                        // Only status 200 counts as success. Any other upload result rolls back
                        // and returns that upload's own status and message in place of a 200.
                        if (uploadPic.statusCode == 200)
                        {
                            postkitchenImage.Path = kitchenPicPath;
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

                    // Rows are written only after every file in the list has uploaded. The Ids
                    // read in the loop below come from these entities after this call returns.
                    await _kitchenRepository.AddKitchenDocuments(newkitchenImages, cancellationToken);

                    foreach (var x in newkitchenImages)
                    {
                        // Each new document is reported with the URL string that GetObject returns
                        // for its stored path, with 30 passed through.
                        var DocumentUrl = _objectStorageService.GetObject(x.Path, 30);
                        imageResponses.Add(new KitchenImageResponseDto
                        {
                            Id = x.Id,
                            Url = DocumentUrl
                        });
                    }

                    dynamicResponse.New_Images = imageResponses;
                }
                if (kitchenDocumentUpdateDto.PreviousImages?.Any() == true)
                {
                    // Requested ids are kept only if they belong to this kitchen's loaded
                    // KitchenDocuments, so ids of other kitchens' documents are dropped silently.
                    // For example, a request of [5, 9] against a kitchen that owns only 5 becomes
                    // [5].
                    var prevImageIds = kitchenDocumentUpdateDto.PreviousImages.Where(id => Kitchendetails.KitchenDocuments.Any(d => d.Id == id)).ToArray();

                    var paths = await _kitchenRepository.GetKitchenDocumentsPathsAsync(prevImageIds, cancellationToken);

                    // When the path lookup returns nothing, the request gets a 400 and nothing is
                    // deleted.
                    if (paths.Any())
                    {
                        await _kitchenRepository.DeleteKitchenDocuments(prevImageIds, cancellationToken);
                        // Database rows are removed before the storage objects, and null paths are
                        // skipped.
                        foreach (var path in paths.Where(p => p != null))
                        {
                            try
                            {
                                // A failed object removal is only logged as a warning. The row
                                // deletion above stands, and the loop continues with the next
                                // path.
                                _objectStorageService.RemoveObject(path);
                            }
                            catch (Exception ex)
                            {
                                _logger.Warning("Failed to delete object at path: " + path + ", Exception: " + ex.Message);
                            }
                        }
                        // Reports the filtered ids, not the ids as requested.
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
                
                await _kitchenRepository.UpdateAsync(Kitchendetails, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);


                response.Status = 200;
                response.Message = "Kitchen Documents updated successfully";
                response.Data = dynamicResponse;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateKitchenDocumentAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateKitchenDocumentAsync.");
                response.Status = 500;
                // The exception text is returned to the caller as part of the message.
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Mirrors the document method without any file handling. Each address field is replaced
        /// only when the DTO value is non-empty, and then the kitchen is saved.
        /// </summary>
        public async Task<ResponseDto<ExpandoObject>> UpdateKitchenAddressAsync(KitchenLocationUpdateDto kitchenProfileUpdateDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<ExpandoObject>();
            dynamic dynamicResponse = new ExpandoObject();
            try
            {
                var userId = await _jwtToken.ExtractUserId(cancellationToken);

                // As in the document method, a non-GUID user id returns 401 before the kitchen is
                // loaded.
                if (!Guid.TryParse(userId, out var guidUserId))
                {
                    _logger.Error($"\n\n Update GetOnlineStatusAsync Invalid GUID! UserId: {userId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var Kitchendetails = await _kitchenRepository.GetKitchenByUerIdAsync(guidUserId, cancellationToken);

                if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.Address))
                {
                    Kitchendetails.Address = kitchenProfileUpdateDto.Address;
                    dynamicResponse.Address = Kitchendetails.Address;
                }
                 if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.Address1))
                {
                    Kitchendetails.Address1 = kitchenProfileUpdateDto.Address1;
                    dynamicResponse.Address1 = Kitchendetails.Address1;
                }

                 if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.Address2))
                {
                    Kitchendetails.Address2 = kitchenProfileUpdateDto.Address2;
                    dynamicResponse.Address2 = Kitchendetails.Address2;
                }
                if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.PostCode))
                {
                    Kitchendetails.PostCode = kitchenProfileUpdateDto.PostCode;
                    dynamicResponse.PostCode = Kitchendetails.PostCode;

                }
                // LongitudeLatitude is copied as one string exactly as given. No parsing or range
                // check is made here.
                if (!string.IsNullOrEmpty(kitchenProfileUpdateDto.LongitudeLatitude))
                {
                    Kitchendetails.LongitudeLatitude = kitchenProfileUpdateDto.LongitudeLatitude;
                    dynamicResponse.LongitudeLatitude = kitchenProfileUpdateDto.LongitudeLatitude;
                }
                    // The entity is updated and saved even when no field was supplied. In that
                    // case the response is still 200 with an empty data object.
                    await _kitchenRepository.UpdateAsync(Kitchendetails, cancellationToken);
                await _kitchenRepository.SaveChangesAsync(cancellationToken);


                response.Status = 200;
                response.Message = "Kitchen Addresses updated successfully";
                response.Data = dynamicResponse;
            }
            catch (OperationCanceledException)
            {
                // Same mapping as the document method: cancellation becomes 408, and anything else
                // falls to the 500 handler below.
                _logger.Error("Operation was canceled during UpdatekitchenAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdatekitchenAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
