/*
 * Signs a user in by email and password inside a unit-of-work transaction. Checks run in a fixed
 * order, and each failure rolls back and returns its own status code. Accounts that pass get an
 * ExpandoObject profile, filled according to whether the role key is kitchen, rider or customer.
 * If the user allows push, Firebase notifies the device token stored before this login; the token
 * sent with the request then replaces it. Last, a JWT and a refresh token are issued, the refresh
 * token is stored on the user with a seven-day expiry, and changes are saved before the commit.
 */
using System.Dynamic;
using AutoMapper;
using Google.Apis.Auth;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete;
public partial class AuthService : BaseService, IAuthService
{
    /// <summary>
    /// Results and failures come back through Status and Message, which follow HTTP codes. Data is
    /// filled only on the success path, so callers must check Status before reading it.
    /// </summary>
    public async Task<ResponseDto<LoginResponseDto>> LoginAsync(UserLoginDto loginDto, CancellationToken cancellationToken)
    {
        // Starts empty; each exit path below sets its own Status and Message.
        var response = new ResponseDto<LoginResponseDto>();
        // The transaction begins inside the try so that a failing lookup, update or token step
        // reaches the catch blocks, which roll it back.
        try
        {
            // Begin transaction
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // Check if user account exist
            // Email
            var data = await _userRepository.GetByEmailAsync(loginDto.Email, cancellationToken);
            // An unknown email stops the login with 404. The open transaction is rolled back
            // before each early return.
            if (data == null)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 404;
                response.Message = $"Account not found! Please register first";
                return response;
            }

            // Check password
            var checkpass = _passwordconfig.VerifyPassword(loginDto.Password, data.Password);
            // The password is checked before any status check. A wrong password therefore returns
            // 409 even for deleted or blocked accounts, and the status messages below reach only a
            // caller who knows the password.
            if (checkpass == false)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 409;
                response.Message = "Failed to login. Invalid password!";
                return response;
            }

            // Check account not Deleted
            if (data.Status == UserStatus.Deleted)
            {
                // A deleted account answers 404, the same code as a missing one.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 404;
                response.Message = "Cannot login! Account has been deleted.";
                return response;
            }

            // Check account not Inactive
            if (data.Status == UserStatus.InActive)
            {
                // Inactive, pending invite, unverified email and pending approval all return 202,
                // a success-range code. No token is issued for them, so clients must look at
                // Message and the absent Data, not just the code.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 202;
                response.Message = "Cannot login! Account has been in-activated.";
                return response;
            }

