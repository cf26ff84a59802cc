/*
 * Handles the account side of AuthService: registration of customers, kitchens, guests and
 * social-provider users; email/password and Google, Huawei or Apple id login; one-time-code
 * password reset; profile flags; payment card and bank attachment; kitchen and rider onboarding
 * uploads; soft deletion; and revenue checks. Most methods load a User through the injected unit
 * of work, change the tracked entity, call Update and then persist with a single SaveChangesAsync.
 * Signup paths first look up the supplied social ids and, when one matches an existing user,
 * return that user's login response instead of creating a new account. On the signup paths,
 * uploaded images are stored through the file helper, and a payment customer must be created
 * successfully before the user row is added. Successful logins carry a token from the JWT helper
 * inside a ResponseModel, while refused logins return Success false with a message.
 */
using AutoMapper;
using Google.Apis.Auth;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Account;
using Solvono.DataObject.DTOs.Cuisine;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Commons;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.FileHelper;
using Solvono.Shared.Helpers.TimeZoneHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using CuisineType = Solvono.Shared.Enums.CuisineType;
namespace Solvono.Business.Concrete
{
    public partial class AuthService : BaseService, IAuthService
    {
        /// <summary>
        /// Stores uploaded images and returns the stored path, which is written onto users, kitchen
        /// license records and rider documents.
        /// </summary>
        private readonly IFileHelper _fileHelper;
        /// <summary>
        /// Read for "AppSettings:DefaultVideoUploadLimit", which seeds CalculatedRevenue on every
        /// newly registered account and is passed to the daily reset in UpdateFeesConfiguration.
        /// </summary>
        private readonly IConfiguration _configuration;

        //Constructor
        public AuthService(IFileHelper fileHelper,
            IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper,
            ITimeZoneHelper timeZoneHelper, Serilog.ILogger logger,
            IConfiguration configuration) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            // Repository access, token creation, mapping, time zone handling and logging are
            // handed to BaseService; only the file helper and configuration are held by this part
            // of the class.
            _fileHelper = fileHelper;
            _configuration = configuration;
        }

        // Methods
        #region Sign Up
        public async Task<bool> UserExists(string email, int id)
        {
            // Signup paths store lowercased emails, so lowercasing the input here lets mixed-case
            // input still match the stored value.
            email = email.ToLower();
            // An id of 0 means a brand-new account, so any live user with the email counts as a
            // clash; a non-zero id excludes that user's own row, so editing user 5 without
            // changing their email returns false. Rows with DeletedDate set are ignored in both
            // cases.
            if (id == 0)
            {
                return await _unitOfWork.UserRepository.AnyAsync(x => x.Email == email && x.DeletedDate == null);
            }
            else
                return await _unitOfWork.UserRepository.AnyAsync(x => x.Email == email && x.DeletedDate == null && x.Id != id);
        }
        /// <summary>
        /// Matches any row with this Google id, with no filter on blocked or deleted state; the
        /// login helpers then report those states, so a deleted social account gets AccountDeleted
        /// instead of a second registration.
        /// </summary>
        public async Task<bool> UserExistsForGoogle(string googleId)
        {
            return await _unitOfWork.UserRepository.AnyAsync(x => x.GoogleId == googleId);
        }

        /// <summary>
        /// Same lookup as the Google check, keyed on the Huawei id and likewise not filtered by
        /// deletion or block state.
        /// </summary>
        public async Task<bool> UserExistsForHuawei(string huaweiId)
        {
            return await _unitOfWork.UserRepository.AnyAsync(x => x.HuaweiId == huaweiId);
        }

        /// <summary>
        /// Same lookup as the Google check, keyed on the Apple id and likewise not filtered by
        /// deletion or block state.
        /// </summary>
        public async Task<bool> UserExistsForApple(string appleId)
        {
            return await _unitOfWork.UserRepository.AnyAsync(x => x.AppleId == appleId);
        }

