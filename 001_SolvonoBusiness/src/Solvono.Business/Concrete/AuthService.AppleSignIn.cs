/*
 * Signs a user in from an Apple identity token, creating a customer account when the token's email
 * is unknown and otherwise refreshing the existing account's session. The work runs in one
 * unit-of-work transaction that is opened first. Each early return rolls it back, and each success
 * path saves and commits it. Both paths return an access token, a refresh token and an
 * ExpandoObject describing the customer, built with the same set of fields. Non-token exceptions
 * roll back and map to status 500.
 */
using System.Dynamic;
using AutoMapper;
using Google.Apis.Auth;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.Extensions.Configuration;
using Solvono.DataObject.Entities;
using Serilog;
using static Google.Apis.Auth.GoogleJsonWebSignature;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using static Solvono.Shared.Constants.SolvonoInitialData;
using Microsoft.IdentityModel.Tokens;

namespace Solvono.Business.Concrete;

public partial class AuthService : BaseService, IAuthService
{
    /// <summary>
    /// Returns a ResponseDto whose Status carries the outcome: 200 on success, 400 for an
    /// unverified email, 202 for invited or pending accounts, 403 for blocked and 404 for deleted
    /// accounts, 401 for token validation exceptions, and 500 for other failures.
    /// </summary>
    public async Task<ResponseDto<LoginResponseDto>> AppleSignInAsync(AppleSignInDto appleSignInDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<LoginResponseDto>();
        // The transaction is opened before any read, so every branch below must end in
        // RollbackAsync or CommitAsync.
        await _unitOfWork.BeginTransactionAsync(cancellationToken);

        try
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // ReadJwtToken parses the token's header and payload so its claims can be read by type
            // below.
            var token = tokenHandler.ReadJwtToken(appleSignInDto.IdToken);

            var email = token.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
            // Only the exact string "true" counts as verified, so a missing claim or a value of
            // "false" takes the 400 branch.
            var emailVerified = token.Claims.FirstOrDefault(c => c.Type == "email_verified")?.Value == "true";
            var appleIdentifier = token.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            // A token without a name claim yields an empty full name rather than null, which keeps
            // the new user's Name and the welcome email greeting non-null.
            var fullName = token.Claims.FirstOrDefault(c => c.Type == "name")?.Value ?? "";

            if (!emailVerified)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 400;
                response.Message = "Apple email is not verified.";
                return response;
            }
                
            // The account is matched by email only; the Apple subject claim read above plays no
            // part in the lookup.
            var user = await _userRepository.GetByEmailAsync(email, cancellationToken);
            dynamic loggedInUser;
            string accessToken;
            string refreshToken;

            // Handle new Apple user
            if (user == null)
            {
                // An eight-character random password is stored on the new user and later included
                // in the welcome email as the login credential.
                string defaultPassword =  _passwordconfig.GenerateRandomPassword(8);
                var newUser = new User
                {
                    Name = fullName,
                    Email = email,
                    Password = defaultPassword,
                    RoleId = SolvonoRoles.Customer_Role_Key,
                    RegistrationPlatform = GlobalEnums.RegistrationPlatform.Apple,
                    Status = GlobalEnums.UserStatus.Active,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Is_EmailOtpVerified = true,
                    Is_FirstTime = true,
                    SolvonoNumber = await _userRepository.GetSolvonoNumber(cancellationToken),
                    Send_Email = true,
                    Send_SMS = true,
                    Send_Push = true
                };

                // A phone number from the request is kept when non-empty; otherwise an empty
                // string is stored.
                Customer customerRecord = new Customer()
                {
                    UserId = newUser.Id,
                    Image = "",
                    PhoneNumber = !string.IsNullOrEmpty(appleSignInDto.PhoneNumber) ? appleSignInDto.PhoneNumber : string.Empty
                };

                // The response object mirrors the existing-user branch field for field, with empty
                // address fields and a zero wallet balance, so clients receive the same shape
                // either way.
                loggedInUser = new ExpandoObject();
                loggedInUser.Name = newUser.Name;
                loggedInUser.Email = newUser.Email;
                loggedInUser.Send_Email = newUser.Send_Email;
                loggedInUser.Send_SMS = newUser.Send_SMS;
                loggedInUser.Send_Push = newUser.Send_Push;
                loggedInUser.TimeZone = newUser.TimeZone;
                loggedInUser.CreatedAt = newUser.CreatedAt;
                loggedInUser.Id = customerRecord.Id;
                loggedInUser.UserMode = GlobalEnums.SignupAs.Customer;
                // Image was just set to an empty string, so this always yields null for a new
                // user.
                loggedInUser.Image = !string.IsNullOrEmpty(customerRecord.Image) ? _objectStorageService.GetObject(customerRecord.Image) : null;
                loggedInUser.Biography = customerRecord.Biography;
                loggedInUser.PhoneNumber = customerRecord.PhoneNumber;
                loggedInUser.CustomerAddressId = "";
                loggedInUser.Address = "";
                loggedInUser.LongitudeLatitude = "";
                loggedInUser.Street = "";
                loggedInUser.Apartment = "";
                loggedInUser.PostCode = "";
                loggedInUser.City = "";
                loggedInUser.State = "";
                loggedInUser.Country = "";
                loggedInUser.WalletBalance = 0;


                var newUserAdditionalData = new Dictionary<string, object>
                {
                    {"type", GlobalEnums.NotificationType.LogIn.ToString()},
                };
                var newUserAdditionalDataJson = new Dictionary<string, string>();
                if (newUserAdditionalData != null)
                {
                    foreach (var entry in newUserAdditionalData)
                    {
                        // Each value is JSON-serialized, so the string LogIn is stored with
                        // surrounding quotes, as "\"LogIn\"".
                        string serializedValue = JsonConvert.SerializeObject(entry.Value);
                        newUserAdditionalDataJson.Add(entry.Key, serializedValue);
                    }
                }
                // The device token from the request becomes the customer's stored token and is
                // echoed back in the response.
                customerRecord.DeviceToken = appleSignInDto.DeviceToken;
                loggedInUser.DeviceToken = customerRecord.DeviceToken;
                loggedInUser.PublicKey = _publicKey;

                await _userRepository.AddUserCustomerAsync(newUser, customerRecord, cancellationToken);
                await _userRepository.AddAsync(newUser, cancellationToken); // Add user to repo
                // Every new user gets a wallet that starts at a balance of zero.
                var wallet = new Wallet
                {
                    Balance = 0,
                    User = newUser
                };
                wallet.CreatedAt = DateTime.UtcNow;
                wallet.UpdatedAt = DateTime.UtcNow;
                await _userRepository.AddCustomerWalletAsync(wallet, cancellationToken);

                // Tokens are generated and the refresh token is set on the user before
                // SaveChangesAsync, so it is persisted in the same save. A sign-in at 10:00 UTC
                // gets an expiry seven days later at 10:00 UTC.
                accessToken = await _jwtToken.GenerateToken(newUser);
                refreshToken = _jwtToken.GenerateRefreshToken();
                newUser.RefreshToken = refreshToken;
                newUser.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);

