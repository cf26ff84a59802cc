/*
 * Manages back-office user accounts. It creates invited users with a generated password and a
 * confirmation email, lists them with paging and optional search, fetches one, edits name and
 * role, changes status and deletes. Each public method catches OperationCanceledException as 408
 * and any other exception as 500, and reports every outcome through a ResponseDto status and
 * message instead of throwing. The add, delete and edit-invited methods open a unit-of-work
 * transaction before their try block, and each of their early returns and catch blocks calls
 * RollbackAsync. The invite path runs in this order: email uniqueness check, building the user,
 * time zone check, insert and commit, JWT generation, confirmation link, and then the email whose
 * result decides the response.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin.SubAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.PaswordEncryption;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Mail;
using Solvono.Shared.Models.Pagination;
using Serilog;
using System.Linq.Expressions;

namespace Solvono.Business.Concrete.SuperAdmin.SubAdmin
{
    /// <summary>
    /// Uses BaseService's protected _unitOfWork, _jwtToken, _timeZoneHelper and _logger directly,
    /// and adds user queries, email sending, password generation and paging through the fields
    /// below.
    /// </summary>
    public class UserManagmentService : BaseService, IUserManagmentService
    {
        private readonly IUserRepository _userRepo;
        private readonly IEmailService _emailServices;
        /// <summary>
        /// Source of GenerateRandomPassword, which supplies the initial password for invited users.
        /// </summary>
        private readonly PasswordConfiguration _passwordconfigs;
        /// <summary>
        /// Builds the paging metadata (total pages, previous/next flags) that
        /// GetAllUsersWithRoleAsync copies into its result.
        /// </summary>
        private readonly IPaginationHelper _paginationHelpers;

        /// <summary>
        /// Five of the injected services go straight to BaseService; only the four used solely here
        /// are kept in fields.
        /// </summary>
        public UserManagmentService(
            IUserRepository userRepository,
            IUnitOfWork unitOfWork,
            IMapper mapper,
            ITimeZoneHelper timeZoneHelper,
            IEmailService emailService,
            IJwtToken jwtToken,
            ILogger logger,
            PasswordConfiguration passwordconfig,
            IPaginationHelper paginationHelper)
            : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _userRepo = userRepository;
            _emailServices = emailService;
            _passwordconfigs = passwordconfig;
            _paginationHelpers = paginationHelper;
        }
        /// <summary>
        /// Registers an invited user as Pending and emails them a generated password and an account
        /// confirmation link. It returns 409 for an existing email, 400 for a missing or
        /// unrecognised time zone, 500 if the email cannot be sent, and 200 with the new User
        /// entity on success.
        /// </summary>
        public async Task<ResponseDto<DataObject.DTOs.Auth.LoginResponseDto>> AddNewInvitedUser(UserDTO userDTO, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<DataObject.DTOs.Auth.LoginResponseDto>();

            // Begun before the try so that every exit inside it, the catch blocks included, has an
            // open transaction to roll back.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                // Duplicate emails are rejected here, before any entity is created, with a 409
                // response.
                var userEmailExist = await _userRepo.HasGetByEmailAsync(userDTO.Email, cancellationToken);

                if (userEmailExist)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 409;
                    response.Message = "User already exists.";
                    return response;
                }


                var newUser = new User
                {
                    Email = userDTO.Email,
                    Name = userDTO.Name,

                };

                // Asks for a 6-character password; this is the only credential the invitee
                // receives.
                string password = _passwordconfigs.GenerateRandomPassword(6);
                // The value kept in yourpassword is the one interpolated into the welcome email
                // further down.
                string yourpassword = password;
                newUser.Password = password;

                // Invitees start as Pending; UpdateUserStatusAsync is where Status is changed
                // afterwards.
                newUser.Status = GlobalEnums.UserStatus.Pending;

                // The SolvonoNumber comes from the repository, not from the caller's DTO.
                newUser.SolvonoNumber = await _userRepo.GetSolvonoNumber(cancellationToken);

                // Marked as verified at creation because this flow has no SMS step of its own.
                newUser.Is_SmsOtpVerified = true;
                // The refresh token expiry is set to seven days from creation, in UTC.
                newUser.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
                // Flags the account as not yet used.
                newUser.Is_FirstTime = true;


                // The role id is taken from the DTO as given; this method does not check it
                // against any role list.
                newUser.RoleId = userDTO.RoleId;

                // Null and empty strings both become null, so either one ends in the 400 "Please
                // provide your timezone!" branch below.
                var usetimezone = !string.IsNullOrEmpty(userDTO.TimeZone) ? userDTO.TimeZone : null;
                if (usetimezone != null)
                {
                    // Only a zone accepted by CheckAvailability is stored. An unrecognised one is
                    // logged with the email and rejected with 400 before the user is added.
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


                // The insert is saved and the transaction is committed here. The token, link and
                // email steps that follow therefore run against an already persisted user.
                await _userRepo.AddAsync(newUser);
                await _unitOfWork.SaveChangesAsync();
                await _unitOfWork.CommitAsync();

                // confirm email part
                var token = await _jwtToken.GenerateToken(newUser);

                // The link is the admin base URL from the repository, followed by
                // "/auth/verify-account?token=" and the JWT. For a base URL B and token T it reads
                // B/auth/verify-account?token=T.
                var confirmationLink = await _userRepo.GetSolvonoAdminBaseUrlAsync(cancellationToken) + "/auth/verify-account?token=" + token;

                // The subject is fixed; the body below fills in the DTO's Name and RoleName, the
                // generated password and the confirmation link.
                var emailSubject = "Welcome to Solvono!";
                var emailBody = $@"
                  <html>
                        <body style='font-family: Arial, sans-serif; line-height: 1.6; color: #333;'>
                            <p>Hello {userDTO.Name},</p>
                            <p>Welcome to <b>Solvono</b>! We're thrilled to have you as our <b>{userDTO.RoleName}</b>. We're excited for you to start exploring all the features Solvono has to offer.</p>
                            <p>To get started, you'll need the following credentials:</p>
                            <p>
                                <b style='color: #e91e63; font-size: 20px;'>Your Password: {yourpassword}</b>
                            </p>
                            <p>
                                For security reasons, we recommend changing your password after your first login.
                            </p>
                               <p>
                                    <a href='{confirmationLink}' style='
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
                            <p>
                                If you have any questions, feel free to reach out to our support team. We're here to help!
                            </p>
                            <p>Warm regards,</p>
                            <p><b>The Solvono Team</b></p>
                            <hr style='border: none; border-top: 1px solid #ccc; margin: 20px 0;'/>
                            <p style='font-size: 12px; color: #777;'>
                                Please do not share your password with anyone. This email contains sensitive information intended for the recipient only.
                            </p>
                             
                        </body>
                    </html>";

                // SendWelcomeEmailAsync returns the email service's bool. A false result leads to
                // the rollback call, an error log entry and a 500 response.
                var emailSent = await SendWelcomeEmailAsync(userDTO.Email, emailSubject, emailBody, cancellationToken);

                if (!emailSent)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Failed to send welcome email to {Email}", userDTO.Email);
                    response.Status = 500;
                    response.Message = "Registration failed. Unable to send welcome email.";
                    return response;
                }

                // Token and RefreshToken are null because no login happens here; UserData carries
                // the saved User entity itself.
                response.Status = 200;
                response.Message = "Registered user successfully!";
                response.Data = new DataObject.DTOs.Auth.LoginResponseDto
                { 
                    Token = null,
                    RefreshToken = null,
                    UserData = newUser,
                };

            }
            catch (OperationCanceledException)
            {
                // Cancellation at any awaited step above ends with a rollback call and a 408
                // response.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during fetching ModulePermissions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack and reported as 500, with the
                // exception message appended to the response text.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred while fetching ModulePermissions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred. " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns one page of users whose role is not Customer, Rider or Kitchen, ordered by Name.
        /// key selects the searched field (Name, Email or Role name, parsed case-insensitively) and
        /// search is the substring to look for. An empty page gives 404.
        /// </summary>
        public async Task<ResponseDto<Response<List<UserWithRoleDto>>>> GetAllUsersWithRoleAsync(
            PaginationFilter filter,
            string? key,
            string? search,
            CancellationToken cancellationToken)
        {
            try
            {
                // A fresh filter built from only the page number and size. This copy is passed to
                // the repository and also used for the currentPage and pageSize echoed back.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // Filter users by role IDs that are not Customer, Rider or Kitchen
                Expression<Func<User, bool>>? filterByRole = query =>
                !(query.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key ||
                    query.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key ||
                    query.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key);

                // Apply a search filter based on the search key
                if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var searchKey) && !string.IsNullOrWhiteSpace(search))
                {
                    // Each search branch repeats the role exclusion because the new expression
                    // replaces filterByRole instead of being combined with it. For example, key
                    // "email" with search "ann" keeps users whose Email contains "ann" and whose
                    // role is none of the three. If key does not parse or search is blank, the
                    // role-only filter stays, and any other enum value falls back to it through
                    // the discard arm.
                    filterByRole = searchKey switch
                    {
                        GlobalEnums.SearchAll.Name => k => k.Name.Contains(search) &&
                            !(k.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key),
                        GlobalEnums.SearchAll.Email => k => k.Email.Contains(search) &&
                            !(k.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key),
                        GlobalEnums.SearchAll.Role => k => k.Role.Name.Contains(search) &&
                            !(k.RoleId == SolvonoInitialData.SolvonoRoles.Customer_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Rider_Role_Key ||
                              k.RoleId == SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key),
                        _ => filterByRole
                    };
                }


                // Define how to sort results
                Func<IQueryable<User>, IOrderedQueryable<User>>? orderBy = query => query.OrderBy(u => u.Name);

                // Returns the rows for the requested page together with the total count of
                // matching rows, which drives the paging metadata.
                var (result, totalCount) = await _userRepo.GetAllUsersWithRoleAsync(
                    filterByRole,
                    orderBy,
                    validFilter,
                    asNoTracking: false,
                    cancellationToken);



                // Any empty result, including a page number with no rows, is reported as 404
                // rather than as 200 with an empty list.
                if (result == null || !result.Any())
                {
                    return new ResponseDto<Response<List<UserWithRoleDto>>>
                    {
                        Status = 404,
                        Message = "No users found!",
                    };
                }

                // The helper derives totalPages, hasPrevious and hasNext from the rows, the filter
                // and totalCount; only those values and the rows are taken from it.
                var users = _paginationHelpers.CreatePagedResponse(result, validFilter, totalCount);

                // Copies the helper's output into a new Response, taking the current page and page
                // size from validFilter.
                var pagedResponse = new Response<List<UserWithRoleDto>>
                {
                    ResponseData = users.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = users.totalCount,
                    totalPages = users.totalPages,
                    hasPrevious = users.hasPrevious,
                    hasNext = users.hasNext
                };

                return new ResponseDto<Response<List<UserWithRoleDto>>>
                {
                    Status = 200,
                    Message = "Users with roles retrieved successfully.",
                    Data = pagedResponse
                };
            }
            catch (OperationCanceledException)
            {
                // This method opens no transaction, so the catch blocks only log and build a
                // response.
                _logger.Error("Operation was canceled during fetching users.");
                return new ResponseDto<Response<List<UserWithRoleDto>>>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the 500 response here keeps the exception details out
                // of the message and puts them only in the log.
                _logger.Error($"An unexpected error occurred while fetching users: {ex}");
                return new ResponseDto<Response<List<UserWithRoleDto>>>
                {
                    Status = 500,
                    Message = "An unexpected error occurred while fetching users."
                };
            }
        }

        //delete the user based on the userid
        public async Task<ResponseDto<bool>> DeleteInvitedUserAsync(Guid userId, CancellationToken cancellationToken)
        {
            // Data keeps bool's default false on the 404 path and becomes true only after the
            // commit succeeds.
            var response = new ResponseDto<bool>();

            // Opened outside the try so that the not-found branch and both catch blocks can roll
            // it back.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                // Check if user exists
                var userExists = await _userRepo.GetHasAnyAsync(query => query.Id == userId, cancellationToken);

                // An id with no matching user gets 404 and no delete is attempted.
                if (!userExists)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "User not found.";
                    return response;
                }

                // Delete user
                await _userRepo.DeleteAsync(userId, cancellationToken);
                // The delete becomes permanent only once SaveChangesAsync and CommitAsync both
                // complete; an exception in either lands in the catch blocks.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                response.Status = 200;
                response.Message = "User deleted successfully.";
                response.Data = true;
            }
            catch (OperationCanceledException)
            {
                // On cancellation or error, Data is set to false explicitly alongside the status.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during user deletion.");
                response.Status = 408;
                response.Message = "Operation timed out.";
                response.Data = false;
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred while deleting the user.");
                response.Status = 500;
                response.Message = $"An unexpected error occurred: {ex.Message}";
                response.Data = false;
            }

            return response;
        }


        /// <summary>
        /// Sets the Status of the user identified by dto.Id and stamps UpdatedAt. The caller's JWT
        /// must carry a GUID user id, otherwise the result is 401 before any lookup. This method
        /// saves through SaveChangesAsync without beginning a transaction, and Data is never set.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateUserStatusAsync(UserStatusUpdateDto dto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();

            try
            {

                var userIdentifier = await _jwtToken.ExtractUserId(cancellationToken);
                // A user id in the token that is missing or not a GUID fails TryParse and returns
                // 401.
                if (!Guid.TryParse(userIdentifier, out var userId))
                {
                    _logger.Error($"\n\n supeeradmin rolemgt: UpdateUserStatusAsync Invalid GUID! UserId: {userId}");

                    response.Status = 401;
                    response.Message = "Invalid user ID format!";

                    return response;
                }

                // The target user comes from the DTO, not from the token; an unknown id returns
                // 404.
                var user = await _userRepo.GetByIdAsync(dto.Id, cancellationToken: cancellationToken);
                if (user == null)
                {
                    response.Status = 404;
                    response.Message = "User not found!";

                    return response;
                }

                // A C# enum cast does no range check, so any numeric value in dto.status is stored
                // as that UserStatus value.
                user.Status = (GlobalEnums.UserStatus)dto.status;
                user.UpdatedAt = DateTime.UtcNow;

                _userRepo.UpdateAsync(user);
                // This call is what persists the status and timestamp change.
                await _unitOfWork.SaveChangesAsync(cancellationToken);


                response.Status = 200;
                response.Message = "User updated successfully.";

            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during updating User.");
                response.Status = 408;
                response.Message = "Operation timed out.";

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during updating User.");
                response.Status = 500;
                response.Message = $"An unexpected error occurred: {ex.Message}";
            }

            return response;
        }

        /// <summary>
        /// Changes the name and role of an existing user inside a transaction. It returns 404 when
        /// the id is unknown, and true in Data only after commit.
        /// </summary>
        public async Task<ResponseDto<bool>> UpdateInvitedUserAsync(UpdateUserDTO userUpdateDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<bool>();

            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            try
            {
                // Check if the user exists
                var user = await _userRepo.GetByIdAsync(userUpdateDto.Id, cancellationToken: cancellationToken);
                // The not-found path rolls back the transaction opened above before returning 404.
                if (user == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 404;
                    response.Message = "User not found.";
                    return response;
                }

                // Update user fields
                user.Name = userUpdateDto.Name ?? user.Name; // Update only if provided
                // The role is always overwritten, unlike Name, so a caller that only renames must
                // still send the user's current RoleId.
                user.RoleId = userUpdateDto.RoleId;

                user.UpdatedAt = DateTime.UtcNow; // Timestamp the update

                // Save changes
                await _userRepo.UpdateAsync(user, cancellationToken);
                // Save, then commit; a failure in either leaves Data false and triggers the
                // rollback in the catch blocks.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                response.Status = 200;
                response.Message = "User updated successfully.";
                response.Data = true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation rolls back and returns 408 with Data false.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during user update.");
                response.Status = 408;
                response.Message = "Operation timed out.";
                response.Data = false;
            }
            catch (Exception ex)
            {
                // Other exceptions roll back and return 500 with the exception message.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred while updating the user.");
                response.Status = 500;
                response.Message = $"An unexpected error occurred: {ex.Message}";
                response.Data = false;
            }

            return response;
        }

        /// <summary>
        /// Read-only lookup that returns the repository's UserWithRoleDto for the id, or 404 when
        /// it yields null. It opens no transaction.
        /// </summary>
        public async Task<ResponseDto<UserWithRoleDto>> GetByInvitedUserIdAsync(Guid userId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<UserWithRoleDto>();

            try
            {
                // Fetch user by ID
                var userResult = await _userRepo.GetByUserWitRoleAsync(userId, cancellationToken: cancellationToken);

                if (userResult == null)
                {
                    response.Status = 404;
                    response.Message = "User not found.";
                    return response;
                }


                // Success response
                response.Status = 200;
                response.Message = "User fetched successfully.";
                // The repository's DTO is returned as is, with no further mapping in this method.
                response.Data = userResult;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as 408; no state has changed, so there is nothing to
                // undo.
                _logger.Error("Operation was canceled during fetching user by ID.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the exception and returned as 500 with its
                // message.
                _logger.Error(ex, "An unexpected error occurred while fetching user by ID.");
                response.Status = 500;
                response.Message = $"An unexpected error occurred: {ex.Message}";
            }

            return response;
        }





        #region Helpers method
        /// <summary>
        /// Wraps the address, subject and body in an EmailModel (fourth argument true) and returns
        /// the email service's bool unchanged. A false return is how AddNewInvitedUser detects
        /// failure, while exceptions from SendEmail propagate to that method's catch blocks.
        /// </summary>
        private async Task<bool> SendWelcomeEmailAsync(string email, string subject, string message, CancellationToken cancellationToken)
        {
            var emailModel = new EmailModel(email, subject, message, true);

            return await _emailServices.SendEmail(emailModel, cancellationToken);
        }
        #endregion
    }
}
