/*
 * Registers mobile-app customers and signs users in with an email and password. Registration runs
 * in a unit-of-work transaction: it rejects a duplicate email, can take name, email and a
 * generated password from a third-party ID token, requires a known timezone, then adds the user,
 * customer profile and wallet, and commits. After the commit it sends a verification email and
 * records a super-admin notification. Failures in those later steps are logged or caught and do
 * not change the success result. The login method checks the password and then the account status,
 * clears the stored device token, and returns an access token and a refresh token that lasts seven
 * days.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using AutoMapper;
using Google.Apis.Auth;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.PaswordEncryption;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using GlobalEnums = Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Only Status and Message are set; Data stays empty. Each early return inside the try
        /// first rolls back the transaction opened below, so a rejected request leaves no partial
        /// user, customer or wallet.
        /// </summary>
        public async Task<ResponseDto<string>> RegisterCustomerAsync(CustomerRegistrationDto registrationDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // The transaction covers the duplicate checks, the Solvono number lookup and the
                // user, customer and wallet inserts, and ends at CommitAsync. The email and
                // notification steps run after it.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                // This first check uses the email as submitted. For third-party sign-up the email
                // is later replaced by the one in the token, so a second check follows once that
                // email is known.
                var existingUser = await _userRepository.GetByEmailAsync(registrationDto.Email!, cancellationToken);
                if (existingUser != null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }

                // A non-empty AlternativeSignUpJson switches to token-based sign-up. Type 1 is
                // checked with the Google library and type 3 is read as a plain JWT. Any other
                // Type changes none of the submitted fields.
                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {

                    // Malformed JSON throws, and that exception reaches the general catch and
                    // returns 500.
                    var alternativeSignUp = JsonConvert.DeserializeObject<AlternativeSignUp>(registrationDto.AlternativeSignUpJson!);
                    // The type stored here is read again further down to decide whether the email
                    // OTP counts as already verified.
                    SolvonoInitialData.SolvonoApp.SignupType = alternativeSignUp!.Type;
                    if (alternativeSignUp.Type == 1)
                    {
                        // No audience or other option is set, so validation runs with the
                        // settings' defaults.
                        var settings = new GoogleJsonWebSignature.ValidationSettings
                        {
                        };
                        // An invalid or expired token makes ValidateAsync throw, which ends in the
                        // general catch with a 500.
                        var payload = await GoogleJsonWebSignature.ValidateAsync(alternativeSignUp?.IdToken, settings);
                        // Only an address that Google reports as verified is accepted. Otherwise
                        // the transaction is rolled back and 409 is returned.
                        if (payload.EmailVerified)
                        {
                            var email = payload.Email;
                            var fullName = payload.Name ?? "";
                            var pictureUrl = payload.Picture;
                            if (!string.IsNullOrWhiteSpace(fullName))
                            {
                                // Splitting example: "A B C D" gives FirstName "A", MiddleName "B
                                // C", LastName "D", and Name "A B C D" rebuilt from the three
                                // parts. Empty entries are dropped, so repeated spaces do not
                                // produce empty parts.
                                var parts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                // A single word fills only FirstName and Name. LastName and
                                // MiddleName keep whatever the request sent.
                                if (parts.Length == 1)
                                {
                                    registrationDto.FirstName = parts[0];
                                    registrationDto.Name = parts[0];
                                }
                                else if (parts.Length == 2)
                                {
                                    // First + Middle name
                                    registrationDto.FirstName = parts[0];
                                    // With two words the second goes to MiddleName, not LastName,
                                    // so LastName keeps its value from the request.
                                    registrationDto.MiddleName = parts[1];
                                    registrationDto.Name = parts[0] + " " + parts[1];
                                }
                                else if (parts.Length >= 3)
                                {
                                    // First + Middle(s) + Last
                                    registrationDto.FirstName = parts[0];
                                    registrationDto.LastName = parts[^1];
                                    // Skip(1).Take(Length - 2) keeps every word between the first
                                    // and the last. For five words that is words two to four,
                                    // joined by single spaces.
                                    registrationDto.MiddleName = string.Join(" ", parts.Skip(1).Take(parts.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }
                            }

                            // The generated password fills both Password and ConfirmPassword with
                            // the same value, so the mapped user gets a password without the
                            // person choosing one.
                            var generatedPassword = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = generatedPassword;
                            registrationDto.ConfirmPassword = generatedPassword;
                            // The email from the validated token replaces any email the request
                            // carried.
                            registrationDto.Email = email;
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = 409;
                            response.Message = "This email address is not verified on google account.";
                            return response;
                        }
                    }
                    else if (alternativeSignUp.Type == 3)
                    {
                        var handler = new JwtSecurityTokenHandler();
                        // A token that cannot be parsed makes ReadJwtToken throw, which reaches
                        // the general catch and returns 500.
                        var jwtToken = handler.ReadJwtToken(alternativeSignUp?.IdToken);
                        var email = jwtToken.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
                        // The claim counts as verified only when its value is exactly the
                        // lowercase string "true". A missing claim counts as unverified.
                        var emailVerified = jwtToken.Claims.FirstOrDefault(c => c.Type == "email_verified")?.Value == "true";
                        var userId = jwtToken.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
                        var fullName = jwtToken.Claims.FirstOrDefault(c => c.Type == "name")?.Value ?? "";

                        // An unverified email is rejected here with 400, while the Google branch
                        // uses 409 for the same case.
                        if (!emailVerified)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 400;
                            response.Message = "Apple email is not verified.";
                            return response;
                        }
                        if (emailVerified)
                        {
                            if (!string.IsNullOrWhiteSpace(fullName))
                            {
                                // Same name-splitting rules as the Google branch above.
                                var parts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (parts.Length == 1)
                                {
                                    registrationDto.FirstName = parts[0];
                                    registrationDto.Name = parts[0];
                                }
                                else if (parts.Length == 2)
                                {
                                    // First + Middle name
                                    registrationDto.FirstName = parts[0];
                                    registrationDto.MiddleName = parts[1];
                                    registrationDto.Name = parts[0] + " " + parts[1];
                                }
                                else if (parts.Length >= 3)
                                {
                                    // First + Middle(s) + Last
                                    registrationDto.FirstName = parts[0];
                                    registrationDto.LastName = parts[^1];
                                    registrationDto.MiddleName = string.Join(" ", parts.Skip(1).Take(parts.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }
                            }

                            var generatedPassword = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = generatedPassword;
                            registrationDto.ConfirmPassword = generatedPassword;
                            // If the token has no email claim, Email becomes null here.
                            registrationDto.Email = email;
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = 409;
                            response.Message = "This email address is not verified on google account.";
                            return response;
                        }
                    }
                }


                // The second duplicate check runs only for token-based sign-up, because Email may
                // have changed after the first check.
                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson) && await _userRepository.GetByEmailAsync(registrationDto.Email!, cancellationToken) != null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }

                // Creating the user
                var newUser = _mapper.Map<User>(registrationDto);
                // Every account made here is a customer role from the mobile app and starts as
                // Pending, a status the login method below rejects with a verify-your-email
                // message.
                newUser.RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key;
                newUser.RegistrationPlatform = GlobalEnums.RegistrationPlatform.MobileApp;
                newUser.Status = GlobalEnums.UserStatus.Pending;
                // Alternative registration by google or apple 
                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {
                    // Types 1 and 3 mark the email OTP as verified because both branches above
                    // already required a verified email. Other types keep the mapped value.
                    if (SolvonoInitialData.SolvonoApp.SignupType == 1 || SolvonoInitialData.SolvonoApp.SignupType == 3)
                    {
                        newUser.Is_EmailOtpVerified = true;
                    }
                }
                newUser.Send_Email = true;
                newUser.Send_SMS = true;
                newUser.Send_Push = true;
                // The Solvono number is fetched inside the open transaction, before the user is
                // saved.
                newUser.SolvonoNumber = await _userRepository.GetSolvonoNumber(cancellationToken);

                // Determine the timezone from the request
                if (!string.IsNullOrEmpty(registrationDto.TimeZone))
                {
                    var usetimezone = registrationDto.TimeZone;
                    if (_timeZoneHelper.CheckAvailability(usetimezone))
                    {
                        newUser.TimeZone = usetimezone;
                    }
                    else
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        _logger.Error($"Invalid timezone provided by user {newUser.Email} . Timezone: {usetimezone}! ");
                        response.Status = 400;
                        response.Message = "Invalid timezone provided! Please try again with a valid timezone.";
                        return response;
                    }
                }
                else
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Please provide your timezone!";
                    return response;
                }

                // The customer is mapped from the same request and takes newUser.Id before
                // SaveChangesAsync runs, so the user's Id must already be assigned at this point.
                var newCustomer = _mapper.Map<Customer>(registrationDto);
                newCustomer.UserId = newUser.Id;
                await _userRepository.AddUserCustomerAsync(newUser, newCustomer, cancellationToken);


                // Each new customer gets an active wallet that starts at a balance of 0.00.
                var customerWallet = new Wallet
                {
                    UserId = newUser.Id,
                    Balance = 0.00m,
                    IsActive = true,
                };
                await _userRepository.AddCustomerWalletAsync(customerWallet, cancellationToken);

                // Save runs first and then commit. From here on the account exists even if the
                // steps below fail.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                // Sending register email for verification
                try
                {
                    // The link carries a token from the same GenerateToken call the login method
                    // uses, added as the token query parameter to the admin base URL from the
                    // repository.
                    var verificationToken = await _jwtToken.GenerateToken(newUser);
                    var verificationLink = await _userRepository.GetSolvonoAdminBaseUrlAsync(cancellationToken) + "/auth/verify-account?token=" + verificationToken;

                    var acconttype = "Customer";

                    string subject = "Welcome to Solvono!";
                    string body = $@"
                        <html>
                            <body>
                                <p>Hello {registrationDto.Name},</p>
                                <p>Welcome to Solvono! You're registered as our {acconttype}. We're excited to have you on board! First, you need to confirm your account. Press the button below.</p>
                                <p>
                                    <a href='{verificationLink}' style='
                                        display: inline-block;
                                        padding: 10px 20px;
                                        font-size: 16px;
                                        color: white;
                                        background-color: #4e0fa6;
                                        text-decoration: none;
                                        border-radius: 5px;'>
                                        Confirm Your Account
                                    </a>
                                </p>
                            </body>
                        </html>";
                    // Both a false result and a thrown exception are only logged, and registration
                    // still reports success.
                    bool emailSent = await SendWelcomeEmailAsync(registrationDto.Email!, subject, body, cancellationToken);

                    if (!emailSent)
                    {
                        _logger.Error("Failed to send welcome email to {Email}", registrationDto.Email);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on send welcome email to {Email}", registrationDto.Email);
                }

                // Sending notification to super admin by push notification
                var superadminhasPush = GlobalEnums.NotificationPushStatus.NotFound;
                // The super admin is looked up by a fixed key. If that user is missing, no push
                // and no admin notification is made.
                var SuperAdmin = await _userRepository.GetById(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                if (SuperAdmin is not null)
                {
                    var superAdminDetails = await _userRepository.GetUserDetailsByIdAsync(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                    if (superAdminDetails != null)
                    {
                        // The push status is chosen in this order: opted out gives NotSubscribed;
                        // a device token that is missing or 10 characters or fewer gives
                        // NoDeviceFound; otherwise a send is tried. If the details row is missing,
                        // the status stays NotFound.
                        if (!SuperAdmin.Send_Push)
                        {
                            superadminhasPush = GlobalEnums.NotificationPushStatus.NotSubscribed;
                        }
                        else if (string.IsNullOrEmpty(superAdminDetails.DeviceToken) || superAdminDetails.DeviceToken.Length <= 10)
                        {
                            superadminhasPush = GlobalEnums.NotificationPushStatus.NoDeviceFound;
                        }
                        else
                        {
                            try
                            {
                                var notificationPayload = NotificationHelper.GetCustomerRegistrationNotification(registrationDto.Name);
                                string notificationBody = notificationPayload.Body;
                                Dictionary<string, string> notificationData = notificationPayload.Data;

                                // A send error is caught so that registration still succeeds, and
                                // the status is recorded as Failed.
                                await _firebaseNotificationService.SendNotificationAsync(superAdminDetails.DeviceToken!, "CustomerRegistration", notificationBody, notificationData, cancellationToken);
                                superadminhasPush = GlobalEnums.NotificationPushStatus.Delivered;
                            }
                            catch (Exception ex)
                            {
                                superadminhasPush = GlobalEnums.NotificationPushStatus.Failed;
                                _logger.Warning(ex, "App Log In: CustomerNotficattion: Send notification failed to this DeviceToken: " + superAdminDetails.DeviceToken);
                            }
                        }
                    }

                    try
                    {
                        // The admin notification stores the push outcome and points to the new
                        // customer's Id. It is saved after the commit, and any exception from it
                        // is caught with no effect on the response.
                        AdminNotification adminNotification = new AdminNotification();
                        var notificationData = NotificationConstants.AdminFirebaseNotification.CustomerRegistrationRequest(registrationDto.Name);
                        adminNotification.UserId = SuperAdmin.Id;
                        adminNotification.Type = notificationData.Type;
                        adminNotification.Title = notificationData.Title;
                        adminNotification.Details = notificationData.Details;
                        adminNotification.Push = superadminhasPush;
                        adminNotification.CreatedAt = DateTime.UtcNow;
                        adminNotification.ReferenceId = newCustomer.Id;

                        await _userRepository.AddAdminNotificationsAsync(adminNotification, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                    }
                    catch (Exception)
                    { }


                }

                // 200 is returned even when the email or notification steps failed.
                response.Status = 200;
                response.Message = "You have been successfully registered as a Customer! Please verify your email by clicking the link sent to your email.";
            }
            catch (OperationCanceledException)
            {
                // A canceled token maps to 408, and any other exception maps to 500 with the
                // exception message added to the response message.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during customer registration.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during customer registration.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }


        /// <summary>
        /// No transaction is begun here. The checks run in a fixed order: account exists, then
        /// password, then status. So a wrong password on a deleted account reports the password
        /// error, not the deletion.
        /// </summary>
        public async Task<ResponseDto<LoginResponseDto>> AdminLoginAsync(AdminUserLoginDto loginDto, CancellationToken cancellationToken)
        {


            var response = new ResponseDto<LoginResponseDto>();

            try
            {
                var user = await _userRepository.GetByEmailAsync(loginDto.Email!, cancellationToken);
                if (user is null)
                {
                    // An unknown email and a wrong password both return 409, with different
                    // messages.
                    response.Status = 409;
                    response.Message = "Account not found! Please register first";
                    return response;
                }
                var isPasswordValid = _passwordconfig.VerifyPassword(loginDto.Password!, user.Password);
                if (!isPasswordValid)
                {
                    response.Status = 409;
                    response.Message = $"Failed to login. Invalid password!";
                    return response;
                }

                if (user.Status == GlobalEnums.UserStatus.Deleted)
                {
                    response.Status = 404;
                    response.Message = $"Cannot login! Account has been deleted.";
                    return response;
                }

                if (user.Status == GlobalEnums.UserStatus.InActive)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    // InActive, TimedOUT and Pending return 202 with no Data. Only the 200 path
                    // below carries tokens.
                    response.Status = 202;
                    response.Message = $"Cannot login! Account has been in-activated.";
                    return response;
                }

                if (user.Status == GlobalEnums.UserStatus.TimedOUT)
                {
                    response.Status = 202;
                    response.Message = $"Invitation not accepted yet!";
                    return response;
                }

                if (user.Status == GlobalEnums.UserStatus.Pending)
                {
                    response.Status = 202;
                    response.Message = "Please verify your email first to access the\u00A0application.";
                    return response;
                }

                // Blocked returns 403. Any status not checked above goes on to a successful login.
                if (user.Status == GlobalEnums.UserStatus.Blocked)
                {
                    response.Status = 403;
                    response.Message = $"Cannot login! Account has been blocked!";
                    return response;
                }

                var userDetail = await _userRepository.GetUserDetailsByIdAsync(user.Id, cancellationToken);
                if (userDetail == null)
                {

                    // If the user has no details row, a placeholder with Guid.Empty as its Id is
                    // built, which sends it down the add path instead of the update path.
                    userDetail = new UserDetail
                    {
                        UserId = user.Id,
                        Id = Guid.Empty
                    };
                }
                if (userDetail.Id == Guid.Empty)
                {
                    // The new details row gets empty strings for its text fields, including the
                    // device token.
                    userDetail.City = "";
                    userDetail.State = "";
                    userDetail.Country = "";
                    userDetail.Phone = "";
                    userDetail.DeviceToken = "";
                    await _userRepository.AddUserDetailsAsync(userDetail, cancellationToken);
                }
                else
                {
                    // An existing row also has its device token cleared, so every successful login
                    // removes the stored push target.
                    userDetail.DeviceToken = "";
                    await _userRepository.UpdateUserDetailsAsync(userDetail, cancellationToken);
                }

                // Both tokens are issued before anything is saved. The refresh token and its
                // expiry are stored on the user record.
                string token = await _jwtToken.GenerateToken(user);

                string refreshToken = _jwtToken.GenerateRefreshToken();

                user.RefreshToken = refreshToken;
                var time = DateTime.UtcNow;
                // Example: a login at 12:00 UTC on the 1st gives a refresh expiry of 12:00 UTC on
                // the 8th. UpdatedAt uses the same instant.
                user.RefreshTokenExpiryTime = time.AddDays(7);
                // Is_FirstTime is set to false on every successful login, not only the first one.
                user.Is_FirstTime = false;
                user.UpdatedAt = time;

                await _userRepository.UpdateAsync(user, cancellationToken);
                // The save runs before the response is built, so a save failure goes to the catch
                // and returns 500 with no tokens.
                await _userRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Data = new LoginResponseDto
                {
                    Token = token,
                    RefreshToken = refreshToken
                };
                response.Message = "User loggedin successfully!";
                return response;


            }
            catch (OperationCanceledException)
            {
                // A canceled token maps to 408, and any other exception maps to 500 with its
                // message added to the response message.
                _logger.Error("Operation was canceled during AdminLoginAsync");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AuthService: LoginAsync: An unexpected error occurred while processing the request.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }


            return response;
        }
    }
}
