/*
 * Builds the signed-in kitchen user's profile as a dynamically shaped response. The user id comes
 * from the JWT and is parsed as a GUID. The kitchen record is then loaded from the repository and
 * copied field by field into an ExpandoObject, with the star-rating counts reshaped into a fixed
 * five-bucket DTO. Every outcome is returned as a ResponseDto with an HTTP status code rather than
 * thrown: 401 for a bad id, 408 for cancellation, 500 for anything else.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.User;
using Microsoft.Extensions.Caching.Memory;
using System.Dynamic;
using System.Net;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{ 
    public partial class KitchenService : BaseService, IKitchenService
    {
        public async Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken)
        {
            dynamic response = new ResponseDto<ExpandoObject>();
            try
            {
                // TryParse fails for a null, empty or malformed id string, so each of those cases
                // takes the 401 branch below.
                var isValidGuid = Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken),out var userId);
                if (!isValidGuid)
                {
                    _logger.Error($"\n\n App kitchen GetMeAsync Invalid GUID! UserId: {userId}");

                    response.Message = $"Invalid user ID format!";
                    // No Data is set here, so the caller gets only a message and status.
                    response.Status = (int)HttpStatusCode.Unauthorized;
                    return response;
                }
                
                // If the repository returns null, the first property read below throws, and the
                // general catch turns that into a 500.
                KitchenMeViewModel kitchen = await _kitchenRepository.GetKitchenMeAsync(userId,cancellationToken);
                // The ExpandoObject's member names become the response's keys, so renaming a
                // property here changes the payload contract.
                dynamic item = new ExpandoObject();
                item.Id = kitchen.Id;
                item.Name = kitchen.Name;
                item.FirstName = kitchen.FirstName; 
                item.MiddleName = kitchen.MiddleName; 
                item.LastName = kitchen.LastName; 
                // ZipCode and PostCode are separate keys that both carry kitchen.PostCode.
                item.ZipCode = kitchen.PostCode; 
                item.FoodHandlersPermit = kitchen.FoodHandlersPermit; 
                item.SocialSecurityNumber = kitchen.SocialSecurityNumber; 
                item.Email = kitchen.Email; 
                item.Send_Email = kitchen.Send_Email; 
                item.Send_SMS = kitchen.Send_SMS; 
                item.Send_Push = kitchen.Send_Push; 
                item.TimeZone = kitchen.TimeZone; 
                item.CreatedAt = kitchen.CreatedAt; 
                // UserMode is a constant for this endpoint, not a value read from the stored
                // record.
                item.UserMode = SignupAs.Kitchen; 
                item.KitchenId = kitchen.KitchenId; 
                item.KitchenName = kitchen.KitchenName; 
                item.IsAvailable = kitchen.IsAvailable; 
                item.Image = kitchen.Image;
                item.Images = kitchen.Images; 
                item.Documents = kitchen.Documents; 
                item.DeliveryType = kitchen.DeliveryType; 
                item.DineIn = kitchen.DineIn; 
                item.Biography = kitchen.Biography; 
                item.PhoneNumber = kitchen.PhoneNumber; 
                item.Address = kitchen.Address; 
                item.Address1 = kitchen.Address1; 
                item.Address2 = kitchen.Address2; 
                item.LongitudeLatitude = kitchen.LongitudeLatitude; 
                item.Street = kitchen.Street; 
                item.Apartment = kitchen.Apartment; 
                item.PostCode = kitchen.PostCode; 
                item.City = kitchen.City; 
                item.State = kitchen.State; 
                item.Country = kitchen.Country; 
                item.FreeDelivery = kitchen.FreeDelivery; 
                item.DeliveryDistance = kitchen.DeliveryDistance;
                item.DeliveryCharges = kitchen.DeliveryCharges; 
                // The repository's License value is exposed under the key KitchenLicenseNo.
                item.KitchenLicenseNo = kitchen.License;
                item.WalletBalance = kitchen.WalletBalance; 
                item.TotalRatingCount = kitchen.TotalRatingCount; 
                item.Rating = kitchen.Rating; 
                
                // For example, Reviews of {Five: 3, Four: 1} become TotalFive 3, TotalFour 1 and
                // zero for the other three buckets. Two reviews entries with the same Rating make
                // ToDictionary throw, which ends in the 500 branch.
                if (kitchen.Reviews.Any())
                { 
                    // Convert Reviews to a dictionary for faster lookups
                    var reviewDict = kitchen.Reviews.ToDictionary(r => r.Rating, r => r.Count);

                    // Assign values or default to 0
                    item.RatingStars = new RatingsDto
                    {
                        TotalOnes = reviewDict.TryGetValue(Rating.One, out var ones) ? ones : 0,
                        TotalTwo = reviewDict.TryGetValue(Rating.Two, out var two) ? two : 0,
                        TotalThree = reviewDict.TryGetValue(Rating.Three, out var three) ? three : 0,
                        TotalFour = reviewDict.TryGetValue(Rating.Four, out var four) ? four : 0,
                        TotalFive = reviewDict.TryGetValue(Rating.Five, out var five) ? five : 0
                    };

                }
                else
                {
                    // Both branches set RatingStars, so the key is present even when there are no
                    // reviews.
                    item.RatingStars = new RatingsDto
                    {
                        TotalOnes = 0,
                        TotalTwo = 0,
                        TotalThree = 0,
                        TotalFour = 0,
                        TotalFive = 0
                    };
                }

                item.timings = kitchen.timings;
                item.refund = kitchen.Refunds;
                item.DeviceToken = kitchen.DeviceToken;
                // Because response is dynamic, this assignment is bound at runtime against
                // ResponseDto<ExpandoObject>.Data.
                response.Data = item;
                response.Message = $"Kitchen refreshed";
                response.Status = (int)HttpStatusCode.OK;
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token maps to 408. This catch must stay before the
                // general Exception catch, which would otherwise absorb it.
                _logger.Error("Operation was canceled during kitchen GetKitchenDashboardAsync.");
                response.Status = (int)HttpStatusCode.RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other failure, including a null kitchen or duplicate ratings, ends here with
                // a generic message so exception details stay out of the response.
                _logger.Error(ex, "An unexpected error occurred during kitchen GetKitchenDashboardAsync.");
                response.Status = (int)HttpStatusCode.InternalServerError;
                response.Message = $"An unexpected error occurred.";
            }

            // Every path that does not return early reaches this return, with Data set only on
            // success.
            return response;
        }
    }
}
