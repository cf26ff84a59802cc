/*
 * Signs a customer in with a Google ID token. The token is validated first, and the verified email
 * decides the path: an unknown email registers a new user with a customer record and a
 * zero-balance wallet, and a known email logs in after status checks. Every path runs inside one
 * unit-of-work transaction opened at the start. Each early return or caught exception rolls it
 * back, and only the two success paths save and commit. Both success paths return a JWT, a refresh
 * token and a dynamic user-data object of the same shape, so callers can read either result the
 * same way.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Response;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Newtonsoft.Json;
using Solvono.DataObject.DTOs.Auth;
using Microsoft.AspNetCore.Http;
using Serilog;
using Solvono.DataObject.Entities;
using Solvono.DataObject.DTOs.Customer;
using System.IO;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Failures are not thrown to the caller: each outcome becomes an HTTP status code in
        /// response.Status plus a message. Exceptions are mapped by the three catch blocks at the
        /// end, so the method always returns a ResponseDto.
        /// </summary>
        public async Task<ResponseDto<LoginResponseDto>> GoogleSignInAsync(GoogleSignInDto googleSignInDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<LoginResponseDto>();
            // The transaction is opened before any lookup or write. From here on, every return
            // must pass through RollbackAsync or CommitAsync, which is why each early exit below
            // rolls back first.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {

                // No properties are set, so ValidateAsync runs with the Google.Apis.Auth library's
                // default validation settings.
                var settings = new GoogleJsonWebSignature.ValidationSettings()
                {
                };

                // An invalid or unverifiable token makes ValidateAsync throw InvalidJwtException.
                // The first catch block turns that into a 401 response.
                GoogleJsonWebSignature.Payload googlePayload = await GoogleJsonWebSignature.ValidateAsync(googleSignInDto.IdToken, settings);

                // Only a Google account whose email is marked verified goes further; any other
                // account gets the 401 rollback in the else branch.
                if (googlePayload.EmailVerified)
                {
                    string userEmail = googlePayload.Email;
                    // Name may be absent in the Google payload, so it falls back to an empty
                    // string for the stored name and the welcome message.
                    string userName = googlePayload.Name ?? "";
                    string profilePic = googlePayload.Picture;
                    // The email lookup picks the branch: null means registration, and any user
                    // found means login.
                    var user = await _userRepository.GetByEmailAsync(userEmail, cancellationToken);
                    if (user == null)
                    {
                        User newUser = new();


                        // A timezone is required only when registering. A missing value or one
                        // rejected by the timezone helper returns 400 after rollback, before
                        // anything is written.
                        if (!string.IsNullOrEmpty(googleSignInDto.TimeZone))
                        {
                            var usetimezone = googleSignInDto.TimeZone;
                            if (_timeZoneHelper.CheckAvailability(usetimezone))
                            {
                                newUser.TimeZone = usetimezone;
                            }
                            else
                            {
                                await _unitOfWork.RollbackAsync(cancellationToken);
                                _logger.Error($"Invalid timezone provided by user {newUser.Email} . Timezone: {usetimezone}! ");
                                response.Status = (int)HttpStatusCode.BadRequest;
                                response.Message = $"Invalid timezone provided! Please try again with a valid timezone.";
                                return response;
                            }
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = (int)HttpStatusCode.BadRequest;
                            response.Message = $"Please provide your timezone!";
                            return response;
                        }

                        newUser.Email = userEmail;
                        newUser.Name = userName;
                        // Google sign-ups supply no password, so one is generated here. The plain
                        // value kept in genpass is the one later written into the welcome email.
                        string genpass = _passwordconfig.GenerateRandomPassword(8);
                        newUser.Password = genpass;
                        newUser.Status = GlobalEnums.UserStatus.Active;
                        // New Google accounts get the customer role, and their email OTP flag is
                        // set as already verified. Is_FirstTime starts true; the login branch sets
                        // it to false on later sign-ins.
                        newUser.RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key;
                        newUser.Is_EmailOtpVerified = true;
                        newUser.Is_FirstTime = true;
                        newUser.Status = GlobalEnums.UserStatus.Active;
                        newUser.Send_Email = true;
                        newUser.Send_SMS = true;
                        newUser.Send_Push = true;
                        // The user's Solvono number is fetched from the repository before the user
                        // is added.
                        newUser.SolvonoNumber = await _userRepository.GetSolvonoNumber(cancellationToken);
                        newUser.RegistrationPlatform = GlobalEnums.RegistrationPlatform.Customer;
                        var newCustomer = new Customer();

                        // profilePicPath stays an empty string when Google gives no picture URL,
                        // and an empty path later means no image in the response.
                        string profilePicPath = "";

                        // Any exception while downloading or uploading the picture is caught and
                        // ignored, so registration continues without stopping here.
                        try
                        {
                            
                            if (!string.IsNullOrEmpty(profilePic))
                            {
                                using (WebClient client = new WebClient())
                                {
                                    // The picture is downloaded to a local file whose name starts
                                    // with a GUID in "N" format (32 hex digits, no hyphens), so
                                    // concurrent sign-ups write to different files.
                                    var tempfolder = @"C:\Users\Public\Pictures\" + Guid.NewGuid().ToString("N") + "profileimage.png";
                                    client.DownloadFile(new Uri(profilePic), tempfolder);
                                    if (profilePic != null)
                                    {
                                        // FileShare.None keeps the temporary file locked while it
                                        // is read. DeleteOnClose removes it from disk when the
                                        // stream is disposed at the end of this using scope.
                                        using var fileInfo = new FileStream(tempfolder, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);
                                        // The stream is wrapped as an IFormFile so the object
                                        // storage service can take it like an uploaded file. The
                                        // file name is the temporary file's own name, without its
                                        // folder.
                                        var file = new FormFile(fileInfo, 0, fileInfo.Length, null, Path.GetFileName(fileInfo.Name))
                                        {
                                            Headers = new HeaderDictionary(),
                                            ContentType = "image/png"
                                        };
                                        var fileName = Path.GetFileName(profilePic);
                                        var bannerpath = _config["FilePaths:ProfilePath"];
                                        // The storage key is the configured profile folder, a
                                        // slash, the current UTC tick count and the temporary file
                                        // name. For example, "{ProfilePath}/" +
                                        // "638512345678901234" + "<guid>profileimage.png". The
                                        // tick prefix keeps repeated uploads apart.
                                        profilePicPath = $"{bannerpath}/" + DateTime.UtcNow.Ticks + file.FileName;
                                        var tempresponse = await _objectStorageService.CreateObject(profilePicPath, file);
                                        // The customer image is set here only on a 200 status, but
                                        // it is assigned again from profilePicPath a few lines
                                        // below.
                                        if (tempresponse.statusCode == 200)
                                        {
                                            newCustomer.Image = profilePicPath;
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                        }
                        newCustomer.UserId = newUser.Id;
                        // Image takes profilePicPath, which is non-empty as soon as the storage
                        // key has been built in the upload step above.
                        newCustomer.Image = profilePicPath;
                        newCustomer.PhoneNumber = !string.IsNullOrEmpty(googleSignInDto.PhoneNumber) ? googleSignInDto.PhoneNumber : string.Empty;
                        // An ExpandoObject is used so that this response object has the same
                        // members as the one built in the login branch. For a brand-new account,
                        // the address fields are empty strings and the wallet balance is 0.
                        dynamic loggedInUser = new ExpandoObject();
                        loggedInUser.Name = newUser.Name;
                        loggedInUser.Email = newUser.Email;
                        loggedInUser.Send_Email = newUser.Send_Email;
                        loggedInUser.Send_SMS = newUser.Send_SMS;
                        loggedInUser.Send_Push = newUser.Send_Push;
                        loggedInUser.TimeZone = newUser.TimeZone;
                        loggedInUser.CreatedAt = newUser.CreatedAt;
                        // Id holds the customer record's Id, not the user's Id, in both branches.
                        loggedInUser.Id = newCustomer.Id;
                        loggedInUser.UserMode = GlobalEnums.SignupAs.Customer;
                        // A stored key is resolved through the object storage service into the
                        // image value returned to the client; with no key, Image is null.
                        loggedInUser.Image = !string.IsNullOrEmpty(profilePicPath) ? _objectStorageService.GetObject(profilePicPath, 30) : null;
                        loggedInUser.Biography = newCustomer.Biography;
                        loggedInUser.PhoneNumber = newCustomer.PhoneNumber;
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

                        Dictionary<string, object> logMeta = new Dictionary<string, object> {
                                            { "type", "LogIn"}
                                        };

                        Dictionary<string, string> payload = new Dictionary<string, string>();
                        if (logMeta != null)
                        {
                            foreach (KeyValuePair<string, object> entry in logMeta)
                            {
                                // Each value is JSON-serialized before it goes into the string
                                // dictionary, so the string LogIn is stored with its quotes as
                                // "\"LogIn\"".
                                string data = JsonConvert.SerializeObject(entry.Value);
                                payload.Add(entry.Key, data);
                            }
                        }
                        // The device token from the request is stored on the customer and echoed
                        // back in the user data.
                        newCustomer.DeviceToken = googleSignInDto.DeviceToken;
                        loggedInUser.DeviceToken = newCustomer.DeviceToken;
                        loggedInUser.PublicKey = _publicKey;


                        // The user and the customer are added in one repository call. The wallet
                        // is then created against the same user Id with a zero balance and marked
                        // active.
                        await _userRepository.AddUserCustomerAsync(newUser, newCustomer, cancellationToken);
                        Wallet wallet = new Wallet
                        {
                            UserId = newUser.Id,
                            Balance = 0M,
                            IsActive = true
                        };
                        await _userRepository.AddCustomerWalletAsync(wallet, cancellationToken);
                        // The access token is generated for the new user. The refresh token
                        // expires seven UTC days from now and is set on newUser before
                        // SaveChangesAsync runs.
                        string token = await _jwtToken.GenerateToken(newUser, default);
                        string refreshToken = _jwtToken.GenerateRefreshToken();
                        newUser.RefreshToken = refreshToken;
                        newUser.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                        await _unitOfWork.SaveChangesAsync();
                        // The commit comes before the welcome-email step, so the email outcome
                        // does not undo the registration.
                        await _unitOfWork.CommitAsync();

                        try
                        {
                            var role = "user";
                            var subject = "Welcome to Solvono!";
                            // The welcome message is HTML and contains the account email and the
                            // generated password, so the user can also log in with those
                            // credentials.
                            var message = $"Hello {userName}," +
                                $"<br/>Welcome to Solvono! You're registered as our {role}. We're excited to have you on board.";
                            message += "<p>Now you can login with credentials:  </>";
                            message = message + "<p>Username: " + newUser.Email + " </>";
                            message = message + "<p>Password: " + genpass + " </>";
                            bool result = await SendWelcomeEmailAsync(userEmail, subject, message, cancellationToken);
                            // A false result returns 500 with no tokens in the response. An
                            // exception from the email step is only logged and falls through to
                            // the 200 success response.
                            if (!result)
                            {
                                _logger.Error("Failed to send welcome email to {Email}", userEmail);
                                response.Status = (int)HttpStatusCode.InternalServerError;
                                response.Message = "Registration failed. Unable to send welcome email.";
                                return response;
                            }

                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed to send welcome email to {Email}", userEmail);
                            
                        }

                        response.Status = (int)HttpStatusCode.OK;
                        response.Message = "Registered user and logged in successfully!";

                        response.Data = new LoginResponseDto
                        {
                            Token = token,
                            RefreshToken = refreshToken,
                            UserData = loggedInUser,
                        };


                    }
                    else
                    {
                        // Status checks run in this order: Deleted gives 404, Invited gives 202,
                        // Registered gives 202 and Blocked gives 403. Each rolls back and returns
                        // without tokens, and any other status continues to the token step.
                        if (user.Status == GlobalEnums.UserStatus.Deleted)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = (int)HttpStatusCode.NotFound;
                            response.Message = $"Cannot login! Account has been deleted.";
                            return response;
                        }

                        if (user.Status == GlobalEnums.UserStatus.Invited)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = (int)HttpStatusCode.Accepted;
                            response.Message = $"Invitation not accepted yet!";
                            return response;
                        }

                        if (user.Status == GlobalEnums.UserStatus.Registered)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = (int)HttpStatusCode.Accepted;
                            response.Message = $"Please verify your email first to access the\u00A0application.";
                            return response;
                        }

                        if (user.Status == GlobalEnums.UserStatus.Blocked)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = (int)HttpStatusCode.Forbidden;
                            response.Message = $"Cannot login! Account has been blocked!";
                            return response;
                        }

                        // Each login issues a new token pair. The new refresh token replaces the
                        // stored one, with expiry reset to seven days, and Is_FirstTime is
                        // cleared.
                        var token = await _jwtToken.GenerateToken(user, default);
                        var refreshToken = _jwtToken.GenerateRefreshToken();
                        user.RefreshToken = refreshToken;
                        user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                        user.Is_FirstTime = false;
                        user.UpdatedAt = DateTime.UtcNow;
                        dynamic loggedInUser = new ExpandoObject();
                        loggedInUser.Name = user.Name;
                        loggedInUser.Email = user.Email;
                        loggedInUser.Send_Email = user.Send_Email;
                        loggedInUser.Send_SMS = user.Send_SMS;
                        loggedInUser.Send_Push = user.Send_Push;
                        loggedInUser.TimeZone = user.TimeZone;
                        loggedInUser.CreatedAt = user.CreatedAt;

                        // The customer record is loaded by user Id, then its default address. A
                        // null address yields empty strings for all the address fields below.
                        var newCustomer = await _customerRepository.GetCustomerAsync(user.Id, false, cancellationToken);
                        var dto = await _customerRepository.GetCustomerDefaultAddressAsync(newCustomer.Id, cancellationToken);


                        loggedInUser.Id = newCustomer.Id;
                        loggedInUser.UserMode = GlobalEnums.SignupAs.Customer;
                        loggedInUser.Image = !string.IsNullOrEmpty(newCustomer.Image) ? _objectStorageService.GetObject(newCustomer.Image, 30) : null;
                        loggedInUser.Biography = newCustomer.Biography;
                        // A phone number in the request replaces the stored one only when it is
                        // non-empty; otherwise the stored number is kept.
                        newCustomer.PhoneNumber = !string.IsNullOrEmpty(googleSignInDto.PhoneNumber) ? googleSignInDto.PhoneNumber : newCustomer.PhoneNumber;
                        loggedInUser.PhoneNumber = newCustomer.PhoneNumber;
                        if (dto != null)
                        {
                            loggedInUser.CustomerAddressId = dto.Id;
                            loggedInUser.Address = dto.Address;
                            loggedInUser.LongitudeLatitude = dto.LongitudeLatitude;
                            loggedInUser.Street = dto.Street;
                            loggedInUser.Apartment = dto.Apartment;
                            loggedInUser.PostCode = dto.PostCode;
                            loggedInUser.City = dto.City;
                            loggedInUser.State = dto.State;
                            loggedInUser.Country = dto.Country;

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

                        // The wallet balance is read through the customer's User and Wallet
                        // navigation, not from a separate wallet query.
                        loggedInUser.WalletBalance = newCustomer.User.Wallet.Balance;

                        // This login alert goes to the device token still stored on the customer,
                        // which is the previously registered device, before the token is replaced
                        // below.
                        string message = "A new device has just logged in with your email";
                        Dictionary<string, object> logMeta = new Dictionary<string, object> {
                                            { "type", "LogIn"}
                                        };

                        Dictionary<string, string> payload = new Dictionary<string, string>();
                        if (logMeta != null)
                        {
                            foreach (KeyValuePair<string, object> entry in logMeta)
                            {
                                string data = JsonConvert.SerializeObject(entry.Value);
                                payload.Add(entry.Key, data);
                            }
                        }

                        // The alert is sent only when the user allows push notifications and the
                        // stored token is longer than 10 characters. Send failures are caught and
                        // ignored, so they never block the login.
                        if (user.Send_Push)
                        {
                            if (!string.IsNullOrEmpty(newCustomer.DeviceToken) && newCustomer.DeviceToken.Length > 10)
                            {
                                try
                                {
                                    await _firebaseNotificationService.SendNotificationAsync(newCustomer.DeviceToken, NotificationConstants.OrderFirebaseNotification.NewOrder.Title, message, payload, cancellationToken);
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }

                        // The stored device token is replaced with the request's token only after
                        // the alert step. Reversing this order would send the alert to the device
                        // that is logging in now.
                        newCustomer.DeviceToken = googleSignInDto.DeviceToken;
                        loggedInUser.DeviceToken = newCustomer.DeviceToken;
                        loggedInUser.PublicKey = _publicKey;
                        newCustomer.UpdatedAt = DateTime.UtcNow;
                        // Customer and user changes are updated, saved and committed in one
                        // transaction. A failure here is caught below and rolled back as a 500.
                        await _customerRepository.UpdateAsync(newCustomer, default);
                        await _userRepository.UpdateAsync(user, default);
                        await _unitOfWork.SaveChangesAsync();
                        await _unitOfWork.CommitAsync();

                        response.Status = (int)HttpStatusCode.OK;
                        response.Message = "Registered user and logged in successfully!";

                        response.Data = new LoginResponseDto
                        {
                            Token = token,
                            RefreshToken = refreshToken,
                            UserData = loggedInUser,
                        };
                    }

                }
                else
                {
                    // An unverified Google email rolls back and falls through to the shared return
                    // with a 401 response and no tokens.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = (int)HttpStatusCode.Unauthorized;
                    response.Message = "Google account email is not verified!";
                }

                return response;

            }
            catch (InvalidJwtException)
            {
                // Token validation failures end up here after rollback, returning 401 with no
                // token data.
                await _unitOfWork.RollbackAsync();
                _logger.Error("\n\n Invalid Google Sign-In ID token");
                response.Status = (int)HttpStatusCode.Unauthorized;
                response.Message = "Invalid Google Sign-In ID token";
                return response;

            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is reported as 408. Token and RefreshToken are empty strings, and
                // UserData is an empty string rather than an object.
                await _unitOfWork.RollbackAsync();
                _logger.Error($"\n\n User ValidateGoogleSignInIdToken OperationCanceledException");
                response.Status = (int)HttpStatusCode.RequestTimeout;
                response.Message = "Operation timed out";
                response.Data = new LoginResponseDto
                {
                    Token = "",
                    RefreshToken = "",
                    UserData = "",
                };
                return response;

            }
            catch (Exception ex)
            {
                // Any other exception rolls back and returns 500 with the same empty token data.
                // This path logs through the static Serilog Log class instead of the injected
                // _logger.
                await _unitOfWork.RollbackAsync();
                Log.Error("\n\n ValidateGoogleSignInIdToken Exception. " + ex);
                response.Status = (int)HttpStatusCode.InternalServerError;
                response.Message = "Something went wrong! Please login again later";
                response.Data = new LoginResponseDto
                {
                    Token = "",
                    RefreshToken = "",
                    UserData = "",
                };
                return response;

            }
        }



    }
}