                await _unitOfWork.SaveChangesAsync();
                // The commit happens before the welcome email, so the account, customer and wallet
                // are saved whatever the email outcome.
                await _unitOfWork.CommitAsync();

                // Send Welcome Email
                try
                {
                    var userType = "user";
                    var subject = "Welcome to Solvono!";
                    var emailBody = $"Hello {fullName},<br/>" +
                     $"Welcome to Solvono! You're registered as our {userType}. We're excited to have you on board.";
                    emailBody += $"<p>Now you can login with credentials:  </>";
                    emailBody += $"<p>Username: "+newUser.Email +" </>";
                    emailBody += $"<p>Password: " + defaultPassword + " </>";
                    // The email body includes the user's email as username and the generated
                    // password.
                    var responseEmail = await SendWelcomeEmailAsync(email, subject, emailBody, cancellationToken);
                     // A false result returns status 500 with no tokens, although the account is
                     // already committed; an exception instead is only logged and the sign-in
                     // still succeeds.
                     if (!responseEmail)
                     {
                         _logger.Error("Failed to send welcome email to {Email}", email);
                         response.Status = 500;
                         response.Message = "Registration failed. Unable to send welcome email.";
                         return response;
                     }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to send welcome email to {Email}", email);
                    // Don't fail the registration, just log the error
                }

                if (newUser.RoleId == SolvonoRoles.Kitchen_Role_Key)
                {
                    dynamic kitchenLoggedInUser = new ExpandoObject();
                }
                else if (newUser.RoleId == SolvonoRoles.Rider_Role_Key)
                {
                    loggedInUser.RiderWallet = newUser.Send_Email;
                }
                else if (newUser.RoleId == SolvonoRoles.Customer_Role_Key)
                {
                }

