/*
 * Handles the account-verification flows that start from an email address: resending the
 * confirmation link, confirming the email when that link comes back, resending a phone code, and
 * checking an email or SMS one-time code. ResendEmailVerficationAsync puts a JWT for the user into
 * a link under the admin base URL. VerifyAccountAsync then reads the user id back from the token
 * on the current request, marks the email verified and may activate the account. The phone resend
 * stores a new SmsOtp and OtpTime on the user, which VerifyOTPAsync checks later. Every method
 * reports its outcome through ResponseDto status codes and messages instead of throwing.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;

using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Returns 409 for an unknown email, 400 if the email is already verified, 500 if the mail
        /// could not be sent and 200 otherwise. Nothing on the user record is changed, so no save
        /// is made on any path.
        /// </summary>
        public async Task<ResponseDto<string>> ResendEmailVerficationAsync(string Email, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();

            try
            {
                var user = await _userRepository.GetByEmailAsync(Email, cancellationToken);

                if (user == null)
                {
                    response.Status = 409;
                    response.Message = "Failed! User is not registered. Please register first";
                    return response;
                }

                if (user.Is_EmailOtpVerified == true)
                {
                    response.Status = 400;
                    response.Message = "Account email already verified!";
                    return response;
                }

                // The token is the only link between this mail and VerifyAccountAsync, which
                // identifies the user from the token alone. The confirmation URL is built by
                // joining the admin base URL, the fixed path and the token.
                var token = await _jwtToken.GenerateToken(user);
                var adminUrl = await _userRepository.GetSolvonoAdminBaseUrlAsync(cancellationToken);
                var confirmLink = adminUrl + "/auth/verify-account?token=" + token;

                string emailSubject = "Confirm your account email!";
                string emailBody = $@"
                        <html>
                            <body>
                                <p>Hello {user.Name},</p>
                                <p>Welcome to Solvono!</p>
                                <p>Please press the button below to confirm your email.</p>
                                <p>
                                    <a href='{confirmLink}' style='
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
                        </html>
            ";

                // SendWelcomeEmailAsync reports success as a bool. On false the unit of work is
                // rolled back and the method answers 500 without throwing.
                if (!await SendWelcomeEmailAsync(user.Email, emailSubject, emailBody, cancellationToken))
                {
                    _logger.Error("ResendEmailVerficationAsync: Failed to resend email verification to {Email}", user.Email);
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 500;
                    response.Message = "Registration failed. Unable to send verifciation email.";
                    return response;
                }


                response.Status = 200;
                response.Message = "Email verification send to the mail successfully!";
                return response;
            }
            catch (OperationCanceledException)
            {
                // Cancellation answers 408. Any other exception is logged in full but answered
                // with a fixed 500 message that leaves out the exception text.
                _logger.Error($"\n\n User ResendEmailVerficationAsync OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;

                return response;
            }
            catch (Exception ex)
            {
                _logger.Error("\n\n ResendEmailVerficationAsync Exception. " + ex?.ToString());

                response.Status = 500;
                response.Message = "Something went wrong! Please login again later";
                return response;

            }
        }

        /// <summary>
        /// Takes no user input: the user id comes from the token on the current request through
        /// _jwtToken.UserExistsAsync, and its result must parse as a Guid or the call answers 401.
        /// An unknown user gives 404 and an already verified email gives 400.
        /// </summary>
        public async Task<ResponseDto<string>> VerifyAccountAsync(CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();

            try
            {
                var UserId = new Guid();


                if (!Guid.TryParse(await _jwtToken.UserExistsAsync(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n VerifyAccountAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                User user = await _userRepository.GetByIdAsync(UserId, null, null, false, cancellationToken);

                if (user == null)
                {
                    _logger.Error("user not found during VerifyAccountAsync. UserId: " + UserId.ToString());
                    response.Status = 404;
                    response.Message = "User not found";
                    return response;
                }

                if (user.Is_EmailOtpVerified)
                {
                    response.Status = 400;
                    response.Message = "Account email already verified!";
                    return response;
                }


                // Users whose role is not kitchen, customer or rider become Active as soon as the
                // email is confirmed. Customers and riders become Active only if their phone is
                // already verified and they are still Pending, and kitchen users keep their
                // current status. Example: a customer with Is_SmsOtpVerified true and status
                // Pending becomes Active, while a rider who has not verified the phone stays as
                // before.
                if (user.RoleId != SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key &&
                        user.RoleId != SolvonoInitialData.SolvonoRoles.Customer_Role_Key &&
                        user.RoleId != SolvonoInitialData.SolvonoRoles.Rider_Role_Key)
                {
                    user.Status = Shared.Enums.GlobalEnums.UserStatus.Active;
                }
                else
                {
                    if (user.Is_SmsOtpVerified && user.Status == Shared.Enums.GlobalEnums.UserStatus.Pending && user.RoleId != SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key)
                    {
                        user.Status = Shared.Enums.GlobalEnums.UserStatus.Active;
                    }
                }

                // The email flag and UpdatedAt are set for every user who gets this far, whether
                // or not the status changed above.
                user.Is_EmailOtpVerified = true;
                user.UpdatedAt = DateTime.UtcNow;

                _userRepository.UpdateAsync(user);
                // This save persists the status, flag and timestamp changes made above in one
                // write.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Email account confirmed successfully!";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during VerifyAccountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during VerifyAccountAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Sends a new SMS code to the phone number already stored on the user found by email.
        /// Returns 409 for an unknown email, 400 when the phone is already verified, 500 if the SMS
        /// could not be sent and 200 after the new code is saved.
        /// </summary>
        public async Task<ResponseDto<string>> ResendPhonVerficationCodeAsync(string Email, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();

            try
            {
                var user = await _userRepository.GetByEmailAsync(Email, cancellationToken);

                if (user == null)
                {
                    response.Status = 409;
                    response.Message = "Failed! User is not registered. Please register first";
                    return response;
                }

                if (user.Is_SmsOtpVerified == true)
                {
                    response.Status = 400;
                    response.Message = "Phone number already verified!";
                    return response;
                }

                var token = await _jwtToken.GenerateToken(user);

                if (user.Is_EmailOtpVerified == true && user.Is_SmsOtpVerified == true && user.Status == Shared.Enums.GlobalEnums.UserStatus.Pending)
                {
                    if (user.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key ||
                        user.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key)
                    {
                        user.Status = Shared.Enums.GlobalEnums.UserStatus.Active;
                    }
                }

                // The SMS service generates the code and sends it. The user's stored code and time
                // change only after it reports success.
                var (sent, otp) = await _twilioService.SendSmsAsync(user.PhoneNumber, cancellationToken);
                if (!sent)
                {
                    response.Status = 500;
                    response.Message = "Unable to send the phone verification code.";
                    return response;
                }
                // SmsOtp and OtpTime replace any earlier values, so only the newest code passes
                // VerifyOTPAsync. OtpTime in UTC starts that code's five-minute window.
                user.SmsOtp = otp.ToString();
                user.OtpTime = DateTime.UtcNow;

                _userRepository.UpdateAsync(user);
                await _unitOfWork.SaveChangesAsync(cancellationToken);


                response.Status = 200;
                response.Message = "Reset password email send successfully!";
                return response;


            }
            catch (OperationCanceledException)
            {
                _logger.Error($"\n\n User ResetPassword OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;

                return response;
            }
            catch (Exception ex)
            {
                _logger.Error("\n\n Admin ResetPassword Exception. " + ex?.ToString());

                response.Status = 500;
                response.Message = "Something went wrong! Please login again later";
                return response;

            }
        }

        /// <summary>
        /// Checks a one-time code for the user found by email, with OtpType choosing which stored
        /// code is compared. An email code is valid for three minutes from OtpTime and on success
        /// returns a fresh JWT in Data. An SMS code is valid for five minutes and returns no token.
        /// Neither branch saves anything, so a correct code can be checked again until it expires.
        /// </summary>
        public async Task<ResponseDto<string>> VerifyOTPAsync(VerifyDto verifyDto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();

            try
            {

                var user = await _userRepository.GetByEmailAsync(verifyDto.Email, cancellationToken);

                if (user == null)
                {
                    response.Status = 404;
                    response.Message = "User not found!";
                    response.Data = null;
                    return response;
                }

                // A null or empty code is rejected with 400 before either branch is tried.
                if (string.IsNullOrEmpty(verifyDto.OTP))
                {
                    response.Status = 400;
                    response.Message = "Email one time password is empty! try again with a valid one time password";
                    response.Data = null;
                    return response;
                }

                // If the requested type has no stored code or no OtpTime, this branch is skipped
                // and control falls through to the final 400 that asks for a new code.
                if (verifyDto.OtpType == Shared.Enums.GlobalEnums.OtpType.Email && user.EmailOtp != null)
                {
                    if (user.OtpTime != null)
                    {
                        // string.Equals compares the full strings ordinally and case-sensitively.
                        if (user.EmailOtp.Equals(verifyDto.OTP))
                        {

                            DateTime currentTime = DateTime.UtcNow;
                            // Both branches read the same OtpTime field. Example: with OtpTime at
                            // 10:00:00 UTC, an email code is accepted at 10:03:00 and rejected at
                            // 10:03:01.
                            DateTime otpTime = DateTime.Parse(user.OtpTime.ToString());
                            TimeSpan timeLimit = TimeSpan.FromMinutes(3);

                            if (otpTime.Add(timeLimit) >= currentTime)
                            {
                                response.Status = 200;
                                response.Message = "Email one time password verified successfully!";
                                response.Data = await _jwtToken.GenerateToken(user);
                                return response;
                            }
                            else
                            {
                                response.Status = 401;
                                response.Message = "Apologies, the entered email OTP is expired. Please attempt\u00A0again.";
                                return response;
                            }

                        }
                        else
                        {
                            response.Status = 409;
                            response.Message = "Apologies, the entered email OTP is incorrect. Please attempt\u00A0again.";
                            return response;
                        }
                    }
                }

                if (verifyDto.OtpType == Shared.Enums.GlobalEnums.OtpType.SMS && user.SmsOtp != null)
                {
                    if (user.OtpTime != null)
                    {
                        if (user.SmsOtp.Equals(verifyDto.OTP))
                        {

                            DateTime currentTime = DateTime.UtcNow;
                            DateTime otpTime = DateTime.Parse(user.OtpTime.ToString());
                            // With the same OtpTime of 10:00:00, an SMS code is still accepted at
                            // 10:05:00.
                            TimeSpan timeLimit = TimeSpan.FromMinutes(5);

                            if (otpTime.Add(timeLimit) >= currentTime)
                            {
                                response.Status = 200;
                                response.Message = "Sms one time password verified successfully!";
                                return response;
                            }
                            else
                            {
                                response.Status = 401;
                                response.Message = "Apologies, the entered sms OTP is expired. Please attempt\u00A0again.";
                                return response;
                            }

                        }
                        else
                        {
                            response.Status = 409;
                            response.Message = "Apologies, the entered sms OTP is incorrect. Please attempt\u00A0again.";
                            return response;
                        }
                    }
                }

                // Reached when OtpType matches neither branch, or when the stored code or OtpTime
                // for the requested type is missing.
                response.Status = 400;
                response.Message = "Failed! Generate otp again!";
                return response;


            }
            catch (OperationCanceledException)
            {
                _logger.Error($"\n\n User VerifyOTP OperationCanceledException");
                response.Status = 408;
                response.Message = "Operation timed out";
                response.Data = null;

                return response;
            }
            catch (Exception ex)
            {
                _logger.Error("\n\n User VerifyOTP OperationCanceledException . " + ex?.ToString());


                response.Status = 500;
                response.Message = "Cannot verify one time password now!";
                return response;
            }

        }

    }
}
