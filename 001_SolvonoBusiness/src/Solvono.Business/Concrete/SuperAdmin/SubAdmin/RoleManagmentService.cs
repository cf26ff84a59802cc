/*
 * Manages roles and their per-module permission rows, and reports every outcome as a ResponseDto
 * whose Status holds an HTTP-style code instead of throwing. Every method except the paged role
 * listing first reads the caller's id from the JWT and answers 401 when it is not a GUID. Methods
 * then check the role, user or permission repositories before changing anything. Single-step
 * writes end with one SaveChangesAsync on the unit of work, while the permission update and the
 * role delete run inside a transaction that each exit path either commits or rolls back.
 * Cancellation maps to 408 and any other exception to 500.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin.SubAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete.SuperAdmin.SubAdmin
{
    /// <summary>
    /// Each public method builds its own ResponseDto, catches its own exceptions and never
    /// rethrows, so callers learn about success or failure only from Status and Message.
    /// </summary>
    public class RoleManagmentService : BaseService, IRoleManagmentService
    {
        #region Ctor
        /// <summary>
        /// Role table access: existence and name-uniqueness checks, lookups by id, inserts, updates
        /// and deletes of Role rows.
        /// </summary>
        private readonly IGenericRepository<Role> _RoleRepository;
        /// <summary>
        /// Besides reading and writing RoleModulePermission rows, this repository also serves the
        /// paged role-with-permissions list and both dropdown lists.
        /// </summary>
        private readonly IRoleModulePermissionRepository _permissionRep;
        private readonly IGenericRepository<Module> _moduleRep;
        /// <summary>
        /// Turns a page of mapped DTOs plus the total record count into page metadata; only
        /// GetAllModulePermissionsAsync uses it.
        /// </summary>
        private readonly IPaginationHelper _paginationHelpers;
        /// <summary>
        /// Only used to block deleting a role while users are still assigned to it.
        /// </summary>
        private readonly IUserRepository _userRepo;

        /// <summary>
        /// The unit of work, JWT reader, mapper, time-zone helper and logger go to BaseService,
        /// which provides the _unitOfWork, _jwtToken, _mapper and _logger members used below; the
        /// remaining dependencies are kept in this class's fields.
        /// </summary>
        public RoleManagmentService(IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger, IGenericRepository<Role> RoleRepository, IGenericRepository<Module> ModuleRepository, IRoleModulePermissionRepository permissionRepository, IPaginationHelper paginationHelper, IUserRepository userRepository) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _RoleRepository = RoleRepository;
            _permissionRep = permissionRepository;
            _moduleRep = ModuleRepository;
            _paginationHelpers = paginationHelper;
            _userRepo = userRepository;
        }
        #endregion

        /// <summary>
        /// Creates a role from a bare name after checking that no role already has that exact name;
        /// a duplicate yields 400, and success yields 200 with no Data.
        /// </summary>
        public async Task<ResponseDto<string>> AddRoleAsync(string Name, CancellationToken cancellationToken)
        {
            // One response object is filled by whichever path runs, including the catch blocks,
            // and is returned at the end.
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                // The caller's id comes from the current JWT and becomes CreatedBy on the new
                // role, so a token whose id is not a GUID stops the request with 401 before any
                // query runs.
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid AddedBy))
                {
                    _logger.Error($"\n\n AddRoleAsync Invalid GUID! UserId: {AddedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation of Role
                // Validate Role  Name exists
                var domainExists = await _RoleRepository.GetHasAnyAsync(query => query.Name == Name, cancellationToken);
                // The check runs before the insert so a duplicate returns 400 instead of reaching
                // the database; this method does not reject an empty Name.
                if (domainExists)
                {
                    response.Status = 400;
                    response.Message = "Role already found!";
                    return response;
                }
                #endregion

                // This relies on the mapper having a map from string to Role; CreatedBy is set
                // afterwards because the name string carries no user.
                Role newRole = _mapper.Map<Role>(Name);
                newRole.CreatedBy = AddedBy;

                await _RoleRepository.AddAsync(newRole, cancellationToken);
                // The role is added and the unit of work's SaveChangesAsync is awaited; a failure
                // in either step lands in the general catch as 500.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Role added successfully.";
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token is reported as 408, separate from other failures;
                // C# requires this specific catch to come before the general Exception catch.
                _logger.Error("Operation was canceled during adding Role.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during adding Role.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

     

        /// <summary>
        /// Renames an existing role. It returns 404 when dto.Id matches no role and 400 when
        /// another role already uses dto.Name; otherwise it changes the loaded entity and saves it.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateRoleAsync(RoleUpdateDto dto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n UpdateRoleAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation of Role
                // Validate Role exists
                var doaminExists = await _RoleRepository.GetByIdAsync(dto.Id, cancellationToken: cancellationToken);

                // GetByIdAsync yields the role or null; null means the id is unknown.
                if (doaminExists == null)
                {
                    response.Status = 404;
                    response.Message = "Role not found!";
                    return response;
                }

                // Validate No other role has the same name
                var fundExists = await _RoleRepository.GetHasAnyAsync(query => query.Name == dto.Name && query.Id != dto.Id, cancellationToken);

                // The query excludes dto.Id, so keeping the current name passes. Renaming role A
                // from "Admin" to "Admin" finds no other match, while renaming it to a name held
                // by role B returns 400.
                if (fundExists)
                {
                    response.Status = 400;
                    response.Message = "Another role with the same name already exists!";
                    return response;
                }
                #endregion
                // The entity loaded above is changed in place, and UpdatedAt is stamped in UTC
                // directly rather than through the time-zone helper.
                doaminExists.Name = dto.Name;
                doaminExists.UpdatedAt = DateTime.UtcNow;
                _RoleRepository.UpdateAsync(doaminExists);
                // SaveChangesAsync persists the rename; any failure here surfaces as 500 with the
                // exception message appended.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Role updated successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during updating Role.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during updating Role.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }

      

        /// <summary>
        /// Sets a role's IsActive flag from dto.status. No name check is needed, and it returns the
        /// same success message as UpdateRoleAsync.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateRoleStatusAsync(RoleStatusUpdateDto dto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n UpdateRoleStatusAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation of Role
                // Validate Role exists
                var doaminExists = await _RoleRepository.GetByIdAsync(dto.Id, cancellationToken: cancellationToken);

                // Only an unknown id is rejected, and it gets 404 as in UpdateRoleAsync.
                if (doaminExists == null)
                {
                    response.Status = 404;
                    response.Message = "Role not found!";
                    return response;
                }
               

                #endregion
                // dto.status is written as given, so setting an already active role to active
                // still saves and returns 200.
                doaminExists.IsActive = dto.status;
                doaminExists.UpdatedAt = DateTime.UtcNow;
                _RoleRepository.UpdateAsync(doaminExists);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Role updated successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during updating Role.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during updating Role.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Inserts the first set of module permissions for a role. It refuses with 400 when the
        /// repository already reports permissions for dto.RoleId, so later changes go through
        /// UpdateRoleWithPermissionsAsync. Each DTO entry becomes one RoleModulePermission row that
        /// copies the seven flags.
        /// </summary>
        public async Task<ResponseDto<string>> CreateRoleWithPermissionsAsync(RolePermissionDto dto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n CreateRoleWithPermissionsAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation of Role
                // Validate Role exists
                var roleExists = await _permissionRep.HasRoleModulePermissionsAsync(dto.RoleId, cancellationToken);

                // A role that already has permission rows is refused here instead of receiving a
                // second set of rows.
                if (roleExists)
                {
                    response.Status = 400;
                    response.Message = "Role permissions already exist for the specified RoleId.";
                    return response; 
                }

                #endregion

                // Add RoleModulePermissions
                var newPermissions = new List<RoleModulePermission>();
                // đto is true only when Permissions is non-null and has at least one entry. An
                // empty or null list leaves newPermissions empty; that empty list is still passed
                // to the repository, and the call returns 200.
                var đto = dto?.Permissions != null && dto.Permissions.Any();
                if (đto)
                {
                    foreach (var permission in dto.Permissions)
                    {
                        // Flags map one to one from the DTO's names to the entity's underscored
                        // names. A new flag has to be added here and in both branches of
                        // UpdateRoleWithPermissionsAsync to stay consistent.
                        var roleModulePermission = new RoleModulePermission
                        {
                            RoleId = dto.RoleId,
                            ModuleId = permission.ModuleId,
                            Is_View = permission.IsView,
                            Is_Delete = permission.IsDelete,
                            Is_Block_UnBlock = permission.IsBlock_UnBlock,
                            Is_Accept_Reject = permission.IsAccept_Reject,
                            Is_Active_InActive = permission.IsActive_InActive,
                            Is_Create_Update = permission.IsCreate_Update,
                            IsVerify_UnVerify = permission.IsVerify_Unverify
                        };
                        newPermissions.Add(roleModulePermission);
                    }
                }

               

                // All rows go to the repository in one call, and the single SaveChangesAsync that
                // follows writes them together.
                await _permissionRep.AddRoleModulePermissionsAsync(newPermissions, cancellationToken);

                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Roles and permissions created successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during adding Role and permissions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during adding Role and permissions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
     
        /// <summary>
        /// Replaces a role's permission set with the one in the DTO inside a transaction. Rows for
        /// modules in the DTO are updated or created, and rows for modules missing from it are
        /// deleted. For example, with existing rows for modules A and B and a DTO holding B and C,
        /// A is deleted, B's flags are updated and C is created.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateRoleWithPermissionsAsync(RolePermissionDto dto, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            // The transaction starts before the try, so a failure to begin is not caught here.
            // Once it has begun, every exit below either rolls it back or commits it, so it is
            // never left open.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    // Rolled back before the early return because the transaction is already open;
                    // the delete method below follows the same rule on each of its early returns.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n UpdateRoleWithPermissionsAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }


                // Get existing permissions for the role
                var existingPermissions = await _permissionRep.GetPermissionsByRoleIdAsync(dto.RoleId, cancellationToken);

                // New list to store updated or new permissions
                var permissionsToKeep = new List<RoleModulePermission>();

                // Create a HashSet for fast lookup of modules present in the incoming DTO
                var modulesInDto = dto.Permissions.Select(p => p.ModuleId).ToHashSet();

                // Update or add permissions from DTO
                var đto = dto?.Permissions != null && dto.Permissions.Any();
                // An empty Permissions list skips this loop and leaves permissionsToKeep empty,
                // while every existing row falls into permissionsToRemove below, so the role ends
                // up with no permissions.
                if (đto)
                {
                    foreach (var permission in dto.Permissions)
                    {
                        // Matching uses ModuleId only. If a ModuleId appears twice in the DTO, the
                        // same existing row is updated twice (the last entry wins) and added to
                        // permissionsToKeep twice.
                        var existingPermission = existingPermissions.FirstOrDefault(p => p.ModuleId == permission.ModuleId);
                        if (existingPermission != null)
                        {
                            // Update existing permission
                            existingPermission.Is_View = permission.IsView;
                            existingPermission.Is_Delete = permission.IsDelete;
                            existingPermission.Is_Block_UnBlock = permission.IsBlock_UnBlock;
                            existingPermission.Is_Create_Update = permission.IsCreate_Update;
                            existingPermission.Is_Accept_Reject = permission.IsAccept_Reject;
                            existingPermission.Is_Active_InActive = permission.IsActive_InActive;
                            existingPermission.IsVerify_UnVerify = permission.IsVerify_Unverify;
                            // Existing rows keep their identity and RoleId; only the seven flags
                            // change.
                            permissionsToKeep.Add(existingPermission); // Mark this permission to keep
                        }
                        else
                        {
                            // Add new permission
                            var newPermission = new RoleModulePermission
                            {
                                RoleId = dto.RoleId,
                                ModuleId = permission.ModuleId,
                                Is_View = permission.IsView,
                                Is_Delete = permission.IsDelete,
                                Is_Block_UnBlock = permission.IsBlock_UnBlock,
                                Is_Active_InActive = permission.IsActive_InActive,
                                Is_Accept_Reject = permission.IsAccept_Reject,
                                Is_Create_Update = permission.IsCreate_Update,
                                IsVerify_UnVerify = permission.IsVerify_Unverify
                            };
                            // New rows are tied to dto.RoleId and join the same list as the
                            // updated ones.
                            permissionsToKeep.Add(newPermission);
                        }
                    }
                }
                

                // Remove old permissions that are no longer in the dto
                var permissionsToRemove = existingPermissions.Where(p => !modulesInDto.Contains(p.ModuleId)).ToList();
                // The HashSet lookup makes each membership check constant time; any existing row
                // whose module is absent from the DTO is deleted.
                await _permissionRep.DeleteRoleModulePermissionsAsync(permissionsToRemove, cancellationToken);

                // Save the updated and new permissions for the role
                await _permissionRep.UpdateRoleModulePermissionsAsync(dto.RoleId, permissionsToKeep, cancellationToken);

                // This method calls no SaveChangesAsync of its own; all writes above go through
                // the repository calls and are committed together here.
                await _unitOfWork.CommitAsync(cancellationToken);


                response.Status = 200;
                response.Message = "Roles and permissions updated successfully.";
            }
            catch (OperationCanceledException)
            {
                // Both catches roll back before building the response, undoing the deletes and
                // updates made so far.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during updating Role and permissions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during updating Role and permissions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred. " + ex.Message;
            }
            return response;
        }

     

        /// <summary>
        /// Deletes a role and its permission rows in one transaction, but only when no user still
        /// holds the role and the role exists; both refusals return 400 after rolling back.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteRoleWithPermissionsAsync(Guid roleId, CancellationToken cancellationToken)
        {
            ResponseDto<string> response = new ResponseDto<string>();
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    _logger.Error($"\n\n DeleteRoleWithPermissionsAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }


                // Get existing users for the role
                var IsExists = await _userRepo.HasGetUserWithRoleAsync(roleId, cancellationToken);

                // The user check runs before the existence check, so a role still assigned to
                // users is refused first, and an unknown id with no users gets the "Role Not
                // found!" 400.
                if (IsExists)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    response.Status = 400;
                    response.Message = "First You need to Delete All Users against this Role.";
                    return response;
                }

                #region Validation of Role
                // Validate Role exists
                var roleExists = await _RoleRepository.GetHasAnyAsync(query => query.Id == roleId, cancellationToken);

                if (!roleExists)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    response.Status = 400;
                    response.Message = "Role Not found!";
                    return response;
                }
                #endregion
                // Delete the role
                await _RoleRepository.DeleteAsync(roleId, cancellationToken);

                // Get existing permissions for the role
                var existingPermissions = await _permissionRep.GetPermissionsByRoleIdAsync(roleId, cancellationToken);               

                // Remove all permissions associated with the role
                var đto = existingPermissions.Any();
                // Permissions are read after the role delete call but before SaveChangesAsync, and
                // the delete call is skipped when the role has none.
                if (đto)
                {
                    await _permissionRep.DeleteRoleModulePermissionsAsync(existingPermissions, cancellationToken);
                }

                // One save writes the role delete and the permission deletes together, and the
                // commit then makes them permanent; any failure before the commit rolls all of it
                // back.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                await _unitOfWork.CommitAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Role and associated permissions deleted successfully.";

                // The success path returns from inside the try, so the final return only serves
                // the catch paths.
                return response;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);

                _logger.Error("Operation was canceled during deleting Role and permissions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);

                _logger.Error(ex, "An unexpected error occurred during deleting Role and permissions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred. " + ex.Message;
            }
            return response;
        }

    
        /// <summary>
        /// Returns the permission list of one role. It gives 404 with "Role not found!" for an
        /// unknown id, 404 with an empty list when the role has no permissions, and otherwise 200
        /// with the list.
        /// </summary>
        public async Task<ResponseDto<List<ModulePermissionDto>>> GetByRoleIdRoleModulePermissionsAsync(Guid Id, CancellationToken cancellationToken)
        {
            ResponseDto<List<ModulePermissionDto>> response = new ResponseDto<List<ModulePermissionDto>>();
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n GetByRoleIdRoleModulePermissionsAsync Invalid GUID! UserId: {UpdatedBy}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                #region Validation of Role
                // Validate Role exists
                var roleExists = await _RoleRepository.GetHasAnyAsync(query => query.Id == Id, cancellationToken);

                if (!roleExists)
                {
                    response.Status = 404;
                    response.Message = "Role not found!";
                    return response;
                }
                #endregion

                // The repository result is used directly as ModulePermissionDto items; no mapping
                // happens here.
                var permissions = await _permissionRep.GetAllPermissionsByRoleIdAsync(Id, cancellationToken);


                if (permissions == null || !permissions.Any())
                {
                    response.Status = 404;
                    response.Message = "No permissions found for the specified RoleId.";
                    // Data is set to an empty list rather than left null, so callers can iterate
                    // it even on this 404.
                    response.Data = new List<ModulePermissionDto>();
                    return response;
                }

                response.Status = 200;
                response.Message = "Permissions retrieved successfully.";
                // The cast succeeds only if the repository's result is a List<ModulePermissionDto>
                // instance at run time; any other collection type throws InvalidCastException,
                // which the general catch reports as 500.
                response.Data = (List<ModulePermissionDto>)permissions;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during fetching RoleModulePermissions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred while fetching RoleModulePermissions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred. " + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Pages through all permission rows, newest CreatedAt first with no role filter, maps them
        /// to ModulePermissionDto and wraps them with page metadata.
        /// </summary>
        public async Task<ResponseDto<Response<List<ModulePermissionDto>>>> GetAllModulePermissionsAsync(PaginationFilter filter, CancellationToken cancellationToken)
        {
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n GetAllModulePermissionsAsync Invalid GUID! UserId: {UpdatedBy}");
                    return new ResponseDto<Response<List<ModulePermissionDto>>>
                    {
                        Status = 401,
                        Message = "Invalid user ID format!"
                    };
                }

                // The filter is rebuilt from its page number and size, so the same object drives
                // both the query and the page metadata.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // filter: null applies no condition, and asNoTracking is set because the rows are
                // only read and mapped.
                var (permissions, totalRecords) = await _permissionRep.GetAllAsync(
                    filter: null,
                    orderBy: query => query.OrderByDescending(p => p.CreatedAt),
                    validFilter: validFilter,
                    asNoTracking: true,
                    cancellationToken: cancellationToken
                );

                // A page past the last one that comes back with no rows returns 404 rather than an
                // empty page with metadata.
                if (permissions == null || !permissions.Any())
                {
                    return new ResponseDto<Response<List<ModulePermissionDto>>>
                    {
                        Status = 404,
                        Message = "No ModulePermissions found!"
                    };
                }

                var moduleDtos = _mapper.Map<List<ModulePermissionDto>>(permissions);
                // The helper supplies totalCount, totalPages, hasPrevious and hasNext from
                // totalRecords, while currentPage and pageSize are copied from validFilter
                // directly.
                var responseData = _paginationHelpers.CreatePagedResponse(moduleDtos, validFilter, totalRecords);
                var response = new Response<List<ModulePermissionDto>>
                {
                    ResponseData = responseData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = responseData.totalCount,
                    totalPages = responseData.totalPages,
                    hasPrevious = responseData.hasPrevious,
                    hasNext = responseData.hasNext
                };

                return new ResponseDto<Response<List<ModulePermissionDto>>>
                {
                    Status = 200,
                    Message = response.ResponseData.Any() ? "ModulePermissions retrieved successfully." : "No ModulePermissions found!",
                    Data = response
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during fetching ModulePermissions.");
                return new ResponseDto<Response<List<ModulePermissionDto>>>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An unexpected error occurred while fetching ModulePermissions: " + ex.Message);
                return new ResponseDto<Response<List<ModulePermissionDto>>>
                {
                    Status = 500,
                    Message = "An unexpected error occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Lists roles with their permissions, paged and sorted by name, optionally filtered by a
        /// role-name substring. It does not read the JWT user id, so it has no 401 branch.
        /// </summary>
        public async Task<ResponseDto<Response<List<RolePermissionViewModel>>>> GetAllRoleModulePermissionsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            try
            {
                    // Starts from an always-true predicate, so without a usable search every role
                    // qualifies.
                    Expression<Func<Role, bool>> predicate = r => true;
              
                // The search applies only when key parses, ignoring case, to SearchAll.roleName
                // and search has non-whitespace text. For example, key "RoleName" with search
                // "adm" keeps roles whose Name contains "adm", while any other key or a blank
                // search lists all roles.
                if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var parsedKey) &&
                    !string.IsNullOrWhiteSpace(search) &&
                    parsedKey == GlobalEnums.SearchAll.roleName)
                {
                    predicate = k => k.Name.Contains(search);
                }

                // The predicate and ordering are written against Role and passed to the permission
                // repository, which returns RolePermissionViewModel items plus a total record
                // count.
                var (roles, totalRecords) = await _permissionRep.GetRolesFromRoleModulePermissionAsync(
                    filter: predicate,
                    orderBy: q => q.OrderBy(r => r.Name),
                    validFilter: filter,
                    asNoTracking: true,
                    cancellationToken: cancellationToken
                );

                if (roles == null || !roles.Any())
                {
                    return new ResponseDto<Response<List<RolePermissionViewModel>>>
                    {
                        Status = 404,
                        Message = "No roles found!"
                    };
                }

                // Page metadata is computed here rather than by the pagination helper, using the
                // incoming filter as given. With 45 roles and PageSize 10, totalPages is ceil(4.5)
                // = 5; page 1 has hasPrevious false and hasNext true, and page 5 has hasNext
                // false.
                var response = new Response<List<RolePermissionViewModel>>()
                {
                    ResponseData = roles,
                    currentPage = filter.PageNumber,
                    pageSize = filter.PageSize,
                    totalCount = totalRecords,
                    totalPages = (int)Math.Ceiling(totalRecords / (double)filter.PageSize),
                    hasPrevious = filter.PageNumber > 1,
                    hasNext = filter.PageNumber < (int)Math.Ceiling(totalRecords / (double)filter.PageSize)
                };

                return new ResponseDto<Response<List<RolePermissionViewModel>>>
                {
                    Status = 200,
                    Message = "Roles with permissions retrieved successfully.",
                    Data = response
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled while fetching role permissions.");
                return new ResponseDto<Response<List<RolePermissionViewModel>>>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Logs the full exception but returns a fixed message without the exception text.
                _logger.Error($"An unexpected error occurred while fetching role permissions: {ex}");
                return new ResponseDto<Response<List<RolePermissionViewModel>>>
                {
                    Status = 500,
                    Message = "An unexpected error occurred while fetching role permissions."
                };
            }
        }

        /// <summary>
        /// Returns the role dropdown list from the permission repository after the 401 user check,
        /// with no paging; an empty result is still 200.
        /// </summary>
        public async Task<ResponseDto<List<RoleDDL>>> GetRoleDDL(CancellationToken cancellationToken = default)
        {
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n GetRoleDDL Invalid GUID! UserId: {UpdatedBy}");
                    return new ResponseDto<List<RoleDDL>>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }

                var records = await _permissionRep.GetRoleDDLAsync(cancellationToken);


                // The cast needs the repository result to be a List<RoleDDL> at run time;
                // otherwise the general catch returns 500.
                return new ResponseDto<List<RoleDDL>>
                {
                    Data = (List<RoleDDL>)records,
                    Message = "Roles fetched successfully",
                    Status = 200
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during RoleData.");
                return new ResponseDto<List<RoleDDL>>
                {
                    Message = "Operation timed out.",
                    Status = 408
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retreving the Role: " + ex.Message);
                return new ResponseDto<List<RoleDDL>>
                {
                    Message = "An error occurred while retrieving Role: " + ex.Message,
                    Status = 500
                };
            }
        }

        /// <summary>
        /// Mirrors GetRoleDDL for modules, reading from the permission repository rather than the
        /// module repository.
        /// </summary>
        public async Task<ResponseDto<List<ModuleDDL>>> GetModuleDDL(CancellationToken cancellationToken = default)
        {
            try
            {
                string UserID = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserID, out Guid UpdatedBy))
                {
                    _logger.Error($"\n\n GetModuleDDL Invalid GUID! UserId: {UpdatedBy}");
                    return new ResponseDto<List<ModuleDDL>>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }

                var records = await _permissionRep.GetModuleDDLAsync(cancellationToken);


                // As in GetRoleDDL, the result must be a List<ModuleDDL> at run time, and an empty
                // list still returns 200.
                return new ResponseDto<List<ModuleDDL>>
                {
                    Data = (List<ModuleDDL>)records,
                    Message = "Modules fetched successfully",
                    Status = 200
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during ModuleData.");
                return new ResponseDto<List<ModuleDDL>>
                {
                    Message = "Operation timed out.",
                    Status = 408
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retreving the Module: " + ex.Message);
                return new ResponseDto<List<ModuleDDL>>
                {
                    Message = "An error occurred while retrieving Module: " + ex.Message,
                    Status = 500
                };
            }
        }
    }
}