                // Reached on successful registration, including when the welcome email threw, and
                // returns the tokens with the user data.
                response.Status = 200;
                response.Message = "Logged in via Apple successfully!";
                response.Data = new LoginResponseDto()
                {
                    Token = accessToken,
                    RefreshToken = refreshToken,
                    UserData = loggedInUser
                };
                return response;
            }

            // Handle existing Apple user
            if(user.Status == GlobalEnums.UserStatus.Deleted)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 404;
                response.Message = "Cannot login! Account has been deleted.";
                return response;
            }
            if (user.Status == GlobalEnums.UserStatus.Invited)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 202;
                response.Message = "Invitation not accepted yet!";
                return response;
            }
            if(user.Status == GlobalEnums.UserStatus.PendingEmailVerification)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 202;
                response.Message = "Please verify your email first to access the\u00A0application.";
                return response;
            }
            if (user.Status == GlobalEnums.UserStatus.Blocked)
            {
                await _unitOfWork.RollbackAsync();
                response.Status = 403;
                response.Message = "Cannot login! Account has been blocked!";
                return response;
            }

            // A fresh refresh token replaces the stored one with a new seven-day expiry, and
            // Is_FirstTime is cleared because this is a returning sign-in.
            accessToken = await _jwtToken.GenerateToken(user);
            refreshToken = _jwtToken.GenerateRefreshToken();

            user.RefreshToken = refreshToken;
            user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
            user.Is_FirstTime = false;
            user.UpdatedAt = DateTime.UtcNow;

            loggedInUser = new ExpandoObject();
            loggedInUser.Name = user.Name;
            loggedInUser.Email = user.Email;
            loggedInUser.Send_Email = user.Send_Email;
            loggedInUser.Send_SMS = user.Send_SMS;
            loggedInUser.Send_Push = user.Send_Push;
            loggedInUser.TimeZone = user.TimeZone;
            loggedInUser.CreatedAt = user.CreatedAt;

            // A null customer or a missing wallet on the loaded user would throw here or below and
            // surface through the general catch as status 500.
            var customer = await _customerRepository.GetCustomerAsync(user.Id, false, cancellationToken);
            var address = await _customerRepository.GetCustomerDefaultAddressAsync(customer.Id, cancellationToken);

            loggedInUser.Id = customer.Id;
            loggedInUser.UserMode = GlobalEnums.SignupAs.Customer;
            loggedInUser.Image = !string.IsNullOrEmpty(customer.Image) ? _objectStorageService.GetObject(customer.Image) : null;
            loggedInUser.Biography = customer.Biography;

            // The stored phone number is overwritten only when the request supplies a non-empty
            // one.
            customer.PhoneNumber = !string.IsNullOrEmpty(appleSignInDto.PhoneNumber) ? appleSignInDto.PhoneNumber : customer.PhoneNumber;
            loggedInUser.PhoneNumber = customer.PhoneNumber;
            // Without a default address the fields are filled with empty strings, matching the
            // shape returned for new users.
            if (address != null)
            {
                loggedInUser.CustomerAddressId = address.Id;
                loggedInUser.Address = address.Address;
                loggedInUser.LongitudeLatitude = address.LongitudeLatitude;
                loggedInUser.Street = address.Street;
                loggedInUser.Apartment = address.Apartment;
                loggedInUser.PostCode = address.PostCode;
                loggedInUser.City = address.City;
                loggedInUser.State = address.State;
                loggedInUser.Country = address.Country;
                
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
            loggedInUser.WalletBalance = customer.User.Wallet.Balance;

            // Send notification for new login
            var additionalData = new Dictionary<string, object>
                {
                    {"type", GlobalEnums.NotificationType.LogIn.ToString()},
                };
            // Values are serialized to JSON strings because the notification call takes a
            // string-to-string dictionary.
            var additionalDataJson = new Dictionary<string, string>();
            if (additionalData != null)
            {
                foreach (var entry in additionalData)
                {
                    string serializedValue = JsonConvert.SerializeObject(entry.Value);
                    additionalDataJson.Add(entry.Key, serializedValue);
                }
            }
            var title = NotificationConstants.OrderFirebaseNotification.NewOrder.Title;
            var body = "A new device has just logged in with your email";
            // The alert goes only to users who allow push and whose stored device token is longer
            // than 10 characters; a 10-character token, for example, is skipped.
            if (user.Send_Push && !string.IsNullOrEmpty(customer.DeviceToken) && customer.DeviceToken.Length > 10)
            {
                // Notification failures are swallowed so a push error cannot stop the sign-in.
                try
                {
                    await _firebaseNotificationService.SendNotificationAsync(customer.DeviceToken, title, body, additionalDataJson, cancellationToken);

                }
                catch (Exception e)
                {
                }
            }
            // The stored token is replaced only after the alert is sent, so the alert reaches the
            // previously registered device rather than the one signing in now.
            customer.DeviceToken = appleSignInDto.DeviceToken;
            loggedInUser.DeviceToken = customer.DeviceToken;
            loggedInUser.PublicKey = _publicKey;

            customer.UpdatedAt = DateTime.UtcNow;
            // Both entities are updated before the single save and commit, so the customer and
            // user changes persist together.
            await _customerRepository.UpdateAsync(customer, cancellationToken);
            await _userRepository.UpdateAsync(user, cancellationToken);
            await _unitOfWork.SaveChangesAsync();
            await _unitOfWork.CommitAsync();
            response.Status = 200;
            // Existing users get this message even though no registration took place in this
            // branch.
            response.Message = "Registered user and logged in successfully!";
            response.Data = new LoginResponseDto()
            {
                Token = accessToken,
                RefreshToken = refreshToken,
                UserData = loggedInUser
            };
        }
        catch (SecurityTokenValidationException ex)
        {
            // Token validation exceptions roll back and map to 401 without logging, unlike the
            // general catch below.
            await _unitOfWork.RollbackAsync(cancellationToken);
            response.Status = 401;
            response.Message = "Invalid Apple token.";
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync();
            _logger.Error(ex, "Apple Sign-In Error: ");
            response.Status = 500;
            response.Message = "Something went wrong with Apple Sign-In.";
        }

        // All paths that do not return early, including both catch blocks, return the response
        // from here.
        return response;
    }
}
