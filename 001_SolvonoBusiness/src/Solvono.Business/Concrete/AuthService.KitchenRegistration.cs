/*
 * Registers a kitchen account inside one unit-of-work transaction: it rejects duplicate emails,
 * can fill identity fields from a Google or Apple sign-in token, maps the DTO to a pending User
 * and a Kitchen, validates timezone and timing JSON, uploads cover, gallery and document files to
 * object storage, then saves user, kitchen and a zero-balance wallet and commits. Validation
 * failures roll back and return a status code and message. After the commit it emails a
 * verification link and notifies the super admin; failures there are logged or ignored. The signup
 * type passes through static SolvonoInitialData.SolvonoApp between the token step and the OTP
 * flag.
 */
using System;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Serilog;
using System.Net.Mail;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Google.Apis.Auth;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Google.Apis.Auth.OAuth2;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Returns a ResponseDto whose Status is 200 on success, 409 for an existing email or an
        /// unverified Google email, 400 for bad input or an unverified Apple email, the storage
        /// service's code for a failed gallery or document upload, 408 on cancellation and 500 on
        /// any other exception; only Status and Message are set, never the payload.
        /// </summary>
        public async Task<ResponseDto<string>> RegisterKitchenAsync(KitchenRegistrationDto registrationDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // The transaction opened here must be closed on every exit: each early return
                // below calls RollbackAsync, and the success path commits once the user, kitchen
                // and wallet are saved.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                // Check if user already exists
                var userExists = await _userRepository.GetByEmailAsync(registrationDto.Email, cancellationToken);
                // This first duplicate check uses the email typed into the form; for token
                // sign-ups the email is replaced later, so it is checked again after the token
                // step.
                if (userExists != null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }

                // A non-empty AlternativeSignUpJson marks a social sign-up, where the IdToken
                // rather than the form supplies the email and name parts.
                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {

                    // The Type read here is also copied into the static
                    // SolvonoInitialData.SolvonoApp.SignupType, which is read again further down
                    // to decide Is_EmailOtpVerified.
                    var alternativesignupObj = JsonConvert.DeserializeObject<AlternativeSignUp>(registrationDto.AlternativeSignUpJson);
                    // Validate Google token and map to RegistrationDto
                    SolvonoInitialData.SolvonoApp.SignupType = alternativesignupObj.Type;

                    if (alternativesignupObj.Type == (int)SignupType.GoogleLogin)
                    {
                        var validationSettings = new GoogleJsonWebSignature.ValidationSettings();
                        // ValidateAsync checks the Google token with default settings and throws
                        // on an invalid token; that exception is not handled locally and ends in
                        // the outer catch as a 500 response.
                        var payload = await GoogleJsonWebSignature.ValidateAsync(alternativesignupObj?.IdToken, validationSettings);

                        // Only an email that Google reports as verified is accepted; otherwise the
                        // call rolls back and returns 409 before anything is created.
                        if (payload.EmailVerified)
                        {
                            var email = payload.Email;
                            var fullName = payload.Name ?? "";
                            var pictureUrl = payload.Picture;

                            // Parse full name
                            if (!string.IsNullOrWhiteSpace(fullName))
                            {
                                // Splitting drops empty entries, so extra spaces do not add parts.
                                // One part fills FirstName and Name; two parts fill FirstName and
                                // MiddleName and leave LastName as it was; three or more put the
                                // first part in FirstName, the last in LastName and the rest in
                                // MiddleName, e.g. "X Y Z W" gives FirstName X, MiddleName "Y Z",
                                // LastName W and Name "X Y Z W".
                                var nameParts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (nameParts.Length == 1)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.Name = nameParts[0];
                                }
                                else if (nameParts.Length == 2)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.MiddleName = nameParts[1];
                                    registrationDto.Name = nameParts[0] + " " + nameParts[1];
                                }
                                else if (nameParts.Length >= 3)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.LastName = nameParts[^1];
                                    registrationDto.MiddleName = string.Join(" ", nameParts.Skip(1).Take(nameParts.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }
                            }

                            // An eight-character random password is set as both Password and
                            // ConfirmPassword, so the mapped user gets a password even though the
                            // form did not supply one.
                            var genratedpassword = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = genratedpassword;
                            registrationDto.ConfirmPassword = genratedpassword;

                            // The token's email overwrites the form email, which is why the
                            // duplicate check is repeated after this block.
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
                    else if (alternativesignupObj.Type == (int)SignupType.AppleSignin)
                    {
                        // Decode Apple JWT
                        var handler = new JwtSecurityTokenHandler();
                        // ReadJwtToken parses the Apple token into its claims; the email,
                        // verification flag, subject and name are then taken from those claims by
                        // type.
                        var token = handler.ReadJwtToken(alternativesignupObj?.IdToken);

                        // Extract claims from Apple token
                        var email = token.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
                        // Only the exact claim value "true" counts as verified; a missing claim or
                        // any other value makes emailVerified false.
                        var emailVerified = token.Claims.FirstOrDefault(c => c.Type == "email_verified")?.Value == "true";
                        var sub = token.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
                        var fullName = token.Claims.FirstOrDefault(c => c.Type == "name")?.Value ?? "";
                        // An unverified Apple email rolls back and returns 400, whereas the Google
                        // branch uses 409 for the same situation.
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
                                var nameParts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (nameParts.Length == 1)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.Name = nameParts[0];
                                }
                                else if (nameParts.Length == 2)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.MiddleName = nameParts[1];
                                    registrationDto.Name = nameParts[0] + " " + nameParts[1];
                                }
                                else if (nameParts.Length >= 3)
                                {
                                    registrationDto.FirstName = nameParts[0];
                                    registrationDto.LastName = nameParts[^1];
                                    registrationDto.MiddleName = string.Join(" ", nameParts.Skip(1).Take(nameParts.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }
                            }

                            // Same password generation as the Google branch; if the token has no
                            // email claim, Email becomes null here.
                            var genratedpassword = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = genratedpassword;
                            registrationDto.ConfirmPassword = genratedpassword;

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

                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {
                    // Repeats the duplicate check with the email taken from the token, since it
                    // can differ from the form email checked at the start.
                    var tokenUserExists = await _userRepository.GetByEmailAsync(registrationDto.Email, cancellationToken);
                    if (tokenUserExists != null)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 409;
                        response.Message = "User already exists.";
                        return response;
                    }
                }

                // The mapper builds the User from the DTO, and the fields set next override mapped
                // values with the kitchen role, the App platform and Pending status.
                var newUser = _mapper.Map<Solvono.DataObject.Entities.User>(registrationDto);
                newUser.RoleId = SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key;
                newUser.RegistrationPlatform = RegistrationPlatform.App;
                // The user's Name comes from OwnerName, while registrationDto.Name, which token
                // parsing may have set, is still used later for the welcome email greeting and the
                // admin notification.
                newUser.Name = registrationDto.OwnerName;
                newUser.Status = UserStatus.Pending;

                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {
                    // Reads the signup type stored in shared static state at the token step;
                    // Google and Apple sign-ups skip email OTP because the provider already
                    // reported the email as verified.
                    if (SolvonoInitialData.SolvonoApp.SignupType == (int)SignupType.GoogleLogin || SolvonoInitialData.SolvonoApp.SignupType == (int)SignupType.AppleSignin)
                    {
                        newUser.Is_EmailOtpVerified = true;   // bec email already verifeid from sdk
                    }
                }
                // All three notification channels start enabled for a new kitchen user.
                newUser.Send_Email = true;
                newUser.Send_SMS = true;
                newUser.Send_Push = true;
                newUser.SolvonoNumber = await _userRepository.GetSolvonoNumber(cancellationToken);
                // The Kitchen is mapped from the same DTO and linked to newUser.Id; its own Id is
                // generated here so timings, images and documents can reference it before anything
                // is saved.
                var newKitchen = _mapper.Map<Kitchen>(registrationDto);
                newKitchen.UserId = newUser.Id;
                newKitchen.Id = Guid.NewGuid();

                // usetimezone first holds the requested timezone; later it is reused to hold each
                // storage object key.
                string usetimezone;
                // Validate timezone
                if (!string.IsNullOrEmpty(registrationDto.TimeZone))
                {
                    usetimezone = registrationDto.TimeZone;

                    // The timezone must pass CheckAvailability and is stored on the user before
                    // the timings step, because specific dates there are converted with it; an
                    // invalid value is logged and returns 400.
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
                    // A missing timezone is rejected with 400.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Please provide your timezone!";
                    return response;
                }

                // Handle Kitchen Timings
                if (!string.IsNullOrEmpty(registrationDto.Kitchen_Timings))
                {
                    // A JsonException only sets jsoninvalid, so the rollback and 400 response run
                    // after the inner try; any other exception here is not caught by this handler
                    // and reaches the outer catch.
                    int jsoninvalid = 0;
                    try
                    {
                        var jsonTimings = JsonConvert.DeserializeObject<KitchenTimingWrapper>(registrationDto.Kitchen_Timings);

                        // An empty Timings list is accepted and leaves KitchenTimings untouched.
                        if (jsonTimings.Timings.Count() > 0)
                        {
                            newKitchen.KitchenTimings = _mapper.Map<List<KitchenTiming>>(jsonTimings.Timings)
                                .Select(t =>
                                {
                                    if (t.SpecificDate.HasValue)
                                    {
                                        // Only entries with a SpecificDate are shifted from the
                                        // user's local time to UTC using the timezone validated
                                        // above; every timing is tied to the new kitchen's Id, and
                                        // ToList runs the projection immediately inside the try.
                                        t.SpecificDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(newUser.TimeZone, t.SpecificDate.Value);
                                    }
                                    t.KitchenId = newKitchen.Id;
                                    return t;
                                })
                                .ToList();

                        }
                    }
                    catch (JsonException)
                    {
                        jsoninvalid = 1;
                    }

                    if (jsoninvalid == 1)
                    {

                        await _unitOfWork.RollbackAsync(cancellationToken);
                        _logger.Error("Invalid kitchen timings JSON in RegisterKitchenAsync");
                        response.Status = 400;
                        response.Message = "Invalid kitchen timings JSON.";
                        return response;
                    }


                }
                else
                {
                    // A missing timings string is rejected with 400.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Kitchen timings are required.";
                    return response;
                }

                if (registrationDto.Image != null)
                {
                    var image = registrationDto.Image;
                    var KichenImagePath = _config["FilePaths:KitchenImagesPath"];
                    // Object keys are the configured folder, a slash, the current UTC tick count
                    // and the original file name with no separator, e.g. folder "k", ticks
                    // 638000000000000000 and file "a.png" give "k/638000000000000000a.png".
                    usetimezone = KichenImagePath + "/" + DateTime.UtcNow.Ticks.ToString() + image.FileName;
                    var uploadPic = await _objectStorageService.CreateObject(usetimezone, image);
                    // A failed cover upload does not stop registration: Image is simply not
                    // assigned here, unlike gallery and document uploads, which abort.
                    if (uploadPic.statusCode == 200) { newKitchen.Image = usetimezone; }
                }
                else
                {
                    // Without a cover image the kitchen's Image is stored as an empty string.
                    newKitchen.Image = "";
                }

                // Gallery images upload one at a time; the first upload that does not return 200
                // rolls back the transaction and returns the storage service's own status code and
                // message.
                if (registrationDto.Kitchen_Images != null && registrationDto.Kitchen_Images.Count() > 0)
                {
                    var newkitchenImages = new List<KitchenImage>();

                    var images = registrationDto.Kitchen_Images;
                    for (int i = 0; i < images.Count(); i++)
                    {
                        var postkitchenImage = new KitchenImage();
                        postkitchenImage.KitchenId = newKitchen.Id;
                        var image = images[i];
                        var KichenImagePath = _config["FilePaths:KitchenImagesPath"];

                        usetimezone = KichenImagePath + "/" + DateTime.UtcNow.Ticks.ToString() + image.FileName;
                        var uploadPic = await _objectStorageService.CreateObject(usetimezone, image);

                        if (uploadPic.statusCode == 200)
                        {
                            postkitchenImage.Path = usetimezone;
                            newkitchenImages.Add(postkitchenImage);
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }

                    }

                    // The list is assigned only after every upload succeeded, so it contains
                    // exactly one entry per submitted image.
                    newKitchen.KitchenImages = newkitchenImages;
                }

                if (registrationDto.Other_Documnets != null && registrationDto.Other_Documnets.Count() > 0)
                {



                    var newkitchenDocuments = new List<KitchenDocuments>();

                    var images = registrationDto.Other_Documnets;
                    for (int i = 0; i < images.Count(); i++)
                    {
                        var postkitchenDocument = new KitchenDocuments();
                        postkitchenDocument.KitchenId = newKitchen.Id;
                        var image = images[i];
                        // Documents use the FilePaths:KitchenDoumentsPath folder but otherwise
                        // follow the same key format and the same abort-on-first-failure rule as
                        // gallery images.
                        var KichenImagePath = _config["FilePaths:KitchenDoumentsPath"];

                        usetimezone = KichenImagePath + "/" + DateTime.UtcNow.Ticks.ToString() + image.FileName;
                        var uploadPic = await _objectStorageService.CreateObject(usetimezone, image);

                        if (uploadPic.statusCode == 200)
                        {
                            postkitchenDocument.Path = usetimezone;
                            newkitchenDocuments.Add(postkitchenDocument);
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }

                    }

                    newKitchen.KitchenDocuments = newkitchenDocuments;
                }

                // A null biography is stored as an empty string.
                if (registrationDto.Biography == null)
                {
                    newKitchen.Biography = "";
                }

                // The user and the kitchen, with the timings, images and documents set on it, are
                // added and saved first, so the wallet insert that follows refers to a user that
                // has already been saved.
                await _userRepository.AddUserKitchenAsync(newUser, newKitchen, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                var newWallet = new Wallet
                {
                    UserId = newUser.Id,
                    Balance = decimal.Zero,
                    IsActive = true,
                };
                await _userRepository.AddKitchenWalletAsync(newWallet, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // The commit happens before the email and notifications, so their failures cannot
                // undo the registration.
                await _unitOfWork.CommitAsync(cancellationToken);


                try
                {
                    var verificationToken = await _jwtToken.GenerateToken(newUser, default);
                    string temptoken = verificationToken;
                    // The verification link is the admin base URL plus /auth/verify-account, with
                    // a JWT generated for the new user as the token query value.
                    string loginActivationLink = await _userRepository.GetSolvonoAdminBaseUrlAsync(cancellationToken) + "/auth/verify-account?token=" + temptoken;

                    string kitchenStr = "Kitchen";
                    string subject = "Welcome to Solvono!";
                    string body = $@"
                        <html>
                            <body>
                                <p>Hello {registrationDto.Name},</p>
                                <p>Welcome to Solvono! You're registered as our {kitchenStr}. We're excited to have you on board! First, you need to confirm your account. Press the button below.</p>
                                <p>
                                    <a href='{loginActivationLink}' style='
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

                    // A false return, or an exception while building or sending the email, is only
                    // logged; the response still reports success.
                    if (!await SendWelcomeEmailAsync(registrationDto.Email, subject, body, cancellationToken))
                    {
                        _logger.Error("Failed to send welcome email to {Email}", registrationDto.Email);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on send welcome email to {Email}", registrationDto.Email);
                }




                var adminRoleId = SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key;
                var adminId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key;

                // The super admin is loaded by the fixed key from SolvonoInitialData; if that user
                // is not found, neither a push nor an admin notification is created.
                var User = await _userRepository.GetById(adminId, cancellationToken);
                // Push status defaults to General_Notifications_Off, which is also what gets
                // recorded when the admin has no detail record.
                NotificationPushStatus notificationPushStatus = NotificationPushStatus.General_Notifications_Off;
                if (User is not null)
                {
                    var userDetail = await _userRepository.GetUserDetailsByIdAsync(User.Id, cancellationToken);
                    if (userDetail is not null)
                    {
                        if (!User.Send_Push)
                        {
                            notificationPushStatus = NotificationPushStatus.General_Notifications_Off;
                        }
                        else
                        {
                            // A missing device token, or one of 10 characters or fewer, is treated
                            // as absent and recorded as No_Device_Token without calling Firebase.
                            if (string.IsNullOrEmpty(userDetail.DeviceToken) || userDetail.DeviceToken.Length <= 10)
                            {
                                notificationPushStatus = NotificationPushStatus.No_Device_Token;
                            }
                            else
                            {
                                try
                                {
                                    var (title, data) = NotificationHelper.GetKitchenRegistrationNotification(registrationDto.Name);
                                    await _firebaseNotificationService.SendNotificationAsync(
                                        userDetail.DeviceToken!,
                                        "KitchenRegistration",
                                        title,
                                        data,
                                        cancellationToken
                                    );
                                    notificationPushStatus = NotificationPushStatus.Successful;
                                }
                                catch (Exception ex)
                                {
                                    // A send failure is logged as a warning and recorded as
                                    // Failed; it never aborts the registration.
                                    notificationPushStatus = NotificationPushStatus.Failed;
                                    _logger.Warning(ex, "App Log In: KitchenNotficattion: Send notification failed to this  DeviceToken: " + userDetail.DeviceToken);
                                }
                            }
                        }
                    }

                    try
                    {
                        // The AdminNotification row records the push outcome and points at the new
                        // kitchen's Id; it is saved after the commit, and any exception while
                        // building or saving it is ignored.
                        var notifObj = NotificationConstants.AdminFirebaseNotification.KitchenRegistration(registrationDto.Name);
                        // Create admin notification
                        var notificationEntity = new AdminNotification
                        {
                            UserId = User.Id,
                            Type = notifObj.Type,
                            Title = notifObj.Title,
                            Details = notifObj.Details,
                            Push = notificationPushStatus,
                            CreatedAt = DateTime.UtcNow,
                            ReferenceId = newKitchen.Id
                        };
                        await _userRepository.AddAdminNotificationsAsync(notificationEntity, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                    }
                    catch (Exception)
                    {
                    }
                }
                // 200 is returned whenever the registration was committed, regardless of the email
                // and notification results.
                response.Status = 200;
                response.Message = "You have been successfully registered as a Kitchen! Please verify your email by clicking the link sent to your email.";
            }
            catch (OperationCanceledException)
            {
                // Cancellation at any awaited step before the final return lands here and is
                // reported as 408.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during kitchen registration.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other exception, including an invalid Google token or a failed save, is
                // logged and returns 500 with the exception message appended to the response text.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during kitchen registration.");
                response.Status = 500;
                response.Message = "An unexpected error occurred."+ex.Message;
            }

            return response;
        }
    }
}
