/*
 * Signs in an existing user from a client-supplied JWT identity token. It reads the token's
 * claims, finds the user by the email claim, and rejects the login for an unverified email or a
 * blocking account status. When those checks pass, it issues access and refresh tokens and builds
 * a role-specific profile for a kitchen, rider or customer. All steps run inside one unit-of-work
 * transaction. Every early exit rolls that transaction back before returning a ResponseDto with an
 * HTTP-style status code, and the success path saves and then commits. Exceptions are caught and
 * mapped to 401 or 500 responses rather than propagated.
 */
using AutoMapper;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Solvono.Business.Abstract;
using Solvono.DataObject;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Stripe;
using System.Dynamic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using static Solvono.Shared.Enums.GlobalEnums;
using NotificationConstants = Solvono.Shared.Constants.NotificationConstants;
using Task = System.Threading.Tasks.Task;
namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Returns a response whose Status and Message are always set; Data is filled only on the
        /// 200 path, so callers must check Status before reading Data. No user is created here: a
        /// token whose email has no matching user ends with 404.
        /// </summary>
        public async Task<ResponseDto<LoginResponseDto>> AppleSignInForAllAsync(AppleSignInDto appleSignInDto, CancellationToken cancellationToken)
        {
            ResponseDto<LoginResponseDto> response = new();
            // The transaction opens before any work, so each return path below must either roll
            // back or commit; a new early return without a rollback would leave the transaction
            // open.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                var handler = new JwtSecurityTokenHandler();
                // Only decodes the compact token into its header and claims. A null or malformed
                // IdToken throws here and lands in the general catch, which returns 500.
                var jwtToken = handler.ReadJwtToken(appleSignInDto.IdToken);

                // FirstOrDefault with ?.Value yields null when a claim is absent instead of
                // throwing, so a missing claim just produces a null local.
                var email = jwtToken.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
                var emailVerifiedStr = jwtToken.Claims.FirstOrDefault(c => c.Type == "email_verified")?.Value;
                var appleId = jwtToken.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
                var name = jwtToken.Claims.FirstOrDefault(c => c.Type == "name")?.Value;
                // Only a claim value exactly equal to the string "true" passes. A missing claim
                // gives null, which compares false and leads to the 400 below.
                var emailVerified = emailVerifiedStr == "true";

                if (!emailVerified)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 400;
                    response.Message = "Apple email is not verified.";
                    return response;
                }

                // The email claim is the sole link between the token and the stored user; the
                // subject and name claims read above play no part in the lookup.
                var user = await _userRepository.GetByEmailAsync(email, cancellationToken);
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 404;
                    response.Message = "Yours Apple Account is not Registered with Solvono App.";
                    return response;
                }

                // The status checks run in sequence and the first match returns. None of them
                // issues tokens, and the earlier checks report 404 or 202 while the later ones
                // report 403.
                if (user.Status == UserStatus.Deleted)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 404;
                    response.Message = "Cannot login! Account has been deleted.";
                    return response;
                }

                // 202 here is not a successful login: Data stays null and no token exists, so
                // clients must not treat every 2xx status as signed in.
                if (user.Status == UserStatus.Pending_Invitation)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 202;
                    response.Message = "Invitation not accepted yet!";
                    return response;
                }

                if (user.Status == UserStatus.Pending_Aprroval)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 202;
                    response.Message = "Your account is pending approval by the admin. You will be able to access the application once it is approved.";
                    return response;
                }

                if (user.Status == UserStatus.InActive)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 403;
                    response.Message = "Cannot login! Account has been blocked!";
                    return response;
                }
                if (user.Status == UserStatus.UnVerify)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 403;
                    response.Message = "Cannot login! Account has been UnVerified by Admin!";
                    return response;
                }
                if (user.Status == UserStatus.Pending_Activation)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 403;
                    response.Message = "Cannot login! Your account has been verified but is pending activation by an admin!";
                    return response;
                }
                // Even an account whose status passes every check above is refused until its email
                // OTP flag is set.
                if (user.Is_EmailOtpVerified == false)
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 403;
                    response.Message = "Cannot login! Your email is not verified yet.";
                    return response;
                }

                // Generate JWT token
                var token = await _jwtToken.GenerateToken(user);
                // The refresh token is stored on the user with a 7-day UTC expiry. It is persisted
                // only by the user update and commit at the end, so a failure before then leaves
                // the old refresh token in place.
                var refreshToken = _jwtToken.GenerateRefreshToken();

                user.RefreshToken = refreshToken;
                user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                // Marks the first login as done; like the other user changes, this is only saved
                // if the whole method reaches the commit.
                user.Is_FirstTime = false;
                user.UpdatedAt = DateTime.UtcNow;

                #region Send notification

                var body = "A new device has just logged in with your email";

                var data = new Dictionary<string, object>
                {
                    { "type", "LogIn" },
                };

                // The push payload must be string-to-string, so each value is JSON-serialized. For
                // example, the object value LogIn becomes the string "LogIn" including its
                // surrounding quote characters, which the receiving app has to parse.
                Dictionary<string, string> newNotificationData = new Dictionary<string, string>();
                if (data != null)
                {
                    foreach (var item in data)
                    {
                        string jsonString = JsonConvert.SerializeObject(item.Value);
                        newNotificationData.Add(item.Key, jsonString);
                    }
                }
                #endregion



                // An ExpandoObject lets each role branch attach its own set of properties, so the
                // serialized UserData shape differs by role. A user whose RoleId matches none of
                // the three cases gets an empty object but still receives tokens.
                dynamic loggedInUser = new ExpandoObject();
                switch (user.RoleId)
                {
                    case Guid roleId when roleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key:
                        // Two reads are needed: the kitchen entity is the tracked row that gets
                        // modified and saved, while kitchenData is a read-only projection carrying
                        // names, ratings, documents and balance. If either comes back null, the
                        // property access throws and the method returns 500.
                        var kitchen = await _kitchenRepository.GetKitchenAsync(user.Id, false, cancellationToken);
                        var kitchenData = await _kitchenRepository.GetKitchenDataAsync(user.Id, cancellationToken);
                        loggedInUser.UserMode = SignupAs.Kitchen;
                        loggedInUser.KitchenId = kitchenData.Id;
                        loggedInUser.UserId = user.Id;
                        loggedInUser.KitchenName = kitchenData.Name;
                        // User Details
                        loggedInUser.FirstName = kitchenData.FirstName;
                        loggedInUser.MiddleName = kitchenData.MiddleName;
                        loggedInUser.LastName = kitchenData.LastName;
                        loggedInUser.FoodHandlersPermit = kitchenData.FoodHandlersPermit;
                        loggedInUser.SocialSecurityNumber = kitchenData.SocialSecurityNumber;
                        loggedInUser.Image = kitchenData.Image;
                        loggedInUser.IsAvailable = kitchenData.IsAvailable;
                        loggedInUser.DineIn = kitchen.DineIn;
                        loggedInUser.Images = kitchenData.Images;
                        loggedInUser.Documents = kitchenData.Documents;
                        loggedInUser.DeliveryType = kitchenData.DeliveryType;
                        // Kitchen Profile
                        loggedInUser.Biography = kitchenData.Biography;
                        loggedInUser.PhoneNumber = kitchenData.PhoneNumber;
                        loggedInUser.Address = kitchen.Address;
                        loggedInUser.Address1 = kitchen.Address1;
                        loggedInUser.Address2 = kitchen.Address2;
                        loggedInUser.LongitudeLatitude = kitchen.LongitudeLatitude;
                        loggedInUser.Street = kitchen.Street;
                        loggedInUser.Apartment = kitchen.Apartment;
                        loggedInUser.PostCode = kitchen.PostCode;
                        loggedInUser.City = kitchen.City;
                        loggedInUser.State = kitchen.State;
                        loggedInUser.Country = kitchen.Country;
                        loggedInUser.FreeDelivery = kitchen.FreeDelivery;
                        // Kitchens always receive 0 for delivery distance and delivery charges in
                        // this response, whatever is stored.
                        loggedInUser.DeliveryDistance = 0;
                        loggedInUser.DeliveryCharges = 0;
                        loggedInUser.KitchenLicenseNo = kitchenData.License;
                        loggedInUser.WalletBalance = kitchenData.WalletBalance;
                        loggedInUser.TotalRatingCount = kitchenData.totalRatingCount;
                        loggedInUser.Rating = kitchenData.AverageRating;
                        if (kitchenData.Reviews.Any())
                        {
                            // ToDictionary throws on a duplicate key, so Reviews must hold at most
                            // one entry per rating value; a duplicate would surface as a 500.
                            // Example: entries Five→3 and One→1 give TotalFive 3, TotalOnes 1 and
                            // zero for the rest.
                            var counts = kitchenData.Reviews.ToDictionary(r => r.Rating, r => r.Count);

                            loggedInUser.RatingStars = new RatingsDto
                            {
                                TotalOnes = counts.TryGetValue(GlobalEnums.Rating.One, out var one) ? one : 0,
                                TotalTwo = counts.TryGetValue(GlobalEnums.Rating.Two, out var two) ? two : 0,
                                TotalThree = counts.TryGetValue(GlobalEnums.Rating.Three, out var three) ? three : 0,
                                TotalFour = counts.TryGetValue(GlobalEnums.Rating.Four, out var four) ? four : 0,
                                TotalFive = counts.TryGetValue(GlobalEnums.Rating.Five, out var five) ? five : 0
                            };
                        }
                        else
                        {
                            // With no reviews, every star count is zero, so RatingStars is never
                            // null for a kitchen.
                            loggedInUser.RatingStars = new RatingsDto
                            {
                                TotalOnes = 0,
                                TotalTwo = 0,
                                TotalThree = 0,
                                TotalFour = 0,
                                TotalFive = 0
                            };
                        }
                        loggedInUser.timings = kitchenData.timings;
                        loggedInUser.Refund = kitchenData.Refunds;

                        // The push goes to the device token stored before this login, so the
                        // previously registered device is told about the new sign-in. Tokens of 10
                        // characters or fewer are skipped. Send failures are swallowed so that a
                        // notification problem cannot block the login.
                        if (user.Send_Push && !string.IsNullOrEmpty(kitchen.DeviceToken) && kitchen.DeviceToken.Length > 10)
                        {
                            try
                            {
                                await _firebaseNotificationService.SendNotificationAsync(kitchen.DeviceToken, Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The stored token is then replaced by the one sent in this request, so
                        // later pushes target the newly signed-in device. The order matters:
                        // swapping these steps would notify the new device instead of the old one.
                        kitchen.DeviceToken = appleSignInDto.DeviceToken;
                        loggedInUser.DeviceToken = kitchen.DeviceToken;
                        kitchen.UpdatedAt = DateTime.UtcNow;
                        // This only stages the change in the unit of work. It is written by
                        // SaveChangesAsync and made durable only by CommitAsync at the end.
                        await _kitchenRepository.UpdateAsync(kitchen);
                        break;
                    case Guid roleId when roleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key:
                        var rider = await _riderRepository.GetRiderAsync(user.Id, false, cancellationToken);
                        loggedInUser.Is_Online = rider.Is_Online;
                        // Rider Details
                        loggedInUser.Id = rider.Id;
                        loggedInUser.UserId = user.Id;
                        loggedInUser.UserMode = SignupAs.Rider;
                        // Stored image and card values are object-storage keys resolved through
                        // GetObject; an empty or null key yields null instead of calling storage.
                        loggedInUser.Image = !string.IsNullOrEmpty(rider.Image) ? _objectStorageService.GetObject(rider.Image) : null;
                        loggedInUser.Front = !string.IsNullOrEmpty(rider.Front) ? _objectStorageService.GetObject(rider.Front) : null;
                        loggedInUser.Back = !string.IsNullOrEmpty(rider.Back) ? _objectStorageService.GetObject(rider.Back) : null;
                        loggedInUser.Biography = rider.Biography;
                        loggedInUser.PhoneNumber = rider.PhoneNumber;
                        loggedInUser.IsAvailable = rider.IsAvailable;
                        loggedInUser.Address = rider.Address;
                        loggedInUser.Address1 = rider.Address1;
                        loggedInUser.Address2 = rider.Address2;
                        loggedInUser.IsInsuredBy = rider.IsInsuredBy;
                        loggedInUser.FirstName = rider.FirstName;
                        loggedInUser.MiddleName = rider.MiddleName;
                        loggedInUser.LastName = rider.LastName;
                        loggedInUser.FoodHandlersPermit = rider.FoodHandlersPermit;
                        loggedInUser.SocialSecurityNumber = rider.SocialSecurityNumber;
                        loggedInUser.InsuranceCard = rider.InsuranceCard;
                        loggedInUser.LongitudeLatitude = rider.LongitudeLatitude;
                        loggedInUser.Street = rider.Street;
                        loggedInUser.Apartment = rider.Apartment;
                        loggedInUser.PostCode = rider.PostCode;
                        loggedInUser.City = rider.City;
                        loggedInUser.State = rider.State;
                        loggedInUser.Country = rider.Country;
                        // A second query supplies the vehicle, licence, rating, document and
                        // wallet details that the rider entity itself does not carry here.
                        var riderLoginDetails = await _riderRepository.GetRiderLoginDetailsAsync(rider.Id, cancellationToken);
                        loggedInUser.ModelNumber = riderLoginDetails.VehicleModel;
                        loggedInUser.NumberPlate = riderLoginDetails.VehicleNumber;
                        loggedInUser.LicenseNo = riderLoginDetails.LicenseNumber;
                        loggedInUser.Rating = riderLoginDetails.AverageRating;
                        loggedInUser.VehicalType = riderLoginDetails.vehicalType;
                        loggedInUser.totalRatingCount = riderLoginDetails.CountReviews;
                        loggedInUser.RatingStars = riderLoginDetails.Ratings;
                        loggedInUser.Documents = riderLoginDetails.RiderDocuments;
                        loggedInUser.WalletBalance = riderLoginDetails.Balance;
                        // The old rider token is captured before it is overwritten below,
                        // following the same notify-then-replace order as the kitchen branch.
                        var _deviceToken = rider.DeviceToken;
                        if (user.Send_Push && !string.IsNullOrEmpty(_deviceToken) && _deviceToken.Length > 10)
                        {
                            try
                            {
                                await _firebaseNotificationService.SendNotificationAsync(_deviceToken, Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        rider.DeviceToken = appleSignInDto.DeviceToken;
                        loggedInUser.DeviceToken = rider.DeviceToken;
                        rider.UpdatedAt = DateTime.UtcNow;
                        await _riderRepository.UpdateAsync(rider);
                        break;
                    case Guid roleId when roleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key:
                        // User Data
                        loggedInUser.Name = user.Name;
                        loggedInUser.Email = user.Email;
                        loggedInUser.Send_Email = user.Send_Email;
                        loggedInUser.Send_SMS = user.Send_SMS;
                        loggedInUser.Send_Push = user.Send_Push;
                        loggedInUser.TimeZone = user.TimeZone;
                        loggedInUser.CreatedAt = user.CreatedAt;

                        // Customer Data
                        var customer = await _customerRepository.GetCustomerAsync(user.Id, false, cancellationToken);
                        // The default address is looked up by the customer's Id, not the user's
                        // Id, so the customer must be loaded first.
                        var customerAddress = await _customerRepository.GetCustomerDefaultAddressAsync(customer.Id, cancellationToken);
                        loggedInUser.Id = customer.Id;
                        loggedInUser.UserMode = SignupAs.Customer;
                        loggedInUser.Image = !string.IsNullOrEmpty(customer.Image) ? _objectStorageService.GetObject(customer.Image) : null;
                        loggedInUser.Biography = customer.Biography;
                        // A non-empty phone number in the request overwrites the stored one, and
                        // that value is saved with the customer update. An empty or null request
                        // value keeps the existing number.
                        customer.PhoneNumber = !string.IsNullOrEmpty(appleSignInDto.PhoneNumber) ? appleSignInDto.PhoneNumber : customer.PhoneNumber;
                        loggedInUser.PhoneNumber = customer.PhoneNumber;
                        if (customerAddress is not null)
                        {
                            loggedInUser.CustomerAddressId = customerAddress.Id;
                            loggedInUser.Address = customerAddress.Address;
                            loggedInUser.LongitudeLatitude = customerAddress.LongitudeLatitude;
                            loggedInUser.Street = customerAddress.Street;
                            loggedInUser.Apartment = customerAddress.Apartment;
                            loggedInUser.PostCode = customerAddress.PostCode;
                            loggedInUser.City = customerAddress.City;
                            loggedInUser.State = customerAddress.State;
                            loggedInUser.Country = customerAddress.Country;
                        }
                        else
                        {
                            // With no default address, empty strings are sent instead of nulls, so
                            // the customer profile always carries every address field.
                            loggedInUser.CustomerAddressId = "";
                            loggedInUser.Address = "";
                            loggedInUser.LongitudeLatitude = "";
                            loggedInUser.Street = "";
                            loggedInUser.Apartment = "";
                            loggedInUser.PostCode = "";
                            loggedInUser.City = "";
                            loggedInUser.State = "";
                            loggedInUser.Country = "";
                        }
                        // This reads through the customer's User and Wallet navigations; if either
                        // is not loaded and is null, the exception leads to the 500 path.
                        loggedInUser.WalletBalance = customer.User.Wallet.Balance;
                        if (user.Send_Push && !string.IsNullOrEmpty(customer.DeviceToken) && customer.DeviceToken.Length > 10)
                        {
                            try
                            {
                                await _firebaseNotificationService.SendNotificationAsync(customer.DeviceToken, Solvono.Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        customer.DeviceToken = appleSignInDto.DeviceToken;
                        loggedInUser.DeviceToken = customer.DeviceToken;
                        // Only customer logins receive the service's public key in their profile.
                        loggedInUser.PublicKey = _publicKey;
                        customer.UpdatedAt = DateTime.UtcNow;
                        await _customerRepository.UpdateAsync(customer);
                        break;
                }

                // The user update carries the refresh token, first-login flag and timestamp.
                // SaveChangesAsync must run before CommitAsync so that the staged role and user
                // changes are written inside the open transaction.
                await _userRepository.UpdateAsync(user);
                await _unitOfWork.SaveChangesAsync();
                await _unitOfWork.CommitAsync();

                response.Status = 200;
                response.Message = "Registered user and logged in successfully!";
                // On success the response bundles the access token, the refresh token and the
                // role-specific dynamic profile built above.
                response.Data = new LoginResponseDto
                {
                    Token = token,
                    RefreshToken = refreshToken,
                    UserData = loggedInUser
                };
            }
            catch (SecurityTokenValidationException)
            {
                // The token-validation failure case is reported as 401, and the transaction is
                // rolled back so that no staged changes persist.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 401;
                response.Message = "Invalid Apple token.";
                return response;
            }
            catch (Exception ex)
            {
                // Any other failure, including null lookups in the role branches, is rolled back,
                // logged and reported as a generic 500 without exception details.
                await _unitOfWork.RollbackAsync();
                _logger.Error("Apple Sign-In Error: ", ex);
                response.Status = 500;
                response.Message = "Something went wrong with Apple Sign-In.";
                return response;
            }
            // Reached only when the try block completes, carrying the 200 response built there.
            return response;
        }
    }
}
