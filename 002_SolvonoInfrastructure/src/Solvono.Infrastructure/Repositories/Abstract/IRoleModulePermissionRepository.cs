/*
 * Declares the data-access contract for permissions that link roles to modules. It covers bulk
 * add, update and delete of RoleModulePermission entities keyed by a role Guid. Its queries return
 * entities, ModulePermissionDto and RolePermissionViewModel projections, and ModuleDDL and RoleDDL
 * lists. Paged queries take a filter expression, an ordering function and a PaginationFilter, and
 * return a list paired with an int.
 */
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IRoleModulePermissionRepository
    {
        Task AddRoleModulePermissionsAsync(IEnumerable<RoleModulePermission> roleModulePermissions, CancellationToken cancellationToken);
        Task<IEnumerable<RoleModulePermission>> GetPermissionsByRoleIdAsync(Guid roleId, CancellationToken cancellationToken);
        Task<IEnumerable<ModulePermissionDto>> GetAllPermissionsByRoleIdAsync(Guid roleId, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the role id as a separate argument alongside the updated rows, rather than leaving
        /// it to be read from them.
        /// </summary>
        Task UpdateRoleModulePermissionsAsync(Guid roleId, IEnumerable<RoleModulePermission> updatedPermissions, CancellationToken cancellationToken);
        Task DeleteRoleModulePermissionsAsync(IEnumerable<RoleModulePermission> permissionsToDelete, CancellationToken cancellationToken);
        /// <summary>
        /// asNoTracking defaults to true here, while the Role-based paged queries below default it
        /// to false and make every argument optional.
        /// </summary>
        Task<(List<RoleModulePermission>, int)> GetAllAsync(Expression<Func<RoleModulePermission, bool>> filter, Func<IQueryable<RoleModulePermission>, IOrderedQueryable<RoleModulePermission>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<IEnumerable<ModuleDDL>> GetModuleDDLAsync(CancellationToken cancellationToken);
        Task<(List<Role>, int)> GetAllRoleAsync(Expression<Func<Role, bool>>? filter = null, Func<IQueryable<Role>, IOrderedQueryable<Role>>? orderBy = null, PaginationFilter? validFilter = null, bool asNoTracking = false, CancellationToken cancellationToken = default);
        Task<IEnumerable<RoleDDL>> GetRoleDDLAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Unlike GetAllAsync, this takes no paging or ordering and returns a plain list, and the
        /// signature allows a null filter.
        /// </summary>
        Task<List<RoleModulePermission>> GetAllAsyncDetail(Expression<Func<RoleModulePermission, bool>>? filter = null, CancellationToken cancellationToken = default);
        Task<bool> HasRoleModulePermissionsAsync(Guid roleId, CancellationToken cancellationToken);
        Task<(List<RolePermissionViewModel>, int)> GetRolesFromRoleModulePermissionAsync(Expression<Func<Role, bool>>? filter = null, Func<IQueryable<Role>, IOrderedQueryable<Role>>? orderBy = null, PaginationFilter? validFilter = null, bool asNoTracking = false, CancellationToken cancellationToken = default);
    }
}
