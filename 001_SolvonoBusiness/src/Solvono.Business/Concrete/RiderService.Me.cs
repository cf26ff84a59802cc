/*
 * Builds the signed-in rider's profile as a dynamic object for an API response. The user id is
 * read from the JWT, parsed as a Guid and used to load the rider with login details from the
 * repository. Its fields are then copied into an ExpandoObject and wrapped in a ResponseDto whose
 * Status holds an HTTP code: 401 for an unparsable id, 200 on success, 408 on cancellation and 500
 * otherwise.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.Shared.Enums;
using Microsoft.AspNetCore.Http;
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        public async Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken)
        {
            // Created before the try so that every branch, including both catches, fills and
            // returns this same object.
            var response = new ResponseDto<ExpandoObject>();
            try
            {

                // A missing or non-Guid id claim fails TryParse and returns 401 before any
                // repository call is made.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var userId))
                {
                    _logger.Error($"\n\n App rider GetMeAsync Invalid GUID! UserId: {userId}");
                    response.Message = $"Invalid user ID format!";
                    response.Status = StatusCodes.Status401Unauthorized;
                    return response;
                }

                // Member names on the ExpandoObject are case-sensitive, so each assignment below
                // adds a key exactly as spelled.
                dynamic loggedInUser = new ExpandoObject();

                // If this returns null, reading entity.Id throws, and the general catch turns that
                // into a 500.
                RiderWithDetailsViewModel entity = await _riderRepository.GetRiderWithLoginDetailsAsync(userId, cancellationToken);

                loggedInUser.Id = entity.Id;
                // The three parts are joined with single spaces, so an empty MiddleName gives two
                // spaces, e.g. "Ann  Lee".
                loggedInUser.Name = $"{entity.FirstName} {entity.MiddleName} {entity.LastName}";
                loggedInUser.FirstName = entity.FirstName;
                loggedInUser.MiddleName = entity.MiddleName;
                loggedInUser.LastName = entity.LastName;
                loggedInUser.FoodHandlersPermit = entity.FoodHandlersPermit;
                loggedInUser.SocialSecurityNumber = entity.SocialSecurityNumber;
                loggedInUser.InsuranceCard = entity.InsuranceCard;
                loggedInUser.IsInsuredBy = entity.IsInsuredBy;
                loggedInUser.Front = entity.Front;
                loggedInUser.Back = entity.Back;
                // The same value is also written below as VehicalType, so the result carries both
                // keys.
                loggedInUser.vehicalType = entity.vehicalType;
                loggedInUser.Email = entity.Email;
                loggedInUser.Is_Online = entity.Is_Online;
                loggedInUser.Send_Email = entity.Send_Email;
                loggedInUser.Send_SMS = entity.Send_SMS;
                loggedInUser.Send_Push = entity.Send_Push;
                loggedInUser.TimeZone = entity.TimeZone;
                loggedInUser.CreatedAt = entity.CreatedAt;
                // This is always the Rider mode, whatever the stored account holds.
                loggedInUser.UserMode = GlobalEnums.SignupAs.Rider;
                loggedInUser.Image = entity.Image;
                loggedInUser.Biography = entity.Biography;
                loggedInUser.PhoneNumber = entity.PhoneNumber;
                loggedInUser.IsAvailable = entity.IsAvailable;
                loggedInUser.Address = entity.Address;
                loggedInUser.Address1 = entity.Address1;
                loggedInUser.Address2 = entity.Address2;
                loggedInUser.LongitudeLatitude = entity.LongitudeLatitude;
                loggedInUser.Street = entity.Street;
                loggedInUser.Apartment = entity.Apartment;
                loggedInUser.PostCode = entity.PostCode;
                loggedInUser.City = entity.City;
                loggedInUser.State = entity.State;
                loggedInUser.Country = entity.Country;
                // Vehicle and licence fields are exposed under names that differ from the view
                // model's property names.
                loggedInUser.ModelNumber = entity.VehicleModel;
                loggedInUser.NumberPlate = entity.VehicleNumber;
                loggedInUser.LicenseNo = entity.LicenseNumber;
                loggedInUser.VehicalType = entity.vehicalType;
                loggedInUser.Rating = entity.AverageRating;
                loggedInUser.Documents = entity.RiderDocuments;
                loggedInUser.totalRatingCount = entity.CountReviews;
                loggedInUser.RatingStars = entity.Ratings;
                loggedInUser.WalletBalance = entity.Balance;
                loggedInUser.DeviceToken = entity.DeviceToken;



                response.Data = loggedInUser;
                response.Message = "Rider refreshed";
                response.Status = StatusCodes.Status200OK;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during rider GetMeAsync.");
                response.Status = StatusCodes.Status408RequestTimeout;
                response.Message = $"Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during rider GetMeAsync.");
                response.Status = StatusCodes.Status500InternalServerError;
                // The exception text is appended directly after the fixed sentence, with no
                // separator.
                response.Message = $"An unexpected error occurred.{ex.Message}";
            }

            return response;
        }
    }
}
