/*
 * Signs in an already registered user from a Google ID token and returns a JWT, a refresh token
 * and a role-shaped profile. One unit-of-work transaction is opened first, and every exit path
 * either rolls it back or saves and commits it. The token is validated, then the stored user is
 * looked up by the token's email and checked against a fixed sequence of account states, each of
 * which returns early. For kitchen, rider and customer roles, the role record supplies profile
 * fields, and a login alert goes to that record's previously stored device. The device token is
 * then replaced with the one from the request. Token validation failures, cancellation and any
 * other exception are mapped to 401, 408 and 500 responses.
 */
using Google.Apis.Auth;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants;
using static Solvono.Shared.Constants.SolvonoInitialData;
using Solvono.Shared.Enums;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        public async Task<ResponseDto<LoginResponseDto>> GoogleSignInForAllAsync(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken)
        {
            ResponseDto<LoginResponseDto> response = new ResponseDto<LoginResponseDto>();
            // The transaction is opened before any validation, so every later early return must
            // call RollbackAsync. Otherwise the transaction would stay open on the unit of work.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                var validationSettings = new GoogleJsonWebSignature.ValidationSettings();
                // ValidateAsync throws InvalidJwtException for a malformed, expired or badly
                // signed token. That exception is caught below and becomes a 401, so reaching the
                // next line means the payload's claims can be read.
                var validatedPayload = await GoogleJsonWebSignature.ValidateAsync(googleSignInDto.IdToken, validationSettings);

                // Only a Google-verified email is used for lookup. An unverified address falls to
                // the else branch and returns 401 without touching the database.
                if (validatedPayload.EmailVerified)
                {
                    var email = validatedPayload.Email;
                    var name = validatedPayload.Name;
                    var picture = validatedPayload.Picture;

                    // The email from the token is the only link to a stored account. No user is
                    // created here, so an unknown email ends in the 404 branch.
                    var user = await _userRepository.GetByEmailAsync(email, cancellationToken);
                    if (user != null)
                    {
                        // The status checks run in a fixed order and each returns at once. The
                        // first match decides the reply, and Data is never set on these paths.
                        // Deleted, Invited and Pending use 204, 201 and 202. Because those codes
                        // are also in the 2xx range, a caller must treat only 200 with Data as a
                        // successful login.
                        if (user.Status == UserStatus.Deleted)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 204;
                            response.Message = $"Cannot login! Account has been deleted.";
                            return response;
                        }

                        if (user.Status == UserStatus.Invited)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 201;
                            response.Message = $"Invitation not accepted yet!";
                            return response;
                        }

                        if (user.Status == UserStatus.Pending)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 202;
                            response.Message = $"Your account is pending approval by the admin. You will be able to access the application once it is approved.";
                            return response;
                        }

                        if (user.Status == UserStatus.Blocked)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 403;
                            response.Message = $"Cannot login! Account has been blocked!";
                            return response;
                        }

                        if (user.Status == UserStatus.UnVerified)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 403;
                            response.Message = "Cannot login! Account has been UnVerified by Admin!";
                            return response;
                        }

                        if (user.Status == UserStatus.VerifiedWithoutActive)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 403;
                            response.Message = "Cannot login! Your account has been verified but is pending activation by an admin!";
                            return response;
                        }

                        // This check runs only after the status checks pass, so a user who is, for
                        // example, Blocked with an unverified email gets the Blocked message, not
                        // this one.
                        if (user.Is_EmailOtpVerified == false)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 403;
                            response.Message = "Cannot login! Your email is not verified yet.";
                            return response;
                        }

                        // Both tokens are made before anything is saved. If a later step throws,
                        // the general catch returns 500 and these tokens are never sent back.
                        string token = await _jwtToken.GenerateToken(user);
                        string refreshToken = _jwtToken.GenerateRefreshToken();

                        user.RefreshToken = refreshToken;
                        // The expiry is counted from now in UTC, so a sign-in at 09:00 UTC gives a
                        // refresh token valid until 09:00 UTC seven days later.
                        user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                        user.Is_FirstTime = false;
                        user.UpdatedAt = DateTime.UtcNow;

                        // The expando gets a different set of properties in each role branch and
                        // is returned as UserData. For a role key matching none of the three
                        // branches it stays empty, yet the tokens are still issued and the user is
                        // saved.
                        dynamic loggedInUser = new System.Dynamic.ExpandoObject();
                        var body = $"A new device has just logged in with your email";
                        var roleRelatedData = new Dictionary<string, object>
                        {
                            { "type", "LogIn" }
                        };

                        // Each value is JSON-serialized before it goes into the string map. The
                        // string "LogIn" is therefore stored with its quotes as "\"LogIn\"", and a
                        // receiver must JSON-decode it to compare it.
                        var newNotificationData = new Dictionary<string, string>();
                        if (roleRelatedData != null)
                        {
                            foreach (var kvp in roleRelatedData)
                            {
                                var serializedValue = JsonConvert.SerializeObject(kvp.Value);
                                newNotificationData.Add(kvp.Key, serializedValue);
                            }
                        }

                        // The kitchen branch reads two shapes of the same kitchen. The kitchen
                        // entity supplies address and dine-in fields and is the object updated
                        // below. The kitchenData projection supplies names, media, ratings,
                        // timings and wallet balance.
                        if (user.RoleId == SolvonoRoles.Kitchen_Role_Key)
                        {
                            var kitchen = await _kitchenRepository.GetKitchenAsync(user.Id, false, cancellationToken);
                            var kitchenData = await _kitchenRepository.GetKitchenDataAsync(user.Id, cancellationToken);

                            loggedInUser.UserMode = GlobalEnums.SignupAs.kitchen;
                            loggedInUser.KitchenId = kitchenData.Id;
                            loggedInUser.UserId = user.Id;
                            loggedInUser.KitchenName = kitchenData.Name;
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
                            loggedInUser.DeliveryDistance = 0;
                            loggedInUser.DeliveryCharges = 0;
                            loggedInUser.KitchenLicenseNo = kitchenData.License;
                            loggedInUser.WalletBalance = kitchenData.WalletBalance;
                            loggedInUser.TotalRatingCount = kitchenData.totalRatingCount;
                            loggedInUser.Rating = kitchenData.AverageRating;
                            // Reviews are grouped counts keyed by rating. For example, ONE→3 and
                            // FIVE→7 gives TotalOnes 3, TotalFive 7 and the other three 0. Two
                            // entries with the same rating would make ToDictionary throw, which
                            // the general catch turns into a 500.
                            if (kitchenData.Reviews.Any())
                            {
                                var counts = kitchenData.Reviews.ToDictionary(r => r.Rating, r => r.Count);
                                loggedInUser.RatingStars = new RatingsDto
                                {
                                    TotalOnes = counts.TryGetValue(GlobalEnums.Rating.ONE, out var v1) ? v1 : 0,
                                    TotalTwo = counts.TryGetValue(GlobalEnums.Rating.TWO, out var v2) ? v2 : 0,
                                    TotalThree = counts.TryGetValue(GlobalEnums.Rating.THREE, out var v3) ? v3 : 0,
                                    TotalFour = counts.TryGetValue(GlobalEnums.Rating.FOUR, out var v4) ? v4 : 0,
                                    TotalFive = counts.TryGetValue(GlobalEnums.Rating.FIVE, out var v5) ? v5 : 0
                                };
                            }
                            else
                            {
                                // With no reviews, all five counters are set explicitly to zero,
                                // so RatingStars is never left unset for a kitchen.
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

                            // The alert goes to the device token already stored, which is the
                            // previously signed-in device, before it is overwritten. It is sent
                            // only when the user allows push and the token is longer than 10
                            // characters, so a 10-character token is skipped.
                            if (user.Send_Push == true && !string.IsNullOrEmpty(kitchen.DeviceToken) && kitchen.DeviceToken.Length > 10)
                            {
                                try
                                {
                                    // The empty catch means a failed push send never blocks the
                                    // sign-in or rolls back the transaction.
                                    await _firebaseNotificationService.SendNotificationAsync(kitchen.DeviceToken, Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                                }
                                catch (Exception ex) { }
                            }

                            // The stored token is replaced by whatever the request sent, including
                            // null or empty. The next sign-in will alert this device instead.
                            kitchen.DeviceToken = googleSignInDto.DeviceToken;
                            loggedInUser.DeviceToken = kitchen.DeviceToken;
                            kitchen.UpdatedAt = DateTime.UtcNow;
                            // Only the kitchen change is staged here. It is written together with
                            // the user update by the single SaveChangesAsync after the role
                            // branches.
                            await _kitchenRepository.UpdateAsync(kitchen);
                        }
                        else if (user.RoleId == SolvonoRoles.Rider_Role_Key)
                        {
                            // The rider is read first because its Id is needed for the second
                            // query, GetRiderLoginDetailsAsync, which returns the vehicle,
                            // licence, rating and wallet details.
                            var rider = await _riderRepository.GetRiderAsync(user.Id, false, cancellationToken);

                            loggedInUser.Is_Online = rider.Is_Online;
                            loggedInUser.Id = rider.Id;
                            loggedInUser.UserId = user.Id;
                            loggedInUser.UserMode = GlobalEnums.SignupAs.rider;
                            // The object storage service is called only when a key is stored. Each
                            // empty image, front or back key is returned as null instead.
                            loggedInUser.Image = !string.IsNullOrEmpty(rider.Image) ? _objectStorageService.GetObject(rider.Image, 30) : null;
                            loggedInUser.Front = !string.IsNullOrEmpty(rider.Front) ? _objectStorageService.GetObject(rider.Front, 30) : null;
                            loggedInUser.Back = !string.IsNullOrEmpty(rider.Back) ? _objectStorageService.GetObject(rider.Back, 30) : null;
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
                            var riderData = await _riderRepository.GetRiderLoginDetailsAsync(rider.Id, cancellationToken);
                            loggedInUser.ModelNumber = riderData.VehicleModel;
                            loggedInUser.NumberPlate = riderData.VehicleNumber;
                            loggedInUser.LicenseNo = riderData.LicenseNumber;
                            loggedInUser.Rating = riderData.AverageRating;
                            loggedInUser.VehicalType = riderData.vehicalType;
                            loggedInUser.totalRatingCount = riderData.CountReviews;
                            loggedInUser.RatingStars = riderData.Ratings;
                            loggedInUser.Documents = riderData.RiderDocuments;
                            loggedInUser.WalletBalance = riderData.Balance;

                            // As in the kitchen branch, the rider's old token is captured and
                            // alerted before being replaced by the request's token.
                            var deviceToken = rider.DeviceToken;
                            if (user.Send_Push == true && !string.IsNullOrEmpty(deviceToken) && deviceToken.Length > 10)
                            {
                                try
                                {
                                    await _firebaseNotificationService.SendNotificationAsync(deviceToken, Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                                }
                                catch (Exception ex) { }
                            }

                            rider.DeviceToken = googleSignInDto.DeviceToken;
                            loggedInUser.DeviceToken = rider.DeviceToken;
                            rider.UpdatedAt = DateTime.UtcNow;
                            await _riderRepository.UpdateAsync(rider);
                        }
                        else if (user.RoleId == SolvonoRoles.Customer_Role_Key)
                        {
                            // Customer fields come partly from the user row and partly from the
                            // customer row. The customer row is loaded next and updated at the end
                            // of this branch.
                            loggedInUser.Name = user.Name;
                            loggedInUser.Email = user.Email;
                            loggedInUser.Send_Email = user.Send_Email;
                            loggedInUser.Send_SMS = user.Send_SMS;
                            loggedInUser.Send_Push = user.Send_Push;
                            loggedInUser.TimeZone = user.TimeZone;
                            loggedInUser.CreatedAt = user.CreatedAt;

                            var customer = await _customerRepository.GetCustomerAsync(user.Id, false, cancellationToken);
                            var customerDefaultAddress = await _customerRepository.GetCustomerDefaultAddressAsync(customer.Id, cancellationToken);
                            loggedInUser.Id = customer.Id;
                            loggedInUser.UserMode = GlobalEnums.SignupAs.customer;
                            loggedInUser.Image = !string.IsNullOrEmpty(customer.Image) ? _objectStorageService.GetObject(customer.Image, 30) : null;
                            loggedInUser.Biography = customer.Biography;
                            // The phone number is overwritten only when the request carries a
                            // non-empty one. Otherwise the stored number is kept, so an empty
                            // request field cannot clear it.
                            customer.PhoneNumber = !string.IsNullOrEmpty(googleSignInDto.PhoneNumber) ? googleSignInDto.PhoneNumber : customer.PhoneNumber;
                            loggedInUser.PhoneNumber = customer.PhoneNumber;
                            // A customer without a default address gets empty strings rather than
                            // missing properties, so every customer response carries the same
                            // address keys.
                            if (customerDefaultAddress != null)
                            {
                                loggedInUser.CustomerAddressId = customerDefaultAddress.Id;
                                loggedInUser.Address = customerDefaultAddress.Address;
                                loggedInUser.LongitudeLatitude = customerDefaultAddress.LongitudeLatitude;
                                loggedInUser.Street = customerDefaultAddress.Street;
                                loggedInUser.Apartment = customerDefaultAddress.Apartment;
                                loggedInUser.PostCode = customerDefaultAddress.PostCode;
                                loggedInUser.City = customerDefaultAddress.City;
                                loggedInUser.State = customerDefaultAddress.State;
                                loggedInUser.Country = customerDefaultAddress.Country;
                            }
                            else
                            {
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

                            // This walks customer → User → Wallet. If either navigation is null,
                            // the access throws and the general catch returns 500 with a
                            // rolled-back transaction.
                            loggedInUser.WalletBalance = customer.User.Wallet.Balance;

                            // The alert goes to the customer's previously stored device under the
                            // same push-permission and length rule, before that token is replaced.
                            if (user.Send_Push == true && !string.IsNullOrEmpty(customer.DeviceToken) && customer.DeviceToken.Length > 10)
                            {
                                try
                                {
                                    await _firebaseNotificationService.SendNotificationAsync(customer.DeviceToken, Shared.Constants.NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newNotificationData, cancellationToken);
                                }
                                catch (Exception ex) { }
                            }

                            customer.DeviceToken = googleSignInDto.DeviceToken;
                            loggedInUser.DeviceToken = customer.DeviceToken;
                            // Only the customer response includes the public key. Kitchen and
                            // rider responses do not get it.
                            loggedInUser.PublicKey = _publicKey;
                            customer.UpdatedAt = DateTime.UtcNow;
                            await _customerRepository.UpdateAsync(customer);
                        }

                        // The user changes are staged last, and then one SaveChangesAsync writes
                        // them together with the role record staged in the branch above. That
                        // write must precede CommitAsync, because committing without saving would
                        // persist nothing from this sign-in.
                        await _userRepository.UpdateAsync(user);
                        await _unitOfWork.SaveChangesAsync();

                        await _unitOfWork.CommitAsync();
                        response.Status = 200;
                        response.Message = "Registered user and logged in successfully!";
                        response.Data = new LoginResponseDto { Token = token, RefreshToken = refreshToken, UserData = loggedInUser };
                    }
                    else
                    {
                        // The token was valid and the email verified, but no account exists for
                        // it. The 404 tells the client that the Google account must be registered
                        // first.
                        await _unitOfWork.RollbackAsync();
                        response.Status = 404;
                        response.Message = "Yours Google Account is not Registered with Solvono App.";
                    }
                }
                else
                {
                    await _unitOfWork.RollbackAsync();
                    response.Status = 401;
                    response.Message = "Google account email is not verified!";
                }

                // The 404 and 401 else branches reach this return with Data unset.
                return response;
            }
            catch (InvalidJwtException ex)
            {
                // This catch covers the token failures raised by
                // GoogleJsonWebSignature.ValidateAsync. The transaction is still open at this
                // point, so it is rolled back before replying.
                await _unitOfWork.RollbackAsync();
                _logger.Error($"\n\n Invalid Google Sign-In ID token");
                response.Status = 401;
                response.Message = "Invalid Google Sign-In ID token";
                return response;
            }
            catch (OperationCanceledException oce)
            {
                // A cancelled token passed to the repository or notification calls surfaces here.
                // It is reported as 408, and Data holds empty strings rather than being left
                // unset.
                await _unitOfWork.RollbackAsync();
                _logger.Error($"\n\n User ValidateGoogleSignInIdToken OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = new LoginResponseDto { Token = "", RefreshToken = "", UserData = "" };
                return response;
            }
            catch (Exception ex)
            {
                // Any other failure, including null role records and repository or save errors, is
                // logged with the full exception text. It returns 500 with the same empty
                // LoginResponseDto used for cancellation.
                await _unitOfWork.RollbackAsync();
                Log.Error($"\n\n ValidateGoogleSignInIdToken Exception. {ex?.ToString()}");
                response.Status = 500;
                response.Message = $"Something went wrong! Please login again later";
                response.Data = new LoginResponseDto { Token = "", RefreshToken = "", UserData = "" };
                return response;
            }
        }
    }
}
