/*
 * Handles session renewal, logout, password recovery and password change for users of several
 * roles. Most methods report through a ResponseDto<string> with an HTTP-style Status and Message
 * instead of throwing. Users are read through _userRepository, and the methods that write group
 * their work in a _unitOfWork transaction that every early exit rolls back. All mail goes through
 * the shared SendWelcomeEmailAsync helper. Recovery can start in two ways: ForgotPasswordAsync
 * mails an OTP and stores it on the user, and ResetPasswordAsync mails a link that carries a JWT.
 * ResetPasswordUpdateAsync then sets the new password by email address. Logout and both change
 * methods take the user id from the current JWT through _jwtToken.ExtractUserId, and logout also
 * marks the access token invalid in the distributed cache until it expires.
 */
using AutoMapper;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.PaswordEncryption;
using Solvono.Shared.Models.Mail;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Net.WebSockets;
using System.Security.Cryptography;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Exchanges a stored refresh token for a new access token and a new refresh token. The
        /// status checks reject Deleted (404), InvitationInVerification and Unverified (202) and
        /// Blocked (403), and any other status goes on to token issue.
        /// </summary>
        public async Task<ResponseDto<string>> RefreshTokenAsync(string previousrefreshToken, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();

            try
            {
                // An empty or null token returns 409 before any database lookup is made.
                if (string.IsNullOrEmpty(previousrefreshToken))
                {
                    response.Status = 409;
                    response.Message = "Failed to login. Invalid password!";
                    return response;
                }
                // The user is looked up by the refresh token string itself, and no match means
                // 409.
                User user = await _userRepository.GetRefreshTokenUser(previousrefreshToken, cancellationToken);

                if (user == null)
                {
                    response.Status = 409;
                    response.Message = "Account not found! Please register first";
                    return response;
                }

                if (user.Status == UserStatus.Deleted)
                {
                    response.Status = 404;
                    response.Message = "Cannot login! Account has been deleted.";
                    return response;
                }

                // A 202 here reports a pending state, not a refresh: Data stays null and no tokens
                // are issued, so callers must check Data or Message rather than treat every 2xx as
                // success.
                if (user.Status == UserStatus.InvitationInVerification)
                {
                    response.Status = 202;
                    response.Message = "Invitation not accepted yet!";
                    return response;
                }

                if (user.Status == UserStatus.Unverified)
                {
                    response.Status = 202;
                    response.Message = "Please verify your email first to access the\u00A0application.";
                    return response;
                }

                if (user.Status == UserStatus.Blocked)
                {
                    response.Status = 403;
                    response.Message = "Cannot login! Account has been blocked!";
                    return response;
                }

                // CancellationToken.None keeps access-token generation from being aborted by the
                // request token, while the later repository calls still honour cancellationToken.
                var token = await _jwtToken.GenerateToken(user, CancellationToken.None);
                var refreshToken = _jwtToken.GenerateRefreshToken();

                // Overwriting RefreshToken rotates it on every successful refresh, so the previous
                // value is no longer the one stored on the user. For example, a refresh at 09:00
                // UTC on the 1st gets an expiry of 09:00 UTC on the 8th.
                user.RefreshToken = refreshToken;
                user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                await _userRepository.UpdateAsync(user, cancellationToken);

                // Both tokens are returned only after SaveChangesAsync succeeds. If the save
                // throws, the general catch answers 500 and the new pair is never sent.
                await _userRepository.SaveChangesAsync(cancellationToken);
                var objectData = new { Token = token, RefreshToken = refreshToken };
                response.Status = 200;
                // Data holds a JSON string shaped like {"Token":"…","RefreshToken":"…"}, so the
                // client parses the payload a second time.
                response.Data = JsonConvert.SerializeObject(objectData);
                response.Message = "Refreshed token successfully.";
                return response;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("\n\n User RefreshTokenAsync OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AuthService: RefreshTokenAsync: An unexpected error occurred while processing the request.");
                response.Status = 500;
                // The exception text is appended to the message the client receives.
                response.Message = "An unexpected error occurred." + ex.Message;
                return response;
            }
        }
      
        /// <summary>
        /// Passes the repository's answer straight back. Any exception, cancellation included, also
        /// yields false, so a false result cannot tell an unavailable id from a failed lookup.
        /// </summary>
        public async Task<bool> IsUserIdAvailableAsync(Guid userId, CancellationToken cancellationToken)
        {
            try
            {
                if (await _userRepository.IsUserIdAvailable(userId, cancellationToken))
                {
                    return true;
                }
                return false;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("\n\n IsUserIdAvailable OperationCanceledException. userId: " + userId);
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error($"\n\n IsUserIdAvailable Exception. userId: {userId} " + ex);
                return false;
            }
        }

        /// <summary>
        /// Invalidates the presented access token and detaches the calling device from the user's
        /// Kitchen, Customer or Rider row. A path that gets past the transaction start and finishes
        /// normally returns 200, including an unparseable user id and a role with no branch below.
        /// </summary>
        public async Task<ResponseDto<string>> UserLogoutAsync(string? deviceToken, string token, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            // The transaction is opened before the try block, so an exception from
            // BeginTransactionAsync reaches the caller instead of becoming a response.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                // The token is blacklisted by using the raw token string as the cache key, with
                // the value "invalid", until the token's own expiry. A token with no readable
                // expiry is not cached at all. This cache write is not part of the database
                // transaction, so a later rollback leaves it in place.
                var tokenExpiry = _jwtToken.GetTokenExpiry(token);

                if (tokenExpiry.HasValue)
                {
                    await _cache.SetStringAsync(token, "invalid", new DistributedCacheEntryOptions
                    {
                        AbsoluteExpiration = tokenExpiry.Value
                    }, cancellationToken);
                }

                // Records whether a role branch saved changes; this decides between commit and
                // rollback at the end.
                bool dbUpdates = false;
                // When the id claim does not parse, UserId is Guid.Empty in the log line. Logout
                // still reports success because the cache step above has already run.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("\n\n  UserLogoutAsync Invalid GUID! UserId: " + UserId);
                    response.Status = 200;
                    response.Message = "Logout successfully";
                    response.Data = null;
                    return response;
                }

                var previousUser = await _userRepository.GetById(UserId, cancellationToken);
                // The branch is chosen by comparing RoleId with the seeded role keys, and all
                // three branches share the same device-token rule.
                if (previousUser.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key)
                {
                    var Kitchen = await _kitchenRepository.GetFirstRowByUserIdAsync(UserId, null, null, false, cancellationToken);
                    // A null deviceToken clears the stored token unconditionally, while a non-null
                    // one clears it only on an exact match. So logging out from device "B" while
                    // "A" is stored leaves "A" in place. UpdatedAt is stamped either way.
                    if (deviceToken == null)
                    {
                        Kitchen.DeviceToken = "";
                    }
                    else if (deviceToken != null && Kitchen.DeviceToken == deviceToken)
                    {
                        Kitchen.DeviceToken = "";
                    }
                    Kitchen.UpdatedAt = DateTime.UtcNow;
                    await _kitchenRepository.UpdateAsync(Kitchen, cancellationToken);
                    // This flushes inside the open transaction, and the change becomes durable
                    // only at CommitAsync below.
                    await _unitOfWork.SaveChangesAsync();
                    dbUpdates = true;
                }
                else if (previousUser.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key)
                {
                    // The customer profile follows the same clear-on-null or clear-on-match rule
                    // as the Kitchen branch.
                    var CustomerToUpdate = await _customerRepository.GetFirstRowByUserIdAsync(UserId, null, null, false, cancellationToken);
                    if (deviceToken == null)
                    {
                        CustomerToUpdate.DeviceToken = "";

                    }
                    else if (deviceToken != null && CustomerToUpdate.DeviceToken == deviceToken)
                    {
                        CustomerToUpdate.DeviceToken = "";
                    }
                    CustomerToUpdate.UpdatedAt = DateTime.UtcNow;
                    await _customerRepository.UpdateAsync(CustomerToUpdate, cancellationToken);
                    await _unitOfWork.SaveChangesAsync();
                    dbUpdates = true;
                }
                else if (previousUser.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key)
                {
                    // The rider profile uses the same device-token rule and also has its online
                    // flag handled below.
                    var RiderToUpdate = await _riderRepository.GetFirstRowByUserIdAsync(UserId, null, null, false, cancellationToken);

                    if (deviceToken == null)
                    {
                        RiderToUpdate.DeviceToken = "";
                    }
                    else if (deviceToken != null && RiderToUpdate.DeviceToken == deviceToken)
                    {
                        RiderToUpdate.DeviceToken = "";
                    }
                    RiderToUpdate.UpdatedAt = DateTime.UtcNow;

                    // A rider who was online is switched offline, and a log row records the
                    // change, so logout ends the rider's online period. A rider who is already
                    // offline gets no log entry.
                    if (RiderToUpdate.Is_Online)
                    {
                        RiderToUpdate.Is_Online = false;

                        var logEntry = new RiderAvailabilityLog
                        {
                            RiderId = RiderToUpdate.Id,
                            IsOnline = false,
                            StatusChangedAt = DateTime.UtcNow
                        };
                        // The availability log entry is added before the rider update is saved
                        // below.
                        await _riderRepository.AddAvailabilityLogAsync(logEntry, cancellationToken);
                    }

                    await _riderRepository.UpdateAsync(RiderToUpdate, cancellationToken);
                    await _unitOfWork.SaveChangesAsync();
                    dbUpdates = true;                  
                }
                // A user whose role matched no branch arrives here with dbUpdates false. The empty
                // transaction is rolled back and the response is still 200.
                if(dbUpdates)
                {
                    await _unitOfWork.CommitAsync(cancellationToken);
                }
                else
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                }

                response.Status = 200;
                response.Message = "Logout successfully";
                return response;
            }
            catch (OperationCanceledException)
            {
                // Rollback undoes only database work, so the cache entry for the token, if one was
                // written, stays.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n UserLogout OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n UserLogout Exception. " + ex);
                response.Status = 500;
                // The 500 message still reports logout, since the token may already be in the
                // cache by this point.
                response.Message = "Something went wrong! Logout successful";
                return response;
            }
        }

        /// <summary>
        /// Starts OTP-based recovery: it generates an OTP and mails it, and only after the mail is
        /// sent does it store the OTP on the user as EmailOtp, with OtpTime.
        /// </summary>
        public async Task<ResponseDto<string>> ForgotPasswordAsync(string Email, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                // The transaction starts inside the try block, so a failure here becomes a 503
                // response through the general catch.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                // A missing user rolls back the transaction just opened and returns 409 without
                // sending any mail.
                User user = await _userRepository.GetByEmailAsync(Email, cancellationToken);
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    response.Status = 409;
                    response.Message = "Failed! User is not registered. Please register first";
                    return response;
                }

                // GenerateRandomOTP is called with 6, and the result is embedded as plain text in
                // the HTML message.
                var emailToken = _passwordconfig.GenerateRandomOTP(6);
                var ForgotPasswordSubject = "Forgot Password";
                var message = $"Hello {user.Name},<br/>Change your password! Otp: {emailToken}. Use otp to set password";

                // The mail goes out before the database write. A failed send rolls back and leaves
                // any earlier OTP on the user unchanged, while a failed save after a successful
                // send leaves the user holding a mailed OTP that was never stored.
                if (!await SendWelcomeEmailAsync(Email, ForgotPasswordSubject, message, cancellationToken))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Failed to send forgot password email to {Email}", Email);
                    response.Status = 500;
                    response.Message = "Forgot password failed. Unable to send welcome email.";
                    return response;
                }

                // OtpTime and UpdatedAt share one captured timestamp, so the two values are equal.
                user.EmailOtp = emailToken;
                var updatedTime = DateTime.UtcNow;
                user.OtpTime = updatedTime;
                user.UpdatedAt = updatedTime;
                // From here on, CancellationToken.None stops a cancellation that arrives after the
                // mail was sent from aborting the save, so the OTP the user received gets
                // persisted.
                await _userRepository.UpdateAsync(user, CancellationToken.None);

                await _unitOfWork.SaveChangesAsync(CancellationToken.None);
                await _unitOfWork.CommitAsync(CancellationToken.None);
                response.Status = 200;

                response.Message = "Forgot password otp has been successfully mailed to your email address.";
                return response;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n User ForgotPassword OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "\n\n ForgotPassword Exception. ");
                // Unexpected failures in this method answer 503, unlike the 500 used elsewhere in
                // this file.
                response.Status = 503;
                response.Message = "Forgot password failed! somenthing went wrong.";
                return response;
            }
        }

  
        /// <summary>
        /// Mails a reset link instead of an OTP; it writes nothing to the database and opens no
        /// transaction. User status is not examined here, and ResetPasswordUpdateAsync applies the
        /// Deleted and Blocked checks when the new password is submitted.
        /// </summary>
        public async Task<ResponseDto<string>> ResetPasswordAsync(string Email, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                User user = await _userRepository.GetByEmailAsync(Email, cancellationToken);

                if (user == null)
                {
                    response.Status = 409;
                    response.Message = "Failed! User is not registered. Please register first";
                    return response;
                }

                // The link's token value is a JWT from the same GenerateToken call that
                // RefreshTokenAsync uses for access tokens.
                var emailToken = await _jwtToken.GenerateToken(user, CancellationToken.None);

                // The fixed path "/auth/set-new-password" is appended directly to AdminBaseURL, so
                // a base ending in a slash would produce a double slash.
                var ConfirmationLink = SolvonoInitialData.SolvonoApp.AdminBaseURL + $"/auth/set-new-password?token=" + emailToken;

                string message = $@"
                                <div class=""container"">
                                    <h1>Reset Your Password</h1>
                                    <p>Hello {user.Name},</p>
                                    <p>We received a request to reset your password. You can reset your password by clicking the button below:</p>
                                    <a href=""{ConfirmationLink}"" class=""btn"">Reset Password</a>
                                    <p>If you did not request a password reset, please ignore this email.</p>
                                    <p>Thank you!</p>
                                </div>";


                var ResetEmailSubject = "Reset Email";
                // A false result from the email service maps to 500, and exceptions thrown by it
                // fall through to the catches below.
                if (!await SendWelcomeEmailAsync(Email, ResetEmailSubject, message, cancellationToken))
                {
                    _logger.Error("Failed to send reset email to {Email}", Email);
                    response.Status = 500;
                    response.Message = "Reset password failed. Unable to send welcome email.";
                    return response;
                }

                response.Status = 200;

                response.Message = "Reset password email send successfully!";
                return response;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("\n\n User ResetPassword OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {

                _logger.Error("\n\n Admin ResetPassword Exception. " + ex);
                response.Status = 500;
                response.Message = "Something went wrong! Please login again later";
                return response;
            }
        }

        /// <summary>
        /// Sets a new password for the account named by changePasswordDto.Email and activates it.
        /// It then sends a confirmation mail after the transaction has committed.
        /// </summary>
        public async Task<ResponseDto<string>> ResetPasswordUpdateAsync(ChangePasswordDto changePasswordDto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            // These are defaults that last only if the try block ends without assigning; every
            // path inside sets its own status.
            response.Status = 400;
            response.Message = "Password update failed! somenthing went wrong.";
            try
            {
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                User user = await _userRepository.GetByEmailAsync(changePasswordDto.Email, cancellationToken);

                // Passwords are compared with ordinal, case-sensitive Equals before the null-user
                // check, so a mismatch reports 400 even for an unknown email. A null Password
                // throws here and becomes a 500.
                if (!changePasswordDto.Password.Equals(changePasswordDto.ConfirmPassword))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Password and confirm password is not matching!";
                    return response;
                }
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "Failed! User is not registered. Please register first";
                    return response;
                }

                if (user.Status == UserStatus.Deleted)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "Account has been deleted!";
                    return response;
                }

                if (user.Status == UserStatus.Blocked)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 403;
                    response.Message = "Account has been blocked!";
                    return response;
                }


                // Status becomes Active, so an Unverified or InvitationInVerification account is
                // activated by this reset.
                user.Password = changePasswordDto.Password;
                user.Status = UserStatus.Active;
                user.UpdatedAt = DateTime.UtcNow;
                await _userRepository.UpdateAsync(user, CancellationToken.None);

                // Save and commit ignore cancellation, so once validation has passed the password
                // change completes.
                await _unitOfWork.SaveChangesAsync(CancellationToken.None);
                await _unitOfWork.CommitAsync(CancellationToken.None);
                // The confirmation mail runs after commit in its own try block. An exception there
                // is logged and swallowed, so the response stays 200, but a false send result
                // returns 500 even though the new password is already stored.
                try
                {
                    var passwordrUpdateSubject = "Reset Password";
                    var message = $"Hello {user.Name}," + $"<br/> You have reset your password successfully!";
                    if (!await SendWelcomeEmailAsync(changePasswordDto.Email, passwordrUpdateSubject, message, cancellationToken))
                    {
                        _logger.Error("Failed to send reset password update. {Email} : ", changePasswordDto.Email);
                        response.Status = 500;
                        response.Message = "Reset password failed. Unable to send welcome email.";
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on ResetPasswordUpdateAsync email to {Email}", changePasswordDto.Email);
                }

                response.Status = 200;

                response.Message = "Successfull. Password has been reset.";
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n User ResetPasswordUpdateAsync OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                // Mail errors are caught by the inner handler, so this rollback follows only
                // failures up to and including the commit.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n ResetPasswordUpdateAsync Exception. " + ex);
                response.Status = 500;
                response.Message = "Something went wrong! Please login again later";
                return response;
            }
            // Reached after the success path, carrying the 200 set above.
            return response;
        }

        /// <summary>
        /// Changes the password of the user identified by the current JWT without asking for the
        /// old one. The checks run in order: id parse, existence, Deleted, Blocked, then
        /// confirmation match. So a blocked user with mismatching passwords gets 403 rather than
        /// 400.
        /// </summary>
        public async Task<ResponseDto<string>> ChangePasswordAsync(UserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            response.Status = 400;
            response.Message = "Password change failed! somenthing went wrong.";
            try
            {
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                // A failed TryParse leaves UserId as Guid.Empty, and that is the value written to
                // the log.
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("\n\n ChangePassword Invalid GUID! UserId: " + UserId);
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var user = await _userRepository.GetByIdAsync(UserId, null, null, true, cancellationToken);
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "Failed! user not found";
                    return response;
                }

                if (user.Status == UserStatus.Deleted)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "Account has been deleted!";
                    return response;
                }

                if (user.Status == UserStatus.Blocked)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 403;
                    response.Message = "Account has been blocked!";
                    return response;
                }

                if (!changePasswordDto.Password.Equals(changePasswordDto.ConfirmPassword))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Password and confirm password is not matching!";
                    return response;
                }


                // Status is forced to Active here, the same as in ResetPasswordUpdateAsync.
                user.Password = changePasswordDto.Password;
                user.Status = UserStatus.Active;
                user.UpdatedAt = DateTime.UtcNow;
                await _userRepository.UpdateAsync(user, CancellationToken.None);

                await _unitOfWork.SaveChangesAsync(CancellationToken.None);
                await _unitOfWork.CommitAsync(CancellationToken.None);
                try
                {
                    var passwordChangeSubject = "Change Password";
                    var message = $"Hello {user.Name}," + $"<br/> You have changed your password successfully!";
                    // The confirmation goes to the address stored on the user, not to one taken
                    // from the request.
                    if (!await SendWelcomeEmailAsync(user.Email, passwordChangeSubject, message, cancellationToken))
                    {
                        _logger.Error("Failed ChangePasswordAsync. {Email} : ", user.Email);
                        response.Status = 500;
                        response.Message = "Change password failed. Unable to send welcome email.";
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on ChangePasswordAsync email to {Email}", user.Email);
                }

                response.Status = 200;

                response.Message = "Successfull. Password has been changed.";
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n User ChangePasswordAsync OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n ChangePasswordAsync Exception. " + ex);
                response.Status = 500;
                response.Message = "Something went wrong! Please login again later";
                return response;
            }
            return response;
        }

        /// <summary>
        /// Changes the password only when the current one is supplied. It verifies PreviousPassword
        /// against the stored value and rejects a new password that also verifies against it. The
        /// order is id, existence, Deleted, Blocked, previous non-empty, previous correct, new
        /// non-empty, confirmation match, then new differs.
        /// </summary>
        public async Task<ResponseDto<string>> ChangePreviousPasswordAsync(AppUserPasswordChangeDto changePasswordDto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            response.Status = 400;
            response.Message = "Password change failed! somenthing went wrong.";
            try
            {
                // A fresh PasswordConfiguration instance serves both VerifyPassword calls, rather
                // than the _passwordconfig field used for OTPs.
                var hashedPassword = new PasswordConfiguration();
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("\n\n ChangePassword Invalid GUID! UserId: " + UserId);
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                var user = await _userRepository.GetByIdAsync(UserId, null, null, true, cancellationToken);
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "Failed! user not found";
                    return response;
                }

                if (user.Status == UserStatus.Deleted)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "Account has been deleted!";
                    return response;
                }

                if (user.Status == UserStatus.Blocked)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 403;
                    response.Message = "Account has been blocked!";
                    return response;
                }

                if (string.IsNullOrEmpty(changePasswordDto.PreviousPassword))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Previous password cannot be empty or null";
                    return response;
                }

                // VerifyPassword takes the plain candidate first and the stored user.Password
                // second, and a false result stops with 400.
                if (!hashedPassword.VerifyPassword(changePasswordDto.PreviousPassword, user.Password))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Wrong previous password";
                    return response;
                }

                if (string.IsNullOrEmpty(changePasswordDto.Password))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Previous password cannot be empty or null";
                    return response;
                }

                if (!changePasswordDto.Password.Equals(changePasswordDto.ConfirmPassword))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Password and confirm password is not matching!";
                    return response;
                }

                // Example: if previous "Abc123" was accepted and new and confirm are both
                // "Abc123", every earlier check passes, and this one returns 400 because the same
                // string verifies against the same stored value.
                if (hashedPassword.VerifyPassword(changePasswordDto.Password, user.Password))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Failed! Password should be different from the previous password";
                    return response;
                }


                // The password is assigned, the account forced to Active and stamped, then
                // committed with CancellationToken.None like the other change paths.
                user.Password = changePasswordDto.Password;
                user.Status = UserStatus.Active;
                user.UpdatedAt = DateTime.UtcNow;
                await _userRepository.UpdateAsync(user, CancellationToken.None);

                await _unitOfWork.SaveChangesAsync(CancellationToken.None);
                await _unitOfWork.CommitAsync(CancellationToken.None);
                try
                {
                    var passwordChangeSubject = "Change Password";
                    var message = $"Hello {user.Name}," + $"<br/> You have changed your password successfully!";
                    if (!await SendWelcomeEmailAsync(user.Email, passwordChangeSubject, message, cancellationToken))
                    {
                        _logger.Error("Failed to send change ChangePreviousPasswordAsync update. {Email} : ", user.Email);
                        response.Status = 500;
                        response.Message = "Change password failed. Unable to send welcome email.";
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on ChangePreviousPasswordAsync email to {Email}", user.Email);
                }
                response.Status = 200;

                response.Message = "Successfull. Password has been changed.";
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n User ChangePreviousPasswordAsync OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;
                return response;
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("\n\n ChangePreviousPasswordAsync Exception. " + ex);
                response.Status = 500;
                // As in RefreshTokenAsync, the exception text is appended to the message the
                // client receives.
                response.Message = "Something went wrong! Please login again later" + ex.Message;
                return response;
            }
            return response;
        }


        /// <summary>
        /// Sends every mail in this file regardless of subject. It wraps the recipient, subject and
        /// HTML body in an EmailModel with the flag true and returns the email service's boolean.
        /// Exceptions pass straight to the caller's handlers.
        /// </summary>
        private async Task<bool> SendWelcomeEmailAsync(string email, string subject, string message, CancellationToken cancellationToken)
        {
            EmailModel emailModel = new EmailModel(email, subject, message, true);
            return await _emailService.SendEmail(emailModel, cancellationToken);
        }
    }
}
