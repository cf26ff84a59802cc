/*
 * Serves the signed-in super admin's own account: it reads the profile with role permissions,
 * edits profile fields, password and picture, and stores a device token. Each method first takes
 * the user id from the JWT through _jwtToken and parses it as a Guid, returning 401 if that fails.
 * Results come back in a ResponseDto with an HTTP-like Status rather than as thrown exceptions:
 * cancellation becomes 408 and any other exception 500 with its message. UpdateProfile writes the
 * User and UserDetail rows inside one unit-of-work transaction, while profile images live in
 * object storage and UserDetail.Image keeps only their path.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Helpers.PaswordEncryption;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Adds account operations to the shared dependencies set up by BaseService (_unitOfWork,
    /// _jwtToken, _timeZoneHelper, _logger), which the methods below use directly.
    /// </summary>
    public class SuperAdminService : BaseService, ISuperAdminService
    {
        /// <summary>
        /// Read only to build upload paths from the FilePaths:ProfilePath setting.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IUserRepository _userRepository;
        private readonly IObjectStorageService _objectStorageService;
        private readonly PasswordConfiguration _passwordconfig;
        private readonly IGenericRepository<UserDetail> _userDetailRepository;
        public SuperAdminService(IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger, IUserRepository userRepository, PasswordConfiguration passwordConfig, IObjectStorageService objectStorageService, IConfiguration configuration, IGenericRepository<UserDetail> userDetailRepository)
            : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _userRepository = userRepository;
            // A null injected configuration is replaced with a default instance, so VerifyPassword
            // in UpdateProfile can be called without a null check.
            _passwordconfig = passwordConfig ?? new PasswordConfiguration();
            _objectStorageService = objectStorageService;
            _config = configuration;
            _userDetailRepository = userDetailRepository;
        }
    
        /// <summary>
        /// Builds the profile view of the caller from the user row, its role and module
        /// permissions, and the optional UserDetail row. It makes no writes, so it opens no
        /// transaction.
        /// </summary>
        public async Task<ResponseDto<Me>> Me(CancellationToken cancellationToken)
        {
            ResponseDto<Me> response = new ResponseDto<Me>();
            try
            {
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out Guid CurrentUserId))
                {
                    _logger.Error($"\n\n supeeradmin: Me: Invalid GUID! UserId: {CurrentUserId}");
                    return new ResponseDto<Me>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }
                // This lookup, unlike GetById in UpdateProfile, is the one whose result supplies
                // Role and RoleModulePermissions for the permission list below.
                var user = await _userRepository.UserRolePermissionGetById(CurrentUserId, cancellationToken);
                if (user == null)
                {
                    response.Status = 404;
                    response.Message = "Account not found, Please register first!";
                    return response;
                }
                bool CheckSuperAdmin;
                // IsSuperAdmin is true only when the role id equals the seeded super-admin key;
                // any other role, sub-admins included, gets false.
                if (user.RoleId== SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key)
                {
                    CheckSuperAdmin = true;
                }
                else
                {
                    CheckSuperAdmin=false;
                }
                var UserDetail = await _userDetailRepository.GetFirstRowByUserIdAsync(user.Id,null, null, true,cancellationToken);
                // UserDetail stores location ids as strings, so they are parsed back here. For
                // example, Country "12" becomes 12, while a missing detail row, a null value or
                // non-numeric text such as "" becomes 0. Image stays null when there is no detail
                // row, and otherwise the stored path is passed to GetObject with 30. A null role
                // or permission collection gives an empty Permissions list, and a permission
                // without a loaded Module is named "Unknown".
                var me = new Me
                {
                    Id = user.Id,
                    Name = user.Name,
                    Email = user.Email,
                    Image = UserDetail == null ? null : _objectStorageService.GetObject(UserDetail.Image,30),
                    Country = UserDetail?.Country != null && int.TryParse(UserDetail.Country, out var countryId) ? countryId : 0,
                    State = UserDetail?.State != null && int.TryParse(UserDetail.State, out var stateId) ? stateId : 0,
                    City = UserDetail?.City != null && int.TryParse(UserDetail.City, out var cityId) ? cityId : 0,
                    Phone = UserDetail?.Phone,
                    Timezone = user.TimeZone,
                    Currency = user.Currency,
                    Status = user.Status.ToString(),
                    RoleName = user.Role?.Name,
                    IsSuperAdmin=CheckSuperAdmin,
                    Permissions = user.Role?.RoleModulePermissions?
                        .Select(p => new Solvono.DataObject.DTOs.SuperAdmin.SubAdmin.ModulePermissionDto
                        {
                            ModuleId = p.ModuleId,
                            RoleId = p.RoleId,
                            ModuleName = p.Module?.Name ?? "Unknown",
                            IsView = p.Is_View,
                            IsDelete = p.Is_Delete,
                            IsBlock_UnBlock = p.Is_Block_UnBlock,
                            IsAccept_Reject = p.Is_Accept_Reject,
                            IsActive_InActive = p.Is_Active_InActive,
                            IsCreate_Update = p.Is_Create_Update
                        })
                        .ToList() ?? new List<Solvono.DataObject.DTOs.SuperAdmin.SubAdmin.ModulePermissionDto>()
                };

                response.Status = 200;
                response.Message = "Profile fetched successfully";
                response.Data = me;
                return response;

            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token passed to the JWT or repository calls lands here
                // and returns 408 instead of propagating.
                response.Status = 408;
                response.Message = "Operation timed out";
                return response;
            }
            catch (Exception ex)
            {
                // The raw exception message is returned to the caller as the response message.
                response.Status = 500;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Updates the caller's User row, then creates or updates their UserDetail row, optionally
        /// changing the password and uploading a new picture. Every early exit after
        /// BeginTransactionAsync calls RollbackAsync before returning, so no half-written profile
        /// is committed.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateProfile(UpdateAdminProfileDto dto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                // The transaction opens before the id is even checked, which is why the 401 branch
                // below must also roll back.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out Guid CurrentUserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n supeeradmin: UpdateProfile Invalid GUID! UserId: {CurrentUserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                var user = await _userRepository.GetById(CurrentUserId, cancellationToken);
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "Account not found, Please register first!";
                    return response;
                }
                // The timezone is required. An empty value or one rejected by CheckAvailability
                // returns 400 before any field is changed.
                if (string.IsNullOrEmpty(dto.Timezone) || !_timeZoneHelper.CheckAvailability(dto.Timezone))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>
                    {
                        Status = 400,
                        Message = "Invalid or missing timezone! Please provide a valid timezone."
                    };
                }
                user.Name = dto.Name;
                user.Currency = dto.Currency;
                user.Email = dto.Email;
                user.TimeZone = dto.Timezone;
                // The password checks run only when IsPasswordUpdate is set. The old password is
                // verified against the stored value first, and then the new one must equal its
                // confirmation; either failure returns 409.
                if (dto.IsPasswordUpdate)
                {
                    if (!_passwordconfig.VerifyPassword(dto.OldPassword, user.Password))
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 409;
                        response.Message = "Old password is incorrect.";
                        return response;
                    }
                    if (dto.NewPassword != dto.ConfirmPassword)
                    {
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        response.Status = 409;
                        response.Message = "Password and confirm password must match.";
                        return response;
                    }
                    user.Password = dto.NewPassword;
                }
                // This only marks the user for update. The actual write happens at
                // SaveChangesAsync, together with the detail row.
                await _userRepository.UpdateAsync(user, cancellationToken);


                var existingUserDetail = await _userDetailRepository
     .GetFirstRowByUserIdAsync(user.Id, null, null, true, cancellationToken);

                // If no detail row exists yet, a new one is built with Guid.Empty as its Id; that
                // empty Id is what later chooses AddAsync over UpdateAsync.
                UserDetail userDetail = existingUserDetail ?? new UserDetail
                {
                    UserId = user.Id,
                    Id = Guid.Empty
                };


                // Location ids are stored as text; for example, City 5 is saved as "5" and read
                // back as 5 by Me through int.TryParse.
                userDetail.City = dto.City.ToString();
                userDetail.State = dto.State.ToString();
                userDetail.Country = dto.Country.ToString();
                userDetail.Phone = dto.Phone;

                // This stays null unless an existing image is being replaced, and only a non-null
                // value triggers deletion after commit.
                string previousImage = null;
                if (dto.IsImageUpdate)
                {
                    if (userDetail.Image != null)
                    {
                        previousImage = userDetail.Image;
                        // The path is the configured folder plus the current UTC tick count plus
                        // the uploaded file name, so two uploads of "photo.png" get different
                        // keys. When IsImageUpdate is set, ProfileImage is dereferenced without a
                        // check.
                        var profilePicPath = _config["FilePaths:ProfilePath"] + "/" + DateTime.UtcNow.Ticks.ToString() + dto.ProfileImage.FileName;
                        // The upload result is dynamic, so statusCode and message are resolved at
                        // run time. If they are missing, the binder throws, and the general catch
                        // returns 500.
                        dynamic uploadPic = await _objectStorageService.CreateObject(profilePicPath, dto.ProfileImage);
                        if (uploadPic.statusCode == 200)
                        {
                            userDetail.Image = profilePicPath;
                        }
                        else
                        {
                            // A failed upload rolls back and passes the storage service's own
                            // status and message to the caller.
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                    }
                    else
                    {
                        var profilePicPath = _config["FilePaths:ProfilePath"] + "/" + DateTime.UtcNow.Ticks.ToString() + dto.ProfileImage.FileName;
                        dynamic uploadPic = await _objectStorageService.CreateObject(profilePicPath, dto.ProfileImage);
                        if (uploadPic.statusCode == 200)
                        {
                            userDetail.Image = profilePicPath;
                        }
                        else
                        {
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                    }
                }

                // Guid.Empty marks the row created above as new; a row loaded from the repository
                // is updated in place.
                if (userDetail.Id == Guid.Empty)
                {
                    await _userDetailRepository.AddAsync(userDetail, cancellationToken);
                }
                else
                {
                    await _userDetailRepository.UpdateAsync(userDetail, cancellationToken);
                }
                // Saving and committing come before the old image is removed. A failure at this
                // point rolls back in the catch while the previous object still exists, so the
                // stored path never points at a deleted file.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync();
                if (previousImage != null)
                {
                    _objectStorageService.RemoveObject(previousImage);
                }
                response.Status = 200;
                response.Message = "Profile updated sucessfully";
                return response;

            }
            catch (OperationCanceledException)
            {
                // The rollback also runs for failures thrown after BeginTransactionAsync, before
                // any explicit rollback path is reached.
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 408;
                response.Message = "Operation timed out";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = 500;
                response.Message = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Stores the device token given by the caller on their UserDetail row, creating the row if
        /// needed. Unlike UpdateProfile, it uses _userRepository's detail methods and opens no
        /// transaction.
        /// </summary>
        public async Task<ResponseDto<AdminDeviceTokeUpdate>> AdminDeviceTokeUpdateAsync(string devicetoken, CancellationToken cancellationToken)
        {
            ResponseDto<AdminDeviceTokeUpdate> response = new ResponseDto<AdminDeviceTokeUpdate>();
            try
            {
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out Guid CurrentUserId))
                {
                    _logger.Error($"\n\n superadmin: Me: Invalid GUID! UserId: {CurrentUserId}");
                    return new ResponseDto<AdminDeviceTokeUpdate>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }
                
               

                // Get existing UserDetail or create new one
                var userDetail = await _userRepository.GetUserDetailsByIdAsync(CurrentUserId, cancellationToken)
                                 ?? new UserDetail { UserId = CurrentUserId, Id = Guid.Empty };

                // A new row gets empty strings for City, State, Country and Phone; Me reads those
                // empty strings as location id 0.
                if (userDetail.Id == Guid.Empty)
                {
                    // New UserDetail record: assign required fields
                    userDetail.City = "";
                    userDetail.State = "";
                    userDetail.Country = "";
                    userDetail.Phone = "";
                    userDetail.DeviceToken = devicetoken;

                    // An existing row keeps its other fields and has only DeviceToken replaced, in
                    // the else branch.
                    await _userRepository.AddUserDetailsAsync(userDetail, cancellationToken);
                }
                else
                {
                    // Existing record: update device token only
                    userDetail.DeviceToken = devicetoken;

                    await _userRepository.UpdateUserDetailsAsync(userDetail, cancellationToken);
                }

                response.Status = 200;
                // The response echoes the token that was passed in, not a value read back from
                // storage.
                response.Data = new AdminDeviceTokeUpdate { Token = devicetoken };
                response.Message = "Admin device token updated successfully!";
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged here, unlike in Me and UpdateProfile, and then returned
                // as 408.
                _logger.Error("Operation was canceled during AdminDeviceTokeUpdateAsync");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AuthService: AdminDeviceTokeUpdateAsync: An unexpected error occurred.");
                response.Status = 500;
                // The exception message is appended to a fixed prefix and sent back to the caller.
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }
    }
    
}