            // Check account not Pending
            if (data.Status == UserStatus.PendingInvite)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 202;
                response.Message = "Invitation not accepted yet!";
                return response;
            }

            // Check Email otp Verified
            if (data.Is_EmailOtpVerified == false)
            {
                // This check sits after PendingInvite but before Pending. A Pending account whose
                // email OTP is unverified therefore gets the verify-email message, not the
                // approval message.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 202;
                response.Message = "Please verify your email first to access the\u00A0application.";
                return response;
            }

            // Now, If user is only verified and not yet Approved by Admin
            if (data.Status == UserStatus.Pending)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 202;
                response.Message = "Your account approval is pending!";
                return response;
            }

            // Check account not Blocked
            if (data.Status == UserStatus.Blocked)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 403;
                response.Message = "Cannot login! Account has been blocked!";
                return response;
            }

            // Check account not UnVerified
            if (data.Status == UserStatus.UnVerified)
            {
                // UnVerified and Verified are also refused with 403. Only a status matched by none
                // of the checks above goes on to the profile and token steps.
                await _unitOfWork.RollbackAsync();
                response.Status = 403;
                response.Message = "Cannot login! Account has been UnVerified by Admin!";
                return response;
            }
            // Check account not Verified
            if (data.Status == UserStatus.Verified)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 403;
                response.Message = "Cannot login! Your account has been verified but is pending activation by an admin!";
                return response;
            }

            // Logged in user data
            dynamic loggedInUser = new ExpandoObject();
            loggedInUser.Id = data.Id;
            loggedInUser.Name = data.Name;
            loggedInUser.Email = data.Email;
            loggedInUser.Send_Email = data.Send_Email;
            loggedInUser.Send_SMS = data.Send_SMS;
            loggedInUser.Send_Push = data.Send_Push;
            loggedInUser.TimeZone = data.TimeZone;
            loggedInUser.CreatedAt = data.CreatedAt;

            // Body text for the push sent to the device that was registered before this login.
            string _header = "A new device has just logged in with your email";
            // Each value is JSON-serialized before going into the string-only data map. The value
            // LogIn is sent as "\"LogIn\"", with the quotes included.
            var additionalData = new Dictionary<string, object> { { "type", "LogIn" } };
            var newNotificationData = new Dictionary<string, string>();
            if (additionalData != null)
                foreach (var additional in additionalData)
                    newNotificationData.Add(additional.Key, JsonConvert.SerializeObject(additional.Value));

            // Roles are matched by RoleId. A user matching none of the three keys gets only the
            // shared fields, but still receives tokens.
            if (data.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key)
            {
                // Get Kitchen data
                var kitchen = await _kitchenRepository.GetKitchenAsync(data.Id, false, cancellationToken);
                // A second read by user id supplies the profile, documents, wallet, ratings,
                // timings and refunds.
                var kitchenDetails = await _kitchenRepository.GetKitchenDataAsync(data.Id, cancellationToken);

                loggedInUser.UserMode = SignupAs.Kitchen;
                loggedInUser.KitchenId = kitchenDetails.Id;
                loggedInUser.UserId = data.Id;
                loggedInUser.KitchenName = kitchenDetails.Name;
                loggedInUser.FirstName = kitchenDetails.FirstName;
                loggedInUser.MiddleName = kitchenDetails.MiddleName;
                loggedInUser.LastName = kitchenDetails.LastName;
                loggedInUser.FoodHandlersPermit = kitchenDetails.FoodHandlersPermit;
                loggedInUser.SocialSecurityNumber = kitchenDetails.SocialSecurityNumber;
                loggedInUser.Image = kitchenDetails.Image;
                loggedInUser.IsAvailable = kitchenDetails.IsAvailable;
                loggedInUser.DineIn = kitchen.DineIn;
                loggedInUser.Images = kitchenDetails.Images;
                loggedInUser.Documents = kitchenDetails.Documents;
                loggedInUser.DeliveryType = kitchenDetails.DeliveryType;
                loggedInUser.Biography = kitchenDetails.Biography;
                loggedInUser.PhoneNumber = kitchenDetails.PhoneNumber;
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
                // Delivery distance and charges are set to zero here rather than read from either
                // kitchen result.
                loggedInUser.DeliveryDistance = 0;
                loggedInUser.DeliveryCharges = 0;
                loggedInUser.KitchenLicenseNo = kitchenDetails.License;
                loggedInUser.WalletBalance = kitchenDetails.WalletBalance;
                loggedInUser.TotalRatingCount = kitchenDetails.totalRatingCount;
                loggedInUser.Rating = kitchenDetails.AverageRating;
                if (kitchenDetails.Reviews.Any())
                {
                    // Each Rating value must appear at most once, or ToDictionary throws and the
                    // login falls to the 500 path. Missing stars default to 0. For example,
                    // reviews grouped as Five:3 and Four:1 give TotalFive 3, TotalFour 1 and zero
                    // for the rest.
                    var ratings = kitchenDetails.Reviews.ToDictionary(r => r.Rating, r => r.Count);
                    loggedInUser.RatingStars = new RatingsDto
                    {
                        TotalOnes = ratings.TryGetValue(Rating.One, out var _o) ? _o : 0, // Default to 0 if not found
                        TotalTwo = ratings.TryGetValue(Rating.Two, out var _t) ? _t : 0,  // Default to 0 if not found
                        TotalThree = ratings.TryGetValue(Rating.Three, out var _th) ? _th : 0, // Default to 0 if not found
                        TotalFour = ratings.TryGetValue(Rating.Four, out var _f) ? _f : 0, // Default to 0 if not found
                        TotalFive = ratings.TryGetValue(Rating.Five, out var _fi) ? _fi : 0  // Default to 0 if not found
                    };
                }
                else
                {
                    // When no reviews exist, return default values
                    loggedInUser.RatingStars = new RatingsDto
                    {
                        TotalOnes = 0,
                        TotalTwo = 0,
                        TotalThree = 0,
                        TotalFour = 0,
                        TotalFive = 0,
                    };
                }
                loggedInUser.timings = kitchenDetails.timings;
                loggedInUser.Refund = kitchenDetails.Refunds;

                // The push goes to the token saved at the previous login, before it is replaced
                // below, so the older device learns of the new sign-in. The token must be
                // non-empty and longer than 10 characters. Any exception is swallowed, so a failed
                // push never fails the login.
                if (data.Send_Push)
                    try
                    {
                        if (!string.IsNullOrEmpty(kitchen.DeviceToken) && kitchen.DeviceToken.Length > 10)
                            await _firebaseNotificationService.SendNotificationAsync(kitchen.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, _header, newNotificationData, cancellationToken);
                    }
                    catch (Exception) { }

                // The stored token is replaced with whatever the request carried, including an
                // empty value, and is echoed back in the profile.
                kitchen.DeviceToken = loginDto.DeviceToken;
                loggedInUser.DeviceToken = kitchen.DeviceToken;
                kitchen.UpdatedAt = DateTime.UtcNow;
                // The kitchen update is made inside the open transaction, which is committed only
                // after the user save below.
                await _kitchenRepository.UpdateAsync(kitchen);
            }
            else if (data.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key)
            {
                // For riders, Id becomes the rider record id. The details query further down is
                // keyed by that id, not the user id.
                var driver = await _riderRepository.GetRiderAsync(data.Id, false, cancellationToken);

                loggedInUser.Is_Online = driver.Is_Online;
                loggedInUser.Id = driver.Id;
                loggedInUser.UserId = data.Id;
                loggedInUser.UserMode = SignupAs.Rider;
                // Stored image keys are passed to the object storage service, and the service's
                // result is returned. Empty keys become null instead.
                loggedInUser.Image = !string.IsNullOrEmpty(driver.Image) ? _objectStorageService.GetObject(driver.Image, 30) : null;
                loggedInUser.Front = !string.IsNullOrEmpty(driver.Front) ? _objectStorageService.GetObject(driver.Front, 30) : null;
                loggedInUser.Back = !string.IsNullOrEmpty(driver.Back) ? _objectStorageService.GetObject(driver.Back, 30) : null;
                loggedInUser.Biography = driver.Biography;
                loggedInUser.PhoneNumber = driver.PhoneNumber;
                loggedInUser.IsAvailable = driver.IsAvailable;
                loggedInUser.Address = driver.Address;
                loggedInUser.Address1 = driver.Address1;
                loggedInUser.Address2 = driver.Address2;
                loggedInUser.IsInsuredBy = driver.IsInsuredBy;
                loggedInUser.FirstName = driver.FirstName;
                loggedInUser.MiddleName = driver.MiddleName;
                loggedInUser.LastName = driver.LastName;
                loggedInUser.FoodHandlersPermit = driver.FoodHandlersPermit;
                loggedInUser.SocialSecurityNumber = driver.SocialSecurityNumber;
                loggedInUser.InsuranceCard = driver.InsuranceCard;
                loggedInUser.LongitudeLatitude = driver.LongitudeLatitude;
                loggedInUser.Street = driver.Street;
                loggedInUser.Apartment = driver.Apartment;
                loggedInUser.PostCode = driver.PostCode;
                loggedInUser.City = driver.City;
                loggedInUser.State = driver.State;
                loggedInUser.Country = driver.Country;

                // A separate query adds the vehicle, licence, rating, review count, documents and
                // wallet balance for this rider.
                var loginDetails = await _riderRepository.GetRiderLoginDetailsAsync(driver.Id, cancellationToken);

                loggedInUser.ModelNumber = loginDetails.VehicleModel;
                loggedInUser.NumberPlate = loginDetails.VehicleNumber;
                loggedInUser.LicenseNo = loginDetails.LicenseNumber;
                loggedInUser.Rating = loginDetails.AverageRating;
                loggedInUser.VehicalType = loginDetails.vehicalType;
                loggedInUser.totalRatingCount = loginDetails.CountReviews;
                loggedInUser.RatingStars = loginDetails.Ratings;
                loggedInUser.Documents = loginDetails.RiderDocuments;
                loggedInUser.WalletBalance = loginDetails.Balance;

                // Same push rule as for kitchens: previous token, more than 10 characters, and
                // errors ignored.
                if (data.Send_Push && !string.IsNullOrEmpty(driver.DeviceToken) && driver.DeviceToken.Length > 10)
                    try { await _firebaseNotificationService.SendNotificationAsync(driver.DeviceToken ?? "", NotificationConstants.OrderFirebaseNotification.NewOrder.Title, _header, newNotificationData, cancellationToken); } catch (Exception) { }

                // The request's token replaces the stored one. The rider row is then updated
                // inside the same transaction.
                driver.DeviceToken = loginDto.DeviceToken;
                loggedInUser.DeviceToken = driver.DeviceToken;
                driver.UpdatedAt = DateTime.UtcNow;
                await _riderRepository.UpdateAsync(driver);
            }
            else if (data.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key)
            {
                var customer = await _customerRepository.GetCustomerAsync(data.Id, false, cancellationToken);

                // The default address is looked up by the customer record id, which comes from the
                // previous call.
                var customerAddress = await _customerRepository.GetCustomerDefaultAddressAsync(customer.Id, cancellationToken);

                loggedInUser.Id = customer.Id;
                loggedInUser.FirstName = customer.FirstName;
                loggedInUser.MiddleName = customer.MiddleName;
                loggedInUser.LastName = customer.LastName;
                loggedInUser.UserId = data.Id;
                loggedInUser.UserMode = SignupAs.Customer;
                loggedInUser.Image = !string.IsNullOrEmpty(customer.Image) ? _objectStorageService.GetObject(customer.Image, 30) : null;
                loggedInUser.Biography = customer.Biography;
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
                    // Without a default address, every address field is an empty string rather
                    // than null, so clients always receive the same keys.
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
                // Reads the balance through the User and Wallet navigations on the customer, so
                // both must be loaded by GetCustomerAsync.
                loggedInUser.WalletBalance = customer.User.Wallet.Balance;

                // Same push rule as the other roles, using the customer's previously stored token.
                if (data.Send_Push && !string.IsNullOrEmpty(customer.DeviceToken) && customer.DeviceToken.Length > 10)
                    try { await _firebaseNotificationService.SendNotificationAsync(customer.DeviceToken ?? "", NotificationConstants.OrderFirebaseNotification.NewOrder.Title, _header, newNotificationData, cancellationToken); } catch (Exception) { }

                customer.DeviceToken = loginDto.DeviceToken;
                loggedInUser.DeviceToken = customer.DeviceToken;
                // Only customers receive the service's public key in their profile.
                loggedInUser.PublicKey = _publicKey;
                customer.UpdatedAt = DateTime.UtcNow;
                await _customerRepository.UpdateAsync(customer);
            }

            // Generate token
            var token = await _jwtToken.GenerateToken(data, default);

            // generate refresh token
            var refreshToken = _jwtToken.GenerateRefreshToken();

            // updating User refresh token
            data.RefreshToken = refreshToken;
            // The refresh token expires seven days after this login, in UTC. Clearing Is_FirstTime
            // marks that the user has logged in at least once.
            data.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
            data.Is_FirstTime = false;
            data.UpdatedAt = DateTime.UtcNow;

            await _userRepository.UpdateAsync(data, cancellationToken);
            // Changes are saved before the commit, so the user update and the role updates made
            // above are committed together.
            await _userRepository.SaveChangesAsync(cancellationToken);

            // Commit transaction
            await _unitOfWork.CommitAsync(cancellationToken);


            // The response body is built only after a successful commit, so a failed commit never
            // returns tokens.
            response.Data = new LoginResponseDto
            {
                Token = token,    // jwt token
                UserData = loggedInUser,
                RefreshToken = refreshToken
            };
            response.Status = 200;
            response.Message = "User loggedin successfully!";
        }
        catch (OperationCanceledException)
        {
            // Cancellation rolls back and is reported as 408 with Data cleared.
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error($"\n\n User AuthService: LoginAsync: OperationCanceledException");

            response.Status = 408; // 408 Request Timeout
            response.Message = "Operation timed out";
            response.Data = null;
            return response;
        }
        catch (Exception ex)
        {
            // Any other exception rolls back and returns 500, with the exception message appended
            // to Message.
            await _unitOfWork.RollbackAsync(cancellationToken);
            _logger.Error(ex, "AuthService: LoginAsync: An unexpected error occurred while processing the request.");
            response.Status = 500; // Internal Server Error
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        // Reached by the success path and the general error path. Every earlier failure returns
        // from inside its own branch.
        return response;
    }

}
