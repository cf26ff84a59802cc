/*
 * Registers a rider account inside one unit-of-work transaction and reports every outcome as a
 * ResponseDto status code. A request may carry a social sign-up payload; for Google or Apple
 * tokens, the name, email and a generated password come from the token's claims, and then the
 * duplicate-email check runs again. The request is mapped into User, Rider, RiderVehicle and
 * Wallet entities. Profile images, ID images and extra documents go to object storage, and
 * everything is saved and committed. Only after the commit does it email a verification link and
 * notify the super admin; failures in those later steps are logged or ignored and leave the
 * committed registration in place.
 */
using AutoMapper;
using Google.Apis.Auth;
using Hangfire.Storage.Monitoring;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        #region Rider Registration

        /// <summary>
        /// Outcomes are 200 on success, 409 for an existing email or an unverified Google email,
        /// 400 for an unverified Apple email or a missing or rejected timezone, the storage status
        /// code when a document upload fails, 408 on cancellation and 500 for anything else. Each
        /// early return rolls back the transaction opened at the start.
        /// </summary>
        public async Task<ResponseDto<string>> RegisterRiderAsync(RiderRegistrationDto registrationDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Begin transaction
                await _unitOfWork.BeginTransactionAsync(cancellationToken);

                // This first lookup uses the email as submitted. For social sign-ups the address
                // is later replaced by the provider's, so the same check is repeated once the
                // token has been read.
                var existingUser = await _userRepository.GetByEmailAsync(registrationDto.Email, cancellationToken);
                if (existingUser != null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }
                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {
                    // The JSON supplies Type and IdToken. Type 1 is handled as a Google ID token
                    // and Type 3 as an Apple token; any other Type leaves the request unchanged. A
                    // JSON "null" literal deserializes to null, so reading Type throws and ends in
                    // the 500 branch.
                    var alternativeSignUp = Newtonsoft.Json.JsonConvert.DeserializeObject<AlternativeSignUp>(registrationDto.AlternativeSignUpJson);
                    // The sign-up type is stored here and read back after mapping, where types 1
                    // and 3 mark the email OTP as already verified.
                    SolvonoInitialData.SolvonoApp.SignupType = alternativeSignUp.Type; 
                    if (alternativeSignUp.Type == 1)
                    {                        
                        var validationSettings = new GoogleJsonWebSignature.ValidationSettings();
                        // GoogleJsonWebSignature.ValidateAsync throws when the token does not
                        // validate. That exception is not handled here, so it reaches the general
                        // catch and becomes a 500 response.
                        var socialMediaUser = await GoogleJsonWebSignature.ValidateAsync(alternativeSignUp?.IdToken, validationSettings);
                        // Only a Google account whose email is marked verified may register;
                        // otherwise the response is 409.
                        if (socialMediaUser.EmailVerified)
                        {
                            var Email = socialMediaUser.Email;
                            var fullname = socialMediaUser.Name ?? "";
                            var picture = socialMediaUser.Picture;
                            if (!string.IsNullOrWhiteSpace(fullname))
                            {
                                // The display name is split on spaces with empty entries removed,
                                // so runs of spaces do not create empty name parts. The word count
                                // picks which name fields are filled. A name with no words leaves
                                // the mapped name fields as they are.
                                var triimedWords = fullname.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);



                                if (triimedWords.Length == 1)
                                {
                                    // With a single word, FirstName and Name are set to it;
                                    // MiddleName and LastName keep whatever the request carried.
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.Name = triimedWords[0];
                                }
                                else if (triimedWords.Length == 2)
                                {
                                    // With two words, the second becomes MiddleName, not LastName.
                                    // For example, "A B" gives FirstName A, MiddleName B and Name
                                    // "A B".
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.MiddleName = triimedWords[1];
                                    registrationDto.Name = triimedWords[0] + " " + triimedWords[1];
                                }
                                else if (triimedWords.Length >= 3)
                                {
                                    // With three or more words, the first and last words are taken
                                    // and everything between is joined into MiddleName. For
                                    // example, "A B C D" gives FirstName A, MiddleName "B C",
                                    // LastName D and Name "A B C D".
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.LastName = triimedWords[triimedWords.Length - 1];
                                    registrationDto.MiddleName = string.Join(" ", triimedWords.Skip(1).Take(triimedWords.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }

                              
                            }
                            // Password and ConfirmPassword get the same generated 8-character
                            // value so they always match. Email is then overwritten with the
                            // Google address, which the second duplicate check and the welcome
                            // email use.
                            var newPass = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = newPass;
                            registrationDto.ConfirmPassword = newPass;
                            registrationDto.Email = Email;
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = 409;
                            response.Message = "This email address is not verified on google account.";
                            return response;
                        }
                    }
                    else if(alternativeSignUp.Type == 3)
                    {
                        var handler = new JwtSecurityTokenHandler();
                        // ReadJwtToken parses the token into its header and claims; the values
                        // below are read directly from its payload.
                        var token = handler.ReadJwtToken(alternativeSignUp?.IdToken);

                        // Extract Apple-specific claims
                        var appleModel = token.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
                        // email_verified counts as verified only when the claim is exactly the
                        // string "true". A missing claim or any other value leads to the 400
                        // response below.
                        var emailVerified = token.Claims.FirstOrDefault(c => c.Type == "email_verified")?.Value == "true";
                        var appleId = token.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;

                        // The Apple name comes from the "name" claim. When that claim is absent
                        // the value is empty, and the request's own name fields stay as submitted.
                        var fullname = token.Claims.FirstOrDefault(c => c.Type == "name")?.Value ?? "";
                        if (!emailVerified)
                        {
                            await _unitOfWork.RollbackAsync();
                            response.Status = 400;
                            response.Message = "Apple email is not verified.";
                            return response;
                        }
                        if (emailVerified)
                        {
                            if (!string.IsNullOrWhiteSpace(fullname))
                            {
                                var triimedWords = fullname.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (triimedWords.Length == 1)
                                {
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.Name = triimedWords[0];
                                }
                                else if (triimedWords.Length == 2)
                                {
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.MiddleName = triimedWords[1];
                                    registrationDto.Name = triimedWords[0] + " " + triimedWords[1];
                                }
                                else if (triimedWords.Length >= 3)
                                {
                                    registrationDto.FirstName = triimedWords[0];
                                    registrationDto.LastName = triimedWords[triimedWords.Length - 1];
                                    registrationDto.MiddleName = string.Join(" ", triimedWords.Skip(1).Take(triimedWords.Length - 2));
                                    registrationDto.Name = registrationDto.FirstName + " " + registrationDto.MiddleName + " " + registrationDto.LastName;
                                }
                            }
                            // As in the Google branch, both password fields get one generated
                            // 8-character value. Email comes from the "email" claim, which is null
                            // when the claim is absent.
                            var newPass = _passwordconfig.GenerateRandomPassword(8);
                            registrationDto.Password = newPass;
                            registrationDto.ConfirmPassword = newPass;
                            registrationDto.Email = appleModel;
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


                // This repeat check catches a provider email that belongs to an existing account,
                // even when the submitted email was different or empty.
                existingUser = await _userRepository.GetByEmailAsync(registrationDto.Email, cancellationToken);
                if (existingUser != null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }

                // Map the DTO to a User entity
                var newUser = _mapper.Map<Solvono.DataObject.Entities.User>(registrationDto);
                
                // Every account created here gets the rider role, the mobile platform and Pending
                // status.
                newUser.RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key;
                newUser.RegistrationPlatform = GlobalEnums.RegistrationPlatform.Mobile;
                newUser.Status = GlobalEnums.UserStatus.Pending;

                if (!string.IsNullOrEmpty(registrationDto.AlternativeSignUpJson))
                {
                    // The provider has already confirmed the address for types 1 and 3, so the
                    // email OTP step is marked done for those accounts.
                    if (SolvonoInitialData.SolvonoApp.SignupType == 1 || SolvonoInitialData.SolvonoApp.SignupType == 3)
                    {
                       newUser.Is_EmailOtpVerified = true;
                    }
                }
                newUser.Send_Email = true;
                newUser.Send_SMS = true;
                newUser.Send_Push = true;
                // The SolvonoNumber is fetched from the repository before anything is saved,
                // inside the open transaction.
                newUser.SolvonoNumber = await _userRepository.GetSolvonoNumber(cancellationToken);

                #region "Users Timezone"

                // A timezone is required and must pass CheckAvailability. If it is empty or
                // rejected, the transaction is rolled back and the response is 400 before any
                // upload or insert happens.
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
                // Biography is changed from null to an empty string before the Rider mapping, so
                // the Rider entity receives "" rather than null.
                registrationDto.Biography = registrationDto.Biography == null ? "": registrationDto.Biography;

                #endregion
                // Map the DTO to a Rider entity
                var newRider = _mapper.Map<Solvono.DataObject.Entities.Rider>(registrationDto);
                // Both the Rider link and the Wallet link copy newUser.Id as it stands before
                // AddUserRiderVehicleAsync is called.
                newRider.UserId = newUser.Id;
                newRider.IsAvailable = true;

                var riderWallet = new Wallet();
                riderWallet.UserId = newUser.Id;
                if (registrationDto.Image != null)
                {
                    var image = registrationDto.Image;
                    var imageFilesPath = _config["FilePaths:RiderImagesPath"];
                    // The path is the configured folder, a slash, the current UTC tick count and
                    // the file name, with no separator between the last two. For example, folder
                    // "riders", ticks 1234 and file "face.jpg" give "riders/1234face.jpg".
                    var uploadPath = imageFilesPath + "/" + DateTime.UtcNow.Ticks + image.FileName;
                    var uploadPic = await _objectStorageService.CreateObject(uploadPath, image);
                    // When the profile-image upload returns anything but 200, Image keeps its
                    // mapped value and registration continues. The Front and Back uploads below
                    // behave the same way, unlike document uploads, which abort.
                    if (uploadPic.statusCode == 200)
                    {
                        newRider.Image = uploadPath;
                    }
                }
                else
                {
                    newRider.Image = "";
                }
                if (registrationDto.Front != null)
                {
                    var image = registrationDto.Front;
                    var imageFilesPath = _config["FilePaths:RiderImagesPath"];
                    var uploadPath = imageFilesPath + "/" + DateTime.UtcNow.Ticks + image.FileName;
                    var uploadPic = await _objectStorageService.CreateObject(uploadPath, image);
                    if (uploadPic.statusCode == 200)
                    {
                        newRider.Front = uploadPath;
                    }
                }
                else
                {
                    newRider.Front = "";
                }
                if (registrationDto.Back != null)
                {
                    var image = registrationDto.Back;
                    var imageFilesPath = _config["FilePaths:RiderImagesPath"];
                    var uploadPath = imageFilesPath + "/" + DateTime.UtcNow.Ticks + image.FileName;
                    var uploadPic = await _objectStorageService.CreateObject(uploadPath, image);
                    if (uploadPic.statusCode == 200)
                    {
                        newRider.Back = uploadPath;
                    }
                }
                else
                {
                    newRider.Back = "";
                }
                var newRiderVehicle = _mapper.Map<Solvono.DataObject.Entities.RiderVehicle>(registrationDto);
                // The numeric VehicalType from the request is cast straight to the enum. The cast
                // does not reject numbers outside the defined members.
                newRiderVehicle.VehicalType = (GlobalEnums.VehicalType)registrationDto.VehicalType;
                newRiderVehicle.RiderId = newRider.Id;

                #region "Save to Database"
                // The user, rider, vehicle and wallet are added together. They are persisted by
                // the SaveChangesAsync call after the documents are added.
                await _userRepository.AddUserRiderVehicleAsync(newUser, newRider, newRiderVehicle, riderWallet, cancellationToken);

                List<RiderDocuments> newDocuments = new List<RiderDocuments>();
                // Save documents
                if (registrationDto.NewDocuments != null && registrationDto.NewDocuments.Any())
                {
                    var documents = registrationDto.NewDocuments;
                    // Documents are uploaded one at a time in list order. The first upload that
                    // returns a status other than 200 rolls back the transaction and returns that
                    // status and message, so no document rows are saved for this request.
                    for (int i = 0; i < documents.Count; i++)
                    {
                        var document = documents[i];
                        var riderDocument = new RiderDocuments
                        {
                            RiderId = newRider.Id,
                            Title = document.FileName
                        };                        
                        var dcoumentImageFilesPath = _config["FilePaths:RiderDocumentsImagesPath"];
                        string uploadDocumentPath = dcoumentImageFilesPath + "/" + DateTime.UtcNow.Ticks + document.FileName;
                        var uploadPic = await _objectStorageService.CreateObject(uploadDocumentPath, document);
                        if (uploadPic.statusCode == 200)
                        {
                            riderDocument.Image = uploadDocumentPath;
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                        newDocuments.Add(riderDocument);
                    }
                }
                // This call runs even when the list is empty, for example when no documents were
                // sent.
                await _userRepository.AddUserRiderDocumentsAsync(newDocuments, cancellationToken);

                // Changes are saved and then the transaction is committed. Everything after this
                // point runs on an already committed registration.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // Commit transaction
                await _unitOfWork.CommitAsync(cancellationToken);

                #endregion

                #region send welcome email to user
                try
                {
                    // The token is generated with CancellationToken.None, so cancelling the
                    // request does not interrupt token generation. The token is placed in the
                    // query string of the verification link.
                    var token = await _jwtToken.GenerateToken(newUser, CancellationToken.None);
                    // The link is built as the admin base URL from the repository, followed by
                    // "/auth/verify-account?token=" and the token.
                    var verificationLink = await _userRepository.GetSolvonoAdminBaseUrlAsync(cancellationToken) + "/auth/verify-account?token=" + token;
                    string roleName = "Rider";
                    var subject = "Welcome to Solvono!";
                    var body = $@"
                        <html>
                            <body>
                                <p>Hello {registrationDto.Name},</p>
                                <p>Welcome to Solvono! You're registered as our {roleName}. We're excited to have you on board! First, you need to confirm your account. Press the button below.</p>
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
                    // A failed or throwing send is only logged. The rider stays registered, and
                    // the response still reports success.
                    var isSend = await SendWelcomeEmailAsync(registrationDto.Email, subject, body, cancellationToken);
                    if (isSend == false)
                    {
                        _logger.Error("Failed to send welcome email to {Email}", registrationDto.Email);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "exception on send welcome email to {Email}", registrationDto.Email);
                }
                #endregion"

                #region "Notifications for admin to verify"
                // PushSendingOff stays the recorded status when the super admin's details cannot
                // be found.
                GlobalEnums.NotificationPushStatus notificationPushStatus = GlobalEnums.NotificationPushStatus.PushSendingOff;

                // The admin notification goes only to the super admin account, looked up by its
                // fixed key. If that account is missing, no push or notification record is
                // created.
                var User = await _userRepository.GetById(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                if (User != null)
                {
                    UserDetail userDetail = await _userRepository.GetUserDetailsByIdAsync(User.Id, cancellationToken);
                        if (userDetail != null)
                        {
                        // The order of checks matters here. A disabled Send_Push wins first, then
                        // a missing device token, and only after that is a push attempted.
                        if (!User.Send_Push)
                        {
                            notificationPushStatus = GlobalEnums.NotificationPushStatus.PushSendingOff;
                        }
                            else if (string.IsNullOrEmpty(userDetail.DeviceToken) || userDetail.DeviceToken.Length <= 10)
                            {
                                // A device token of 10 characters or fewer is treated the same as
                                // a missing one.
                                notificationPushStatus = GlobalEnums.NotificationPushStatus.NoDeviceTokenFound;
                            }
                            else
                            {
                                try
                                {
                                    // Construct notification payload
                                    var (notificationTitle, notificationData) = NotificationHelper.GetRiderRegistrationNotification(registrationDto.Name);
                                    // A failed push is caught and recorded as PushSendingFailed
                                    // with a warning log, so it never reaches the outer handlers.
                                    await _firebaseNotificationService.SendNotificationAsync(userDetail.DeviceToken, "RiderRegistration", notificationTitle, notificationData, cancellationToken);
                                    notificationPushStatus = GlobalEnums.NotificationPushStatus.PushSendingSuccess;
                                }
                                catch (Exception ex)
                                {
                                    notificationPushStatus = GlobalEnums.NotificationPushStatus.PushSendingFailed;
                                    _logger.Warning(ex, $"App Log In: RiderNotficattion: Send notification failed to this Device Token: {userDetail.DeviceToken}");

                                }
                            }
                        }
                    
                    // The notification record stores the push outcome and references the new
                    // rider's Id. Its SaveChangesAsync runs after the commit, and any exception in
                    // this block is caught and discarded.
                    try
                    {
                        //save notifications to db
                        AdminNotification newAdminNotification = new AdminNotification();
                        NotifierDto notification = NotificationConstants.AdminFirebaseNotification.RiderRegistrationRequest(registrationDto.Name);
                        newAdminNotification.UserId = User.Id;
                        newAdminNotification.Type = notification.Type;
                        newAdminNotification.Title = notification.Title;
                        newAdminNotification.Details = notification.Details;
                        newAdminNotification.Push = notificationPushStatus;
                        newAdminNotification.CreatedAt = DateTime.UtcNow;
                        newAdminNotification.ReferenceId = newRider.Id;
                        await _userRepository.AddAdminNotificationsAsync(newAdminNotification, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                    }
                    catch(Exception ex)
                    {

                    }
                }
                #endregion  "Notifications for admin to verify"
                // The success status is set only when every step up to the commit has completed;
                // the email and notification steps cannot change it.
                response.Status = 200;
                response.Message = "You have been successfully registered as a Rider! Please verify your email by clicking the link sent to your email.";
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation observed anywhere in the try block, including while uploading, is
                // reported as 408 after a rollback.
                _logger.Error("Operation was canceled during rider registration.");
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during rider registration.");
                // Any other exception is logged, the transaction is rolled back, and the response
                // is 500 with the exception message appended.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            // Every path that does not return early ends here, so the response's status and
            // message reflect the last branch that set them.
            return response;
        }
        #endregion
    }
}
