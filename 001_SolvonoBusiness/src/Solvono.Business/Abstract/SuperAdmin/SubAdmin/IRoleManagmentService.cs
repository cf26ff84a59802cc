/*
 * Declares the contract for managing roles and their per-module permissions: adding, renaming,
 * creating or updating with permissions, deleting, and changing status, plus dropdown and paged
 * permission reads. Every method is asynchronous, takes a CancellationToken and wraps its outcome
 * in ResponseDto. Paged reads take a PaginationFilter and nest the list inside a Response.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin.SubAdmin
{
    public interface IRoleManagmentService
    {
        Task<ResponseDto<string>> AddRoleAsync(string Name, CancellationToken cancellationToken);
        Task<ResponseDto<string>> UpdateRoleAsync(RoleUpdateDto dto, CancellationToken cancellationToken);
        /// <summary>
        /// Create and update share RolePermissionDto, so one payload shape carries a role together
        /// with its module permissions in both directions.
        /// </summary>
        Task<ResponseDto<string>> CreateRoleWithPermissionsAsync(RolePermissionDto dto, CancellationToken cancellationToken);
        Task<ResponseDto<string>> UpdateRoleWithPermissionsAsync(RolePermissionDto dto, CancellationToken cancellationToken);
        Task<ResponseDto<string>> DeleteRoleWithPermissionsAsync(Guid roleId, CancellationToken cancellationToken);
        Task<ResponseDto<List<ModulePermissionDto>>> GetByRoleIdRoleModulePermissionsAsync(Guid roleId, CancellationToken cancellationToken);
        /// <summary>
        /// Only the two dropdown reads default their token, so callers may omit it there.
        /// </summary>
        Task<ResponseDto<List<RoleDDL>>> GetRoleDDL(CancellationToken cancellationToken = default);
        Task<ResponseDto<List<ModuleDDL>>> GetModuleDDL(CancellationToken cancellationToken = default);
        Task<ResponseDto<Response<List<ModulePermissionDto>>>> GetAllModulePermissionsAsync(PaginationFilter filter, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike GetAllModulePermissionsAsync, this paged read also takes key and search strings
        /// beside the filter.
        /// </summary>
        Task<ResponseDto<Response<List<RolePermissionViewModel>>>> GetAllRoleModulePermissionsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken);
        Task<ResponseDto<string>> UpdateRoleStatusAsync(RoleStatusUpdateDto dto, CancellationToken cancellationToken);
    }
}