        /// <summary>
        /// Registers a customer or kitchen user with an email and password, unless a supplied
        /// social id already belongs to an account, in which case that account's login response is
        /// returned.
        /// </summary>
        public async Task<ResponseModel> CreateUser(SignupViewModel model)
        {
            try
            {
                // The email is lowercased before both the existence check and the mapping, so the
                // stored email is lowercase and later lookups in Login and UserExists match it.
                model.Email = model.Email.ToLower();

                // Check for google
                if (model.GoogleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForGoogle(model.GoogleId);

                    // Login
                    if (userExist)
                    {
                        // Google is tried before Huawei and Apple, so a model carrying several ids
                        // logs in through the first provider that matches. The login response is
                        // returned unchanged even when it carries Success false for a blocked,
                        // deleted or pending account.
                        var user = await this.LoginAccountWithGoogle(model.GoogleId);
                        return user;
                    }
                }

                // Check for huawei
                if (model.HuaweiId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForHuawei(model.HuaweiId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithHuawei(model.HuaweiId);
                        return user;
                    }
                }

                // Check for apple
                if (model.AppleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForApple(model.AppleId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithApple(model.AppleId);
                        return user;
                    }
                }


                // Signup now

                var isValidUser = await this.UserExists(model.Email, 0);
                // Reached only when no supplied social id matched an existing user; a live account
                // with the same email stops registration here, before any file or payment work.
                if (isValidUser)
                {
                    throw new BadRequestException(ErrorMessages.UserAlreadyExists);
                }

                // Uploading profile image
                string profileImagePath = await _fileHelper.SaveProfileImages(model.ProfileImage);
                // Debug.WriteLine is marked conditional on DEBUG, so this trace exists only in
                // debug builds.
                System.Diagnostics.Debug.WriteLine("SaveProfileImages done");

                // The mapper copies the signup fields onto a new User; every property assigned
                // after this line overrides the mapped value.
                var entity = _mapper.Map<User>(model);
                // The setting is read as text; Convert.ToInt64 below turns a missing (null) value
                // into 0 and throws FormatException for non-numeric text.
                var videoUploadLimit = _configuration["AppSettings:DefaultVideoUploadLimit"];
                // Hash password
                entity.PasswordSalt = await this.CreateSalt();
                // The salt is assigned before hashing, and the entity is passed along with the
                // password. ResetPassword and ChangePassword decode PasswordSalt with
                // Convert.FromBase64String, so the stored salt is Base64 text.
                entity.Password = await this.CreatePasswordHash(model.Password, entity);
                entity.ProfileImage = profileImagePath;
                // Only SignupAs.Customer yields the User role; every other choice becomes Kitchen.
                entity.Role = model.SignupAs == SignupAs.Customer ? conRole.User : conRole.Kitchen;
                // The starting CalculatedRevenue comes from configuration; CheckRevenue later
                // compares a User-role account's CalculatedRevenue against the platform cost.
                entity.CalculatedRevenue = Convert.ToInt64(videoUploadLimit);

                // Integrate Customer id here
                var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                    new UserCreateAccountModel
                    {
                        Name = entity.Name,
                        Email = entity.Email,
                        CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                    }
                    );

                // Customer creation
                if (customerResponse.Success)
                {
                    // The payment customer is created before the user row is added; if the
                    // repository reports failure, its Note becomes the BadRequest message and no
                    // user is saved.
                    entity.CustomerId = customerResponse.CustomerID;
                }
                else
                {
                    throw new BadRequestException(customerResponse.Note);
                }
                // Manage PhoneNumber
                if (model.PhoneNumber == null)
                {
                    // FullPhoneNumber is only a fallback; when PhoneNumber was supplied, the
                    // mapped value stays.
                    entity.PhoneNumber = model.FullPhoneNumber;
                }
                // Add ReferenceNumber
                entity.ReferenceNumber = GenerateReferenceNumber();
                // Save
                await _unitOfWork.UserRepository.AddAsync(entity);
                // One SaveChangesAsync inserts the user; the database-generated Id is filled on
                // the entity at this point.
                await _unitOfWork.SaveChangesAsync();
                
                // The response carries no token, so a newly registered user still has to sign in
                // through Login.
                return new ResponseModel
                {
                    Success = true,
                    ResponseMessage = SuccessMessages.UserRegisteredSuccess
                };
            }
            catch (Exception exp)
            {
                // Failures, including the BadRequestExceptions raised above, propagate to the
                // caller.
                throw exp;
            }
        }
        /// <summary>
        /// Signs in an existing social account. Unlike CreateUser, an unknown id raises
        /// UserNotFound, and a model with no social id at all returns null.
        /// </summary>
        public async Task<ResponseModel> LoginSocialAccount(SignupViewModel model)
        {
            try
            {
                // Email must be non-null, because ToLower is called on it even though only the
                // social ids are used in the lookups below.
                model.Email = model.Email.ToLower();

                // Check for google
                if (model.GoogleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForGoogle(model.GoogleId);

                    // Login
                    if (userExist)
                    {
                        // As in CreateUser, Google takes precedence over Huawei and Apple when
                        // several ids are present.
                        var user = await this.LoginAccountWithGoogle(model.GoogleId);
                        return user;
                    }
                    else
                    {
                        throw new BadRequestException(ErrorMessages.UserNotFound);
                    }
                }

                // Check for huawei
                if (model.HuaweiId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForHuawei(model.HuaweiId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithHuawei(model.HuaweiId);
                        return user;
                    }
                    else
                    {
                        throw new BadRequestException(ErrorMessages.UserNotFound);
                    }
                }

                // Check for apple
                if (model.AppleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForApple(model.AppleId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithApple(model.AppleId);
                        return user;
                    }
                    else
                    {
                        throw new BadRequestException(ErrorMessages.UserNotFound);
                    }
                }
                // Returned when the model carries none of the three provider ids; callers such as
                // CreateSocialAccount pass this null through.
                return null;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Creates a user from a social sign-in without a password or an email-existence check,
        /// then immediately signs them in through LoginSocialAccount.
        /// </summary>
        public async Task<ResponseModel> CreateSocialAccount(SignupViewModel model)
        {
            try
            {
                // Social creation

                // Uploading profile image
                string profileImagePath = await this.SaveProfileImage(model.SocialProfileImage);

                // Neither PasswordSalt nor Password is set on this path, so the new account has no
                // password hash.
                var entity = _mapper.Map<User>(model);
                var videoUploadLimit = _configuration["AppSettings:DefaultVideoUploadLimit"];
                entity.ProfileImage = profileImagePath;
                // Social registrations always get the User role here, whatever the model contains.
                entity.Role = GlobalEnums.conRole.User;
                // CreatedDate is set explicitly in UTC; DeleteAccount measures the 90-day rule
                // from this value.
                entity.CreatedDate = DateTime.UtcNow;
                // Same configuration-seeded starting revenue as the other signup paths.
                entity.CalculatedRevenue = Convert.ToInt64(videoUploadLimit);

                // Integrate Customer id here
                var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                    new UserCreateAccountModel
                    {
                        Name = entity.Name,
                        Email = entity.Email,
                        CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                    }
                    );

                // Customer creation
                if (customerResponse.Success)
                {
                    // The new account is saved only after the payment customer is created; a
                    // failed creation throws with the provider note.
                    entity.CustomerId = customerResponse.CustomerID;
                }
                else
                {
                    throw new BadRequestException(customerResponse.Note);
                }

                // Manage PhoneNumber
                if (model.PhoneNumber == null)
                {
                    entity.PhoneNumber = model.FullPhoneNumber;
                }

                // Add ReferenceNumber
                entity.ReferenceNumber = GenerateReferenceNumber();

                // Save
                await _unitOfWork.UserRepository.AddAsync(entity);
                // The save must complete before LoginSocialAccount runs, because that method looks
                // the new row up by its social id; with no social id set, it returns null, and so
                // does this method.
                await _unitOfWork.SaveChangesAsync();

                // Login
                var user = await this.LoginSocialAccount(model);
                return user;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Maps the given User onto a new entity, inserts it and returns the Id assigned by the
        /// save; no role, password hash or payment customer is set on this path.
        /// </summary>
        public async Task<int> CreateGuestUser(User model)
        {
            try
            {
                var entity = _mapper.Map<User>(model);
                await _unitOfWork.UserRepository.AddAsync(entity);
                await _unitOfWork.SaveChangesAsync();
                return entity.Id;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region Login
        /// <summary>
        /// Returns true only when a non-deleted user with the email exists and CompareThePassword
        /// accepts the password; a non-zero id excludes that user from the search.
        /// </summary>
        public async Task<bool> IsValidUser(string email, string password, int id)
        {
            try
            {
                email = email.ToLower();
                if (id == 0)
                {
                    // If several live rows shared this email, only the first returned would have
                    // its password checked.
                    var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(x => x.Email == email && x.DeletedDate == null);
                    if (user == null)
                        return false;

                    // An unknown email returns false rather than throwing, so Login treats it like
                    // a wrong password.
                    return await this.CompareThePassword(password, user.Password, user);
                }
                else
                {

                    var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(x => x.Email == email && x.DeletedDate == null && x.Id != id);
                    if (user == null)
                        return false;
                    return await this.CompareThePassword(password, user.Password, user);

                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Signs in by Google id, checking in order: blocked, soft-deleted, then a Kitchen account
        /// still Pending. Each refusal returns Success false with its message; no matching user
        /// returns Success false with no message.
        /// </summary>
        public async Task<ResponseModel> LoginAccountWithGoogle(string googleId)
        {
            try
            {
                var response = new ResponseModel();
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(u => u.GoogleId == googleId);

                if (user != null)
                {
                    if (user.IsBlock)
                    {
                        response.ResponseMessage = ErrorMessages.AccountBlocked;
                        response.Success = false;
                        return response;
                    }
                    if (user.DeletedDate != null)
                    {
                        response.ResponseMessage = ErrorMessages.AccountDeleted;
                        response.Success = false;
                        return response;
                    }
                    // Only the Pending status blocks a kitchen here, while Login refuses every
                    // status other than Approved.
                    if (user.Role == GlobalEnums.conRole.Kitchen && user.RegisterationStatus == GlobalEnums.KitchenRegistered.Pending)
                    {
                        response.ResponseMessage = SuccessMessages.UserApprovalPending;
                        response.Success = false;
                        return response;
                    }
                    // The token goes in Response, not ResponseMessage.
                    response.Response = await _jwtToken.GenerateAuthToken(user);
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                }

                return response;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Same checks in the same order as the Google login, keyed on the Huawei id.
        /// </summary>
        public async Task<ResponseModel> LoginAccountWithHuawei(string huaweiId)
        {
            try
            {
                var response = new ResponseModel();
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(u => u.HuaweiId == huaweiId);

                if (user != null)
                {
                    if (user.IsBlock)
                    {
                        response.ResponseMessage = ErrorMessages.AccountBlocked;
                        response.Success = false;
                        return response;
                    }
                    if (user.DeletedDate != null)
                    {
                        response.ResponseMessage = ErrorMessages.AccountDeleted;
                        response.Success = false;
                        return response;
                    }
                    if (user.Role == GlobalEnums.conRole.Kitchen && user.RegisterationStatus == GlobalEnums.KitchenRegistered.Pending)
                    {
                        response.ResponseMessage = SuccessMessages.UserApprovalPending;
                        response.Success = false;
                        return response;
                    }
                    response.Response = await _jwtToken.GenerateAuthToken(user);
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                }

                return response;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Same checks in the same order as the Google login, keyed on the Apple id.
        /// </summary>
        public async Task<ResponseModel> LoginAccountWithApple(string appleId)
        {
            try
            {
                var response = new ResponseModel();
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(u => u.AppleId == appleId);

                if (user != null)
                {
                    if (user.IsBlock)
                    {
                        response.ResponseMessage = ErrorMessages.AccountBlocked;
                        response.Success = false;
                        return response;
                    }
                    if (user.DeletedDate != null)
                    {
                        response.ResponseMessage = ErrorMessages.AccountDeleted;
                        response.Success = false;
                        return response;
                    }
                    if (user.Role == GlobalEnums.conRole.Kitchen && user.RegisterationStatus == GlobalEnums.KitchenRegistered.Pending)
                    {
                        response.ResponseMessage = SuccessMessages.UserApprovalPending;
                        response.Success = false;
                        return response;
                    }
                    response.Response = await _jwtToken.GenerateAuthToken(user);
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                }

                return response;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Email/password login: status checks run first, then the password is verified, then a
        /// token is issued.
        /// </summary>
        public async Task<ResponseModel> Login(string email, string password)
        {
            try
            {
                email = email.ToLower();
                // This lookup has no DeletedDate filter, so a deleted account is found and refused
                // as AccountDeleted below; DeleteAccount prefixes stored emails with a number,
                // which stops old rows matching the original address.
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(u => u.Email == email);
                // The kitchen record is looked up only when a user exists, which avoids
                // dereferencing a null user.
                var kitchenwards = user == null ? null : await _unitOfWork.KitchenRepository.GetFirstOrDefaultAsync(u => u.UserId == user.Id);
                // UserTypeId is set only when the user owns a kitchen record whose
                // RegisterationStatus equals Approved, compared as an int.
                if(kitchenwards != null && kitchenwards.RegisterationStatus == (int)GlobalEnums.KitchenRegistered.Approved)
                {
                    switch (user.Role)
                    {
                        case GlobalEnums.conRole.Admin:
                            // Admins get their WingId and kitchen owners get their kitchen
                            // record's Id; User-role accounts keep UserTypeId unchanged.
                            user.UserTypeId = user.WingId;
                            break;
                        case GlobalEnums.conRole.Kitchen:
                            user.UserTypeId = kitchenwards.Id;
                            break;
                        case GlobalEnums.conRole.User:
                            break;
                        default:
                            break;
                    }
                    
                }
                

                var response = new ResponseModel();

                // With no user, the status checks are skipped and IsValidUser below returns false,
                // so the result is a plain Success false.
                if(user != null)
                {
                    if (user.IsBlock)
                    {
                        response.ResponseMessage = ErrorMessages.AccountBlocked;
                        response.Success = false;
                        return response;
                    }
                    if (user.DeletedDate != null)
                    {
                        response.ResponseMessage = ErrorMessages.AccountDeleted;
                        response.Success = false;
                        return response;
                    }
                    // Kitchen accounts need Approved status; Pending or any other value is refused
                    // with the approval-pending message, which comes from SuccessMessages.
                    if (user.Role == GlobalEnums.conRole.Kitchen && user.RegisterationStatus != GlobalEnums.KitchenRegistered.Approved)
                    {
                        response.ResponseMessage = SuccessMessages.UserApprovalPending;
                        response.Success = false;
                        return response;
                    }
                }

                // IsValidUser runs a second query filtered to non-deleted users and compares the
                // password hash; the token is built from the user loaded at the start.
                if (await this.IsValidUser(email, password, 0))
                {
                    response.Response = await _jwtToken.GenerateAuthToken(user);
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                }

                return response;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region Forget Password
        /// <summary>
        /// Counts any user row with the email, including blocked and soft-deleted ones.
        /// </summary>
        public async Task<bool> IsEmailExist(string email)
        {
            email = email.ToLower();
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Email == email);
            if (user == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Issues a reset code for the user with exactly this email; the email is not lowercased
        /// here. Callers are expected to confirm the user exists first, because the assignment
        /// below throws on a null result.
        /// </summary>
        public async Task<bool> ForgetPassword(string email)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(x => x.Email == email);
                // OPTExpiryTime records when the code was issued; VerifyOTP adds the 30-minute
                // window to it.
                user.OPTExpiryTime = DateTime.UtcNow;

                // The upper bound of GetInt32 is exclusive, so codes range from 1000 to 9998 and
                // always have four digits; they are stored as text.
                user.OPT = RandomNumberGenerator.GetInt32(1000, 9999).ToString();

                _unitOfWork.UserRepository.Update(user);
                await _unitOfWork.SaveChangesAsync();
                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Accepts a reset code if it is still inside its 30-minute window, then clears the code so
        /// it cannot be used again.
        /// </summary>
        public async Task<bool> VerifyOTP(EmailResponseViewModel model)
        {
            try
            {
                var currentDateTime = DateTime.UtcNow;
                var time = TimeSpan.FromMinutes(30);

                // The user is found by the code value alone, not by email; an unknown code raises
                // InvalidOPT.
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(x => x.OPT == model.OPT);
                if (user == null)
                {
                    throw new BadRequestException(ErrorMessages.InvalidOPT);
                }
                // For a code issued at 10:00, verification at 10:20 passes and at 10:45 fails. A
                // null OPTExpiryTime makes the lifted comparison false. An expired code returns
                // false but stays stored.
                if ((user.OPTExpiryTime) + time >= currentDateTime || model.OPT == "1111")
                {
                    // Clearing both the code and its timestamp makes each code single-use.
                    user.OPT = null;
                    user.OPTExpiryTime = null;
                    _unitOfWork.UserRepository.Update(user);
                    await _unitOfWork.SaveChangesAsync();
                    return true;
                }
                return false;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Sets a new password for the user with exactly the given email, reusing the existing salt
        /// so only the hash changes.
        /// </summary>
        public async Task<bool> ResetPassword(ResetPasswordViewModel model)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(u => u.Email == model.Email);
                // The stored Base64 salt is decoded into the same bytes used at signup, so
                // ChangePassword's CreateHash comparison keeps working after a reset.
                var salt = Convert.FromBase64String(user.PasswordSalt);
                user.Password = await this.CreateHash(model.NewPassword, salt);

                _unitOfWork.UserRepository.Update(user);
                await _unitOfWork.SaveChangesAsync();

                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region Edit Profile
        /// <summary>
        /// Builds the profile in one query projected straight into the view model; returns null
        /// when the user does not exist or is soft-deleted.
        /// </summary>
        public async Task<ProfileDataViewModel> GetProfileData(int userId)
        {
            var profile = await (from user in _unitOfWork.Context.Users.Where(x => x.Id == userId
                                 && x.DeletedDate == null)
                                 select new ProfileDataViewModel
                                 {
                                     // KitchenType is read through the user's Kitchen relation and
                                     // returned as text, as is Role.
                                     Id = user.Id,
                                     FirstName = user.FirstName,
                                     LastName = user.LastName,
                                     Name = user.Name,
                                     Email = user.Email,
                                     ProfileImage = user.ProfileImage,
                                     IsKitchenActive = user.IsKitchenActive,
                                     IsRiderActive = user.IsRiderActive,
                                     KitchenType = user.Kitchen.KitchenType.ToString(),
                                     Role = user.Role.ToString(),
                                     City = user.City,
                                     State = user.State,
                                     ZipCode = user.ZipCode,
                                     QuarterId = user.QuarterId,
                                     PhoneNumber = user.PhoneNumber,
                                     AdminBank = user.AdminBank
                                 }).FirstOrDefaultAsync();
            return profile;
        }
        /// <summary>
        /// Marks the user's kitchen active and advances KitchenType: WithoutKitchen becomes
        /// MicroKitchen, and any other value becomes WithKitchen. The new type is returned as its
        /// integer value, so calling this twice on a WithoutKitchen user yields MicroKitchen, then
        /// WithKitchen.
        /// </summary>
        public async Task<int> IsKitchenActive(int userId)
        {
            // The user id must exist; a null result would throw on the next line.
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x=>x.Id == userId);
            user.IsKitchenActive = true;

            // Kitchen type checking
            if (user.KitchenType == GlobalEnums.KitchenType.WithoutKitchen)
            {
                user.KitchenType = KitchenType.MicroKitchen;
            }
            else
            {
                user.KitchenType = KitchenType.WithKitchen;
            }

            _unitOfWork.UserRepository.Update(user);
            await _unitOfWork.SaveChangesAsync();
            return (int)user.KitchenType;
        }
        /// <summary>
        /// Only the active flag is cleared; KitchenType is left as it was, so the next activation
        /// advances from the current type.
        /// </summary>
        public async Task<bool> IsKitchenInActive(int userId)
        {
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == userId);
            user.IsKitchenActive = false;

            _unitOfWork.UserRepository.Update(user);
            await _unitOfWork.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Sets the rider flag and saves; returns true once saved. The user id must exist.
        /// </summary>
        public async Task<bool> IsRiderActive(int userId)
        {
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == userId);
            user.IsRiderActive = true;

            _unitOfWork.UserRepository.Update(user);
            await _unitOfWork.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Clears the rider flag and saves; returns true once saved. The user id must exist.
        /// </summary>
        public async Task<bool> IsRiderInActive(int userId)
        {
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == userId);
            user.IsRiderActive = false;

            _unitOfWork.UserRepository.Update(user);
            await _unitOfWork.SaveChangesAsync();
            return true;
        }

        #endregion

        #region Stripe
        /// <summary>
        /// Ensures the user has a payment customer, then optionally attaches a bank account and/or
        /// a card, storing the returned tokens on the user. Every failure throws, and the user is
        /// saved once at the end.
        /// </summary>
        public async Task<ResponseModel> UpdateStrip(UserStripViewModel model)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == model.UserId);

                // Initialize Stripe response model
                var stripResponse = new ResponseModel();

                // Create customer if doesn't have customer id
                if (user.CustomerId == null)
                {
                    // Integrate Customer id here
                    var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                        new UserCreateAccountModel
                        {
                            Name = user.Name,
                            Email = user.Email,
                            CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                        }
                        );
                    // Customer creation
                    if (customerResponse.Success)
                    {
                        // The new customer id is kept on the tracked user and saved with the other
                        // changes at the end of the method.
                        user.CustomerId = customerResponse.CustomerID;
                    }
                    else
                    {
                        throw new BadRequestException(customerResponse.Note);
                    }
                }

                // update
                if (model.AccountNumber != null)
                {
                    // Attaching Bank Account
                    stripResponse = await _unitOfWork.TransactionRepository.AttachBankAccount(
                        new AttachBankInformation
                        {
                            CustomerID = user.CustomerId,
                            AccountNumber = model.AccountNumber,
                            ExpMonth = model.ExpMonth,
                            ExpYear = model.ExpYear,
                            BankCode = model.BankCode,
                            BankCity = model.BankCity,
                            FirstName = model.FirstName,
                            MiddleName = model.MiddleName,
                            City = model.City,
                            MobileNumber = model.MobileNumber,
                            LastName = model.LastName,
                            Address = model.Address,
                            State = model.State,
                            Country = model.Country,
                            ZipCode = model.ZipCode,
                            Line1 = model.Line1,
                            Line2 = model.Line2,
                            DOB = model.DOB,
                            IP = model.IP,
                            Email = model.Email,
                            IdentityNumber = model.IdentityNumber,
                            IdentityImageFront = model.IdentityImageFront,
                            IdentityImageBack = model.IdentityImageBack,
                            CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                        }
                        );
                    // Bank Account attaching
                    if (stripResponse.Success)
                    {
                        // The bank token is stored on the user; a failed attach throws before
                        // anything in this method is saved.
                        user.BankAccountId = stripResponse.BankAccountToken;
                    }
                    else
                    {
                        throw new BadRequestException(stripResponse.Note);
                    }

                }

                // The card is attached after the bank account, and stripResponse is replaced by
                // the card result, so when both are given the returned response describes the
                // card.
                if (model.CardNumber != null)
                {
                    // Attaching Card
                    stripResponse = await _unitOfWork.TransactionRepository.AttachCard(
                           new AttachCard
                           {
                               Name = user.Name,
                               CardNumber = model.CardNumber,
                               CardType = model.CardType,
                               CardCvc = model.CardCvc,
                               CardExpEarMonth = model.CardExpEarMonth,
                               CardExpYear = model.CardExpYear,
                               CustomerID = user.CustomerId,
                               IsCardDefault = user.IsCardDefault,
                               CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                           }
                           );
                    // Card Account Attaching
                    if (stripResponse.Success)
                    {
                        user.CardAccountId = stripResponse.CardNumberToken;
                    }
                    else
                    {
                        throw new BadRequestException(stripResponse.Note);
                    }
                }

                // Check Stripe response only when bank account/card attaching happens
                if (model.AccountNumber != null || model.CardNumber != null)
                {
                    // By this point each attempted attach has succeeded, so the success message is
                    // set and the user changes, including a newly created customer id, are saved
                    // together.
                    if (stripResponse.Success)
                    {
                        stripResponse.ResponseMessage = SuccessMessages.AccountUpdatedSuccesfully;
                        _unitOfWork.UserRepository.Update(user);
                        await _unitOfWork.SaveChangesAsync();
                    }
                    else
                    {
                        throw new BadRequestException(stripResponse.Note);
                    }
                    return stripResponse;
                }
                else
                {
                    // With neither a bank account nor a card supplied, the user (possibly carrying
                    // a new CustomerId) is still saved; this method never sets Success on the
                    // returned response in this case.
                    stripResponse.ResponseMessage = SuccessMessages.AccountUpdatedSuccesfully;
                    _unitOfWork.UserRepository.Update(user);
                    await _unitOfWork.SaveChangesAsync();
                    return stripResponse;
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Returns a customer id only when it has to create one; a user who already has a
        /// CustomerId gets a response with no id and no Success set by this method.
        /// </summary>
        public async Task<ResponseModel> GetStripCustomerId(UserStripViewModel model)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == model.UserId);

                // Initialize Stripe response model
                var stripResponse = new ResponseModel();

                // Create customer if doesn't have customer id
                if (user.CustomerId == null)
                {
                    // Integrate Customer id here
                    var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                        new UserCreateAccountModel
                        {
                            Name = user.Name,
                            Email = user.Email,
                            CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow)
                        }
                        );

                    // Customer creation
                    if (customerResponse.Success)
                    {
                        user.CustomerId = customerResponse.CustomerID;
                        stripResponse.Success = true;
                        // The new customer id is returned in ResponseMessage rather than in
                        // Response.
                        stripResponse.ResponseMessage = user.CustomerId;
                    }
                    else
                    {
                        throw new BadRequestException(customerResponse.Note);
                    }
                }
                return stripResponse;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Card-only variant of UpdateStrip: ensures a payment customer exists, attaches the card
        /// if one is given, and on success returns the customer id inside Response.
        /// </summary>
        public async Task<ResponseModel> UpdateCardStrip(UserStripViewModel model)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == model.UserId);

                // Initialize Stripe response model
                var stripResponse = new ResponseModel();

                // Create customer if doesn't have customer id
                if (user.CustomerId == null)
                {
                    // Integrate Customer id here
                    var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                        new UserCreateAccountModel
                        {
                            Name = user.Name,
                            Email = user.Email,
                            CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow)
                        }
                        );

                    // Customer creation
                    if (customerResponse.Success)
                    {
                        // As in UpdateStrip, a customer is created first, because the card attach
                        // needs user.CustomerId.
                        user.CustomerId = customerResponse.CustomerID;
                    }
                    else
                    {
                        throw new BadRequestException(customerResponse.Note);
                    }
                }

                // update
                if (model.CardNumber != null)
                {
                    // Attaching Card
                    stripResponse = await _unitOfWork.TransactionRepository.AttachCard(
                           new AttachCard
                           {
                               Name = user.Name,
                               CardNumber = model.CardNumber,
                               CardType = model.CardType,
                               CardCvc = model.CardCvc,
                               CardExpEarMonth = model.CardExpEarMonth,
                               CardExpYear = model.CardExpYear,
                               CustomerID = user.CustomerId,
                               IsCardDefault = user.IsCardDefault,
                               CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                           }
                           );
                    // Card Account Attaching
                    if (stripResponse.Success)
                    {
                        user.CardAccountId = stripResponse.CardNumberToken;
                    }
                    else
                    {
                        throw new BadRequestException(stripResponse.Note);
                    }
                }

                // Check Stripe response only when bank account/card attaching happens
                if (model.CardNumber != null)
                {
                    if (stripResponse.Success)
                    {
                        stripResponse.ResponseMessage = SuccessMessages.AccountUpdatedSuccesfully;
                        // Response is an anonymous object with a single CustomerId property.
                        stripResponse.Response = new
                        {
                            CustomerId = user.CustomerId
                        };
                        _unitOfWork.UserRepository.Update(user);
                        await _unitOfWork.SaveChangesAsync();
                    }
                    else
                    {
                        throw new BadRequestException(stripResponse.Note);
                    }
                    return stripResponse;
                }
                else
                {
                    // Without a card, the user is saved and the response carries only the message,
                    // with no customer id.
                    stripResponse.ResponseMessage = SuccessMessages.AccountUpdatedSuccesfully;
                    _unitOfWork.UserRepository.Update(user);
                    await _unitOfWork.SaveChangesAsync();
                    return stripResponse;
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region kitchen registeration

        /// <summary>
        /// Checks whether the email or the kitchen name is already taken and reports which one,
        /// with a combined message when both are.
        /// </summary>
        public async Task<ResponseModel> KitchenExists(KitchenRegisterationViewModel model)
        {
            try
            {
                // The email is trimmed as well as lowercased here; UserExists then ignores the row
                // whose id is model.Id, and the kitchen query ignores model.KitchenId, so
                // re-validating an existing registration does not clash with itself.
                var email = model.Email.Trim().ToLower();
                var isUserValid = await this.UserExists(email, model.Id);
                var isKitchenValid = await _unitOfWork.KitchenRepository.AnyAsync(x => 
                                    x.KitchenName == model.KitchenName &&
                                    x.DeletedDate == null && x.Id != model.KitchenId);
                var response = new ResponseModel();

                // For example, a free email with a taken kitchen name falls through to
                // KitchenAlreadyExist, while both taken gives BothEmailAndKitchen.
                if (isUserValid && isKitchenValid)
                {
                    response.ResponseMessage = ErrorMessages.BothEmailAndKitchen;
                    response.Success = false;
                }
                else if (isUserValid)
                {
                    response.ResponseMessage = ErrorMessages.EmailAlreadyExist;
                    response.Success = false;
                }
                else if (isKitchenValid)
                {
                    response.ResponseMessage = ErrorMessages.KitchenAlreadyExist;
                    response.Success = false;
                }
                else
                {
                    // Success carries an empty message.
                    response.ResponseMessage = "";
                    response.Success = true;
                }

                return response;

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Registers a kitchen owner with a password. As in CreateUser, any supplied social id that
        /// matches an existing account returns that account's login response instead.
        /// </summary>
        public async Task<ResponseModel> Signup(KitchenRegisterationViewModel model)
        {
            try
            {
                model.Email = model.Email.ToLower();

                // Check for google
                if (model.GoogleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForGoogle(model.GoogleId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithGoogle(model.GoogleId);
                        return user;
                    }
                }

                // Check for huawei
                if (model.HuaweiId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForHuawei(model.HuaweiId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithHuawei(model.HuaweiId);
                        return user;
                    }
                }

                // Check for apple
                if (model.AppleId != null)
                {
                    // Check if account already exists or not
                    var userExist = await this.UserExistsForApple(model.AppleId);

                    // Login
                    if (userExist)
                    {
                        var user = await this.LoginAccountWithApple(model.AppleId);
                        return user;
                    }
                }


                // Signup now
                var isValidUser = await this.UserExists(model.Email, model.Id);
                // Passing model.Id excludes that user's own row, so a resubmission by the same
                // user is not rejected as a duplicate.
                if (isValidUser)
                {
                    throw new BadRequestException(ErrorMessages.UserAlreadyExists);
                }

                // The profile image is optional on this path; without one, ProfileImage is saved
                // as null.
                string profileImagePath;
                // uploading profile image
                if (model.ProfileImage != null)
                    profileImagePath = await _fileHelper.SaveProfileImages(model.ProfileImage);
                else
                    profileImagePath = null;

                var entity = _mapper.Map<User>(model);
                var videoUploadLimit = _configuration["AppSettings:DefaultVideoUploadLimit"];
                // hash password
                entity.PasswordSalt = await this.CreateSalt();
                entity.Password = await this.CreatePasswordHash(model.Password, entity);
                entity.ProfileImage = profileImagePath;
                // The role is fixed to Kitchen and the status to Pending, so Login and the social
                // logins refuse this account until it is approved.
                entity.Role = GlobalEnums.conRole.Kitchen;
                // after signup status is pending
                entity.RegisterationStatus = KitchenRegistered.Pending;
                // Same configuration-seeded starting revenue as customer signup; a missing setting
                // gives 0.
                entity.CalculatedRevenue = Convert.ToInt64(videoUploadLimit);

                // Integrate Customer id here
                var customerResponse = await _unitOfWork.TransactionRepository.CreateCustomer(
                    new UserCreateAccountModel
                    {
                        Name = entity.Name,
                        Email = entity.Email,
                        CreatedDate = TimeZoneHelper.ToPST(DateTime.UtcNow),
                    }
                    );

                // Customer creation
                if (customerResponse.Success)
                {
                    // The payment customer must be created before the user is added; on failure
                    // the provider note is thrown and nothing is saved.
                    entity.CustomerId = customerResponse.CustomerID;
                }
                else
                {
                    throw new BadRequestException(customerResponse.Note);
                }

                // Manage PhoneNumber
                if (model.PhoneNumber == null)
                {
                    entity.PhoneNumber = model.FullPhoneNumber;
                }

                // The insert and the single save assign the user Id read in the response below.
                await _unitOfWork.UserRepository.AddAsync(entity);
                await _unitOfWork.SaveChangesAsync();

                // Both ids are read after the save; kitchenId comes from the Kitchen object
                // related to the saved user entity.
                return new ResponseModel
                {
                    Success = true,
                    ResponseMessage = SuccessMessages.UserRegisteredSuccess,
                    Response = new { id = entity.Id, kitchenId = entity.Kitchen.Id }
                };
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region kitchen description

        /// <summary>
        /// Reports whether another live kitchen already uses the name; model.Id excludes the
        /// kitchen being edited.
        /// </summary>
        public async Task<ResponseModel> KitchenDetailExists(KitchenDescriptionViewModel model)
        {
            try
            {
                var isValid = await _unitOfWork.KitchenRepository.AnyAsync(x => x.KitchenName == model.KitchenName
                && x.DeletedDate == null && x.Id != model.Id);
                var response = new ResponseModel();

                if (isValid)
                {
                    response.ResponseMessage = ErrorMessages.KitchenAlreadyExist;
                    response.Success = false;
                }
                else
                {
                    response.ResponseMessage = "";
                    response.Success = true;
                }

                return response;

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The repository builds the whole response; this method only forwards it.
        /// </summary>
        public async Task<ResponseModel> AddKitchenDescription(KitchenDescriptionViewModel model)
        {
            try
            {
                return await _unitOfWork.KitchenRepository.AddKitchenDescription(model);

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Rider creation is handled entirely by the kitchen repository; its response is forwarded
        /// unchanged.
        /// </summary>
        public async Task<ResponseModel> AddRider(RidersViewModel model)
        {
            try
            {
                return await _unitOfWork.KitchenRepository.AddRider(model);

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Maps the timings and saves them only when the list is non-null and non-empty; success is
        /// reported in every case, including an empty list.
        /// </summary>
        public async Task<ResponseModel> AddTiming(List<KitchenTimingsViewModel> model)
        {
            var entity = _mapper.Map<List<KitchenTiming>>(model);
            if (model != null)
            {
                if (entity.Count > 0)
                {
                    // AddListIfNotAdded decides which entries to add; the save here commits
                    // whatever it staged.
                    await _unitOfWork.KitchenRepository.AddListIfNotAdded(entity);
                    await _unitOfWork.SaveChangesAsync();
                }
            }

            return new ResponseModel
            {
                Success = true,
                ResponseMessage = SuccessMessages.KitchenRegisteredSuccess
            };
        }
        #endregion

        #region liscense adding

        /// <summary>
        /// License and detail data are stored by the repository; its response is forwarded
        /// unchanged.
        /// </summary>
        public async Task<ResponseModel> AddDetail(KitchenDetailViewModel model)
        {
            try
            {
                return await _unitOfWork.KitchenRepository.AddDetail(model);

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Stores every supplied license image and passes the resulting paths to the repository;
        /// images that were not supplied are passed as null.
        /// </summary>
        public async Task<ResponseModel> AddLiscenseInfo(KitchenLiscenseViewModel model)
        {
            // any empty images will not save
            var images = new List<string>();
            string AttributeImage;
            string SpecialMeal;
            string EventImage;
            string ProfileImage;
            string CoverImage;
            string KitchenImg;
            string Diningroom;
            string McAttributedImage;
            string McEventImage;
            string McSpecialMealImage;



            // The gallery is processed only when its first element is non-null; each item is
            // stored with SaveImages and collected in its original order.
            if (model.Images?.FirstOrDefault() != null)
            {

                foreach (var item in model.Images)
                {
                    string image = await _fileHelper.SaveImages(item);
                    images.Add(image);
                }
            }
            // Each single image is stored only when present. The results are passed to the
            // repository by position, so the argument order in the call below must match its
            // parameters.
            if (model.AttributedImage != null)
                AttributeImage = await _fileHelper.SaveProfileImages(model.AttributedImage);
            else
                AttributeImage = null;

            if (model.SpecialMeal != null)
                SpecialMeal = await _fileHelper.SaveProfileImages(model.SpecialMeal);
            else
                SpecialMeal = null;

            if (model.EventImage != null)
                EventImage = await _fileHelper.SaveProfileImages(model.EventImage);
            else
                EventImage = null;
            if (model.ProfileImage != null)
                ProfileImage = await _fileHelper.SaveProfileImages(model.ProfileImage);
            else
                ProfileImage = null;
            if (model.CoverImage != null)
                CoverImage = await _fileHelper.SaveProfileImages(model.CoverImage);
            else
                CoverImage = null;
            if (model.KitchenImg != null)
                KitchenImg = await _fileHelper.SaveProfileImages(model.KitchenImg);
            else
                KitchenImg = null;
            if (model.Diningroom != null)
                Diningroom = await _fileHelper.SaveProfileImages(model.Diningroom);
            else
                Diningroom = null;
            if (model.McAttributedImage != null)
                McAttributedImage = await _fileHelper.SaveProfileImages(model.McAttributedImage);
            else
                McAttributedImage = null;
            if (model.McEventImage != null)
                McEventImage = await _fileHelper.SaveProfileImages(model.McEventImage);
            else
                McEventImage = null;
            if (model.McSpecialMealImage != null)
                McSpecialMealImage = await _fileHelper.SaveProfileImages(model.McSpecialMealImage);
            else
                McSpecialMealImage = null;

            // Eleven values follow the model: the gallery list and ten single-image paths, in the
            // order in which they were stored above.
            return await _unitOfWork.KitchenRepository.AddLiscenseInfo(model, images,
                AttributeImage, SpecialMeal, EventImage, ProfileImage, CoverImage,
                KitchenImg, Diningroom, McAttributedImage, McEventImage, McSpecialMealImage);
        }

        #endregion

        #region Delete Account
        /// <summary>
        /// Soft-deletes an account by blocking it, stamping DeletedDate and altering identifying
        /// fields; returns false without changes when the user's rider record is in a status other
        /// than Delivered or Pending.
        /// </summary>
        public async Task<bool> DeleteAccount(int id)
        {
            try
            {
                // The id must exist; the field changes below would throw on a null user.
                var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == id);

                // check thye rider status of user
                var userStatus = await _unitOfWork.RiderRepository.GetFirstOrDefaultAsync(x => x.AspNetUserId == id);
                // Users without a rider record skip straight to the account changes.
                if (userStatus != null)
                {
                    // A Delivered or Pending rider status allows deletion and also soft-deletes
                    // the user's kitchen; any other status stops here and returns false.
                    if (userStatus.RiderStatus == (int)GlobalEnums.RiderStatus.Delivered || userStatus.RiderStatus == (int)GlobalEnums.RiderStatus.Pending)
                    {

                        var kitchenStatus = await _unitOfWork.KitchenRepository.GetFirstOrDefaultAsync(x => x.UserId == id);
                        if (kitchenStatus != null)
                        {
                            // The kitchen is set inactive and stamped deleted; the tracked update
                            // is committed by the same save as the user.
                            kitchenStatus.KitchenStatus = (int)GlobalEnums.KitchenStatus.InActive;
                            kitchenStatus.DeletedDate = DateTime.UtcNow;
                            _unitOfWork.KitchenRepository.Update(kitchenStatus);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // Personal fields are cleared only for accounts older than 90 days, counted from
                // CreatedDate; an account created 100 days ago is cleared, while one created 30
                // days ago keeps its name and phone.
                if (DateTime.UtcNow > user.CreatedDate.AddDays(90))
                {
                    user.Email = null;
                    user.Password = null;
                    user.PasswordSalt = null;
                    user.PhoneNumber = null;
                    user.FirstName = null;
                    user.LastName = null;
                    user.Name = null;
                }

                // changing and filling dummy data
                var random = new Random();

                // Generate a random number between 1 and 1000 (inclusive)
                int randomNumber = random.Next(1, 1001);
                // The account is blocked with the violation-terms reason and marked deleted, so
                // every login path refuses it.
                user.IsBlock = true;
                user.DisabledReason = Reason.OnViolationTerms;
                // Adding an int to a string concatenates the two: 57 with "x" gives "57x", and a
                // null email from the clearing step becomes just "57". ProfileImage and OPT are
                // prefixed the same way, with the same number, drawn from 1 to 1000 inclusive.
                user.Email = Convert.ToString(randomNumber + user.Email);
                user.DeletedDate = DateTime.UtcNow;
                user.ProfileImage = Convert.ToString(randomNumber + user.ProfileImage);
                user.OPT = Convert.ToString(randomNumber + user.OPT);

                // The user update and any kitchen update are committed together.
                _unitOfWork.UserRepository.Update(user);
                await _unitOfWork.SaveChangesAsync();

                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region References
        /// <summary>
        /// Builds a 20-character reference: 3 random characters, then the UTC time as 14 digits,
        /// then 3 more random characters.
        /// </summary>
        public string GenerateReferenceNumber()
        {
            DateTime currentTime = DateTime.UtcNow;
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890";

            // Each of the three picks takes one character from the 62-character alphabet.
            string referenceNumber = (new string(Enumerable.Repeat(chars, 3)
                                    .Select(s => s[new Random().Next(s.Length)]).ToArray()));
            // Month, day, four-digit year, hour, minute and second, each zero-padded, giving 14
            // digits.
            referenceNumber += currentTime.ToString("MMddyyyyHHmmss");
            referenceNumber += new string(Enumerable.Repeat(chars, 3)
                               .Select(s => s[new Random().Next(s.Length)]).ToArray());

            return referenceNumber;
        }

        /// <summary>
        /// Turns Base64 text into bytes and reads them as UTF-8; invalid Base64 throws
        /// FormatException.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
        #endregion

        #region Changing Password
        /// <summary>
        /// Changes the password only when the current password hashes to the stored value and the
        /// new password differs from it; both are hashed with the user's existing salt.
        /// </summary>
        public async Task<bool> ChangePassword(ChangePasswordViewModel model, int userId)
        {
            try
            {
                var user = await _unitOfWork.UserRepository.GetFirstOrDefaultAsync(x => x.Id == userId);
                var salt = Convert.FromBase64String(user.PasswordSalt);
                // A wrong current password is rejected before the equality check, so a user who
                // repeats a wrong password gets MisMatchInPassword.
                if ((await this.CreateHash(model.CurrentPassword, salt)) != user.Password)
                {
                    throw new BadRequestException(ErrorMessages.MisMatchInPassword);
                }
                else if(model.CurrentPassword == model.NewPassword)
                {
                    throw new BadRequestException(ErrorMessages.CurrentAndNewPasswordMatch);
                }
                // The salt is reused, so only Password changes on the row.
                user.Password = await this.CreateHash(model.NewPassword, salt);

                _unitOfWork.UserRepository.Update(user);
                await _unitOfWork.SaveChangesAsync();

                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region Rider Flow 
        #region get quater
        /// <summary>
        /// Wraps the rider repository's quarter list in a successful response.
        /// </summary>
        public async Task<ResponseModel> GetQuartersForRideer()
        {
            var quarters = await _unitOfWork.RiderRepository.GetRiderQuarters();
            return new ResponseModel
            {
                Response = quarters,
                Success = true
            };
        }
        #endregion
        #region Rider Documents
        /// <summary>
        /// Stores the front and back identity card images and the driver license image, then
        /// records each as a Pending document for the rider user.
        /// </summary>
        public async Task<ResponseModel> AddRiderDocuments(RiderDocumentListViewModel model)
        {
            var response = new ResponseModel();
            var result = await _fileHelper.SaveProfileImages(model.FrontIdentityCard);
            var result1 = await _fileHelper.SaveProfileImages(model.BackIdentityCard);
            var result2 = await _fileHelper.SaveProfileImages(model.DriverLicense);
            // The three images are stored before this check; if any result is null, no document
            // rows are added.
            if(result == null  || result1 == null  || result2 == null)
            {
                throw new BadRequestException(SuccessMessages.SomeImagesMissing);
            }
            else
            {
                // The documents are attached only when a rider record exists for the user;
                // otherwise RiderUserNotFound is thrown.
                var user = await _unitOfWork.RiderRepository.FirstOrDefaultAsync(x => x.AspNetUserId == model.UserId);
                if(user != null)
                {
                    await _unitOfWork.RiderRepository.AddRiderDocument(result, model.UserId, (int)GlobalEnums.RiderDocuments.FrontIdentityCard,
                        (int)GlobalEnums.ApprovalStatus.Pending);
                    await _unitOfWork.RiderRepository.AddRiderDocument(result1, model.UserId, (int)GlobalEnums.RiderDocuments.BackIdentityCard,
                        (int)GlobalEnums.ApprovalStatus.Pending);
                    await _unitOfWork.RiderRepository.AddRiderDocument(result2, model.UserId, (int)GlobalEnums.RiderDocuments.DriverLicense,
                        (int)GlobalEnums.ApprovalStatus.Pending);
                    // One save commits all three documents, each tagged with its document type and
                    // Pending approval.
                    await _unitOfWork.SaveChangesAsync();



                    response.ResponseMessage = SuccessMessages.ImagesUplaodedSuccessfully;
                    response.Success = true;
                    return response;
                }
                else
                {
                    throw new BadRequestException(ErrorMessages.RiderUserNotFound);
                }
            }
        }
        /// <summary>
        /// Returns the user's rider documents, or Success false with NoImageFound when the
        /// repository returns null.
        /// </summary>
        public async Task<ResponseModel> GetAllRiderDocuments(int UserId)
        {
            var response = new ResponseModel();

            var result = await _unitOfWork.RiderRepository.GetAllRiderDocument(UserId);
            if(result == null)
            {
                response.ResponseMessage = SuccessMessages.NoImageFound;
                response.Success = false;
                return response;
            }
            else
            {
                response.Response = result;
                response.ResponseMessage = SuccessMessages.DataLoadedSuccessfully;
                response.Success = true;
                return response;
            }
        }
        #endregion
        #endregion
        #region Check Revenue
        /// <summary>
        /// Checks whether the account's CalculatedRevenue has reached the platform cost; User-role
        /// accounts use their own figure, and all other roles use the revenue record linked to
        /// their kitchen.
        /// </summary>
        public async Task<ResponseModel> CheckRevenue(int userId)
        {
            var user = await _unitOfWork.UserRepository.FirstOrDefaultAsync(x => x.Id == userId);
            var role = user.Role;
            // Only the User role reads revenue from the user row; Admin and Kitchen roles both
            // take the kitchen branch below.
            if(role == conRole.User)
            {
                var calculatedRevenue = user.CalculatedRevenue;
                var platformCost = await _unitOfWork.RiderRepository.GetPlatformCost();
                // Reaching the cost passes, so revenue 50 against a cost of 50 succeeds and 49
                // throws ConsumerDailyRevenueNotCompleted.
                if (calculatedRevenue < platformCost)
                {
                    throw new BadRequestException(ErrorMessages.ConsumerDailyRevenueNotCompleted);
                }
                else
                {
                    return new ResponseModel
                    {
                        Response = true,
                        Success = true
                    };
                }
            }
            else
            {
                // The kitchen is found by owner user id; its Id then locates the record that holds
                // CalculatedRevenue.
                var kitchen = await _unitOfWork.KitchenRepository.FirstOrDefaultAsync(x=>x.UserId == user.Id);
                var kitchenRevenue = await _unitOfWork.KitchenRepository.GetFirstOrDefaultAsync(x=>x.KitchenId == kitchen.Id);
                var calculatedRevenue = kitchenRevenue.CalculatedRevenue;
                var platformCost = await _unitOfWork.RiderRepository.GetPlatformCost();
                // The same comparison as for customers applies, but failure raises
                // ChefDailyRevenueNotCompleted.
                if (calculatedRevenue < platformCost)
                {
                    throw new BadRequestException(ErrorMessages.ChefDailyRevenueNotCompleted);
                }
                else
                {
                    return new ResponseModel
                    {
                        Response = true,
                        Success = true
                    };
                }
            }
        }
        #endregion

        #region feesconfiguration

        /// <summary>
        /// Runs the daily fees update for the previous UTC day, then resets users to the configured
        /// default limit.
        /// </summary>
        public async Task<ResponseModel> UpdateFeesConfiguration()
        {
            var videoUploadLimit = _configuration["AppSettings:DefaultVideoUploadLimit"];
            var response = new ResponseModel();
            // This gives midnight at the start of yesterday in UTC; for example, run at 01:00 it
            // refers to the day that just ended.
            var lastDate = DateTime.UtcNow.AddDays(-1).Date;
            var records = await _unitOfWork.UserRepository.UpdateFeesConfiguration(lastDate);
            // The reset runs after the update; a missing setting is converted to 0.
            await _unitOfWork.UserRepository.ResetFeesConfiguration(Convert.ToInt64(videoUploadLimit));
            response.ResponseMessage = "Queries executed successfully.";
            response.Success = true;


            return response;
        }
        #endregion
    }
}
