/*
 * Reads and writes role-to-module permission rows through the EF Core context, and also reads the
 * role and module lookups used with them. The add and delete methods only stage changes on the
 * context, so the caller must save them, while the update method saves by itself. The paged
 * readers count matching rows before skipping, so the total covers every match and not just the
 * returned page. The dropdown readers turn any failure into an empty sequence, whereas the
 * role-permission listing wraps failures in a new exception.
 */
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class RoleModulePermissionRepository : GenericRepository<RoleModulePermission>, IRoleModulePermissionRepository
    {
        /// <summary>
        /// Holds the same context that is passed to the base class, so the methods can query typed
        /// sets such as Roles and Modules directly.
        /// </summary>
        private readonly ApplicationDbContext _dbContext;
        public RoleModulePermissionRepository(ApplicationDbContext context) : base(context)
        {
            _dbContext = context;
        }

        public async Task AddRoleModulePermissionsAsync(IEnumerable<RoleModulePermission> roleModulePermissions, CancellationToken cancellationToken)
        {
            // AddRangeAsync only marks the entities as Added, and nothing reaches the database
            // until SaveChanges is called on this context.
            await _dbContext.RoleModulePermissions.AddRangeAsync(roleModulePermissions, cancellationToken);
        }

        public async Task<IEnumerable<RoleModulePermission>> GetPermissionsByRoleIdAsync(Guid roleId, CancellationToken cancellationToken)
        {

            // An empty Guid throws an ArgumentException instead of returning an empty list, so
            // callers must pass a real role id.
            if (roleId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Role ID.", nameof(roleId));
            }

            // Module is loaded with each row, but AsNoTracking means edits to the returned
            // entities are not picked up by a later SaveChanges.
            var permissions = await _dbContext.RoleModulePermissions
                .Where(p => p.RoleId == roleId)
                .Include(p => p.Module)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            return permissions;
        }
        public async Task<IEnumerable<ModulePermissionDto>> GetAllPermissionsByRoleIdAsync(Guid roleId, CancellationToken cancellationToken)
        {
            if (roleId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Role ID.", nameof(roleId));
            }

            // The projection reads Module.Name through the navigation, which EF translates into a
            // join. It also maps the entity's IsVerify_UnVerify to the DTO's IsVerify_Unverify.
            var permissions = await _dbContext.RoleModulePermissions
                                               .Where(p => p.RoleId == roleId)
                                               .Include(p => p.Module)
                                               .AsNoTracking()
                                               .Select(permission => new ModulePermissionDto
                                               {
                                                   RoleId = permission.RoleId,
                                                   ModuleId = permission.ModuleId,
                                                   ModuleName = permission.Module.Name,
                                                   IsView = permission.Is_View,
                                                   IsDelete = permission.Is_Delete,
                                                   IsBlock_UnBlock = permission.Is_Block_UnBlock,
                                                   IsAccept_Reject = permission.Is_Accept_Reject,
                                                   IsActive_InActive = permission.Is_Active_InActive,
                                                   IsCreate_Update = permission.Is_Create_Update,
                                                   IsVerify_Unverify = permission.IsVerify_UnVerify
                                               })
                                               .ToListAsync(cancellationToken);

            return permissions;
        }
        public async Task UpdateRoleModulePermissionsAsync(Guid roleId, IEnumerable<RoleModulePermission> updatedPermissions, CancellationToken cancellationToken)
        {
            // This query is tracked, unlike the readers, so the flag changes made below are
            // detected and written by SaveChanges.
            var existingPermissions = await _dbContext.RoleModulePermissions.Where(p => p.RoleId == roleId).ToListAsync(cancellationToken);

            // Incoming rows are split by whether their ModuleId already exists for the role. For
            // example, existing modules A and B with incoming A and C update A and add C, and B is
            // left unchanged.
            var permissionsToUpdate = updatedPermissions.Where(up => existingPermissions.Any(ep => ep.ModuleId == up.ModuleId)).ToList();
            var permissionsToAdd = updatedPermissions.Where(up => !existingPermissions.Any(ep => ep.ModuleId == up.ModuleId)).ToList();

            foreach (var permission in permissionsToUpdate)
            {
                // First cannot fail here, because permissionsToUpdate holds only rows whose
                // ModuleId matched. If several existing rows share that ModuleId, only the first
                // one is changed.
                var existingPermission = existingPermissions.First(p => p.ModuleId == permission.ModuleId);
                existingPermission.Is_View = permission.Is_View;
                existingPermission.Is_Delete = permission.Is_Delete;
                existingPermission.Is_Create_Update = permission.Is_Create_Update;
                existingPermission.Is_Accept_Reject = permission.Is_Accept_Reject;
                existingPermission.Is_Active_InActive = permission.Is_Active_InActive;
                existingPermission.Is_Block_UnBlock = permission.Is_Block_UnBlock;
                existingPermission.IsVerify_UnVerify = permission.IsVerify_UnVerify;
                // Update marks every column of the entity as modified, not just the flags copied
                // above.
                _dbContext.RoleModulePermissions.Update(existingPermission);
                // Each updated row is written by its own synchronous SaveChanges call, inside the
                // loop.
                _dbContext.SaveChanges();
            }

            // New rows are inserted as the caller supplied them, with whatever RoleId they carry,
            // and the roleId argument is not assigned to them.
            if (permissionsToAdd.Any())
            {
                await _dbContext.RoleModulePermissions.AddRangeAsync(permissionsToAdd, cancellationToken);
                _dbContext.SaveChanges();
            }


        }

        public async Task DeleteRoleModulePermissionsAsync(IEnumerable<RoleModulePermission> permissionsToDelete, CancellationToken cancellationToken)
        {
            // RemoveRange only marks the rows as Deleted. The method awaits nothing and runs
            // synchronously, so the caller must save afterwards.
            _dbContext.RoleModulePermissions.RemoveRange(permissionsToDelete);
        }

        public async Task<(List<RoleModulePermission>, int)> GetAllAsync(
    Expression<Func<RoleModulePermission, bool>> filter,
    Func<IQueryable<RoleModulePermission>, IOrderedQueryable<RoleModulePermission>>? orderBy,
    PaginationFilter validFilter, bool asNoTracking = true,
    CancellationToken cancellationToken = default)
        {
            // A null filter is replaced with one that matches every row, and tracking is chosen by
            // passing the asNoTracking flag, which is true by default, to ApplyTracking.
            var query = _dbContext.RoleModulePermissions.ApplyTracking(asNoTracking).Where(filter ?? (p => true));
            query = query.Include(p => p.Module);

            // When no ordering is given, the newest rows by CreatedAt come first, so the pages
            // have a stable order.
            query = orderBy?.Invoke(query) ?? query.OrderByDescending(p => p.CreatedAt);

            // The count runs on the filtered, unpaged query, so it is the total across all pages.
            var totalRecords = await query.CountAsync(cancellationToken);

            // Returning early when nothing matches skips the second query for the page.
            if (totalRecords == 0)
            {
                return (new List<RoleModulePermission>(), totalRecords);
            }

            var entities = await query
                .ApplyPagination(validFilter)
                .ToListAsync(cancellationToken);

            return (entities, totalRecords);
        }

        public async Task<(List<Role>, int)> GetAllRoleAsync(
      Expression<Func<Role, bool>>? filter = null,
      Func<IQueryable<Role>, IOrderedQueryable<Role>>? orderBy = null,
      PaginationFilter? validFilter = null,
      bool asNoTracking = false,
      CancellationToken cancellationToken = default)
        {
            try
            {
                // Unlike GetAllAsync, this starts from Roles, loads no navigations, and is tracked
                // unless asNoTracking is set.
                IQueryable<Role> query = _dbContext.Roles;

                if (filter != null)
                {
                    query = query.Where(filter);
                }

                if (asNoTracking)
                {
                    query = query.AsNoTracking();
                }

                if (orderBy != null)
                {
                    query = orderBy(query);
                }

                int totalRecords = await query.CountAsync(cancellationToken);

                if (validFilter != null)
                {
                    // With page 3 and size 10, this skips 20 rows and takes 10. Without a
                    // validFilter, every matching role is returned.
                    query = query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                 .Take(validFilter.PageSize);
                }

                var entities = await query.ToListAsync(cancellationToken);
                return (entities, totalRecords);
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        public async Task<List<RoleModulePermission>> GetAllAsyncDetail(Expression<Func<RoleModulePermission, bool>>? filter = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Neither Module nor any other navigation is loaded, and the query is always
                // no-tracking, whatever the caller needs.
                IQueryable<RoleModulePermission> query = _dbContext.Set<RoleModulePermission>();

                if (filter != null)
                {
                    query = query.Where(filter);
                }

                query = query.AsNoTracking();

                return await query.ToListAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<bool> HasRoleModulePermissionsAsync(Guid roleId, CancellationToken cancellationToken)
        {
            // AnyAsync translates into an existence check, so no permission rows are loaded into
            // memory.
            return await _dbContext.RoleModulePermissions.AsNoTracking().AnyAsync(rmp => rmp.RoleId == roleId, cancellationToken);
        }

        public async Task<IEnumerable<RoleDDL>> GetRoleDDLAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The superadmin, kitchen, customer and rider roles are left out of the dropdown,
                // and IsActive is exposed as Status.
                var roles = await _dbContext.Roles.AsNoTracking().Where(role => role.Id != SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key && role.Id != SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key && role.Id != SolvonoInitialData.SolvonoRoles.Customer_Role_Key && role.Id != SolvonoInitialData.SolvonoRoles.Rider_Role_Key).Select(role => new RoleDDL
                {
                    Id = role.Id,
                    Name = role.Name,
                    Status = role.IsActive
                }).ToListAsync(cancellationToken);

                return roles;
            }
            catch (OperationCanceledException)
            {
                // A cancellation, like any other error below, returns an empty list, so the caller
                // cannot tell a failure from having no roles.
                return Enumerable.Empty<RoleDDL>();
            }
            catch (Exception ex)
            {
                return Enumerable.Empty<RoleDDL>();
            }

        }
        public async Task<IEnumerable<ModuleDDL>> GetModuleDDLAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Every module is returned, carrying its Can_* flags and its Permission value for
                // the caller to read.
                var modules = await _dbContext.Modules.AsNoTracking()
            .Select(Module => new ModuleDDL
            {
                Id = Module.Id,
                Name = Module.Name,
                Can_Accept_Reject = Module.Can_Accept_Reject,
                Can_Active_InActive = Module.Can_Active_InActive,
                Can_Block_UnBlock = Module.Can_Block_UnBlock,
                Can_Create_Update = Module.Can_Create_Update,
                Can_Delete = Module.Can_Delete,
                Can_View = Module.Can_View,
                permission = Module.Permission,
                Can_Verify_UnVerify = Module.Can_Verify_UnVerify,
            }).ToListAsync(cancellationToken);

                return modules;
            }
            catch (OperationCanceledException)
            {
                return Enumerable.Empty<ModuleDDL>();
            }
            catch (Exception)
            {
                // Any failure yields an empty list instead of an exception, the same as in the
                // role dropdown.
                return Enumerable.Empty<ModuleDDL>();
            }
        }
        public async Task<(List<RolePermissionViewModel>, int)> GetRolesFromRoleModulePermissionAsync(
      Expression<Func<Role, bool>>? filter = null,
      Func<IQueryable<Role>, IOrderedQueryable<Role>>? orderBy = null,
      PaginationFilter? validFilter = null,
      bool asNoTracking = false,
      CancellationToken cancellationToken = default)
        {
            try
            {
                // Step 1: Base query with Role, RoleModulePermission, and Module
                var query = _dbContext.Roles
                    .Include(r => r.RoleModulePermissions)
                    .ThenInclude(rmp => rmp.Module)
                    .Where(r => r.Id != SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key && r.Id != SolvonoInitialData.SolvonoRoles.Customer_Role_Key && r.Id != SolvonoInitialData.SolvonoRoles.Rider_Role_Key) // Exclude specific roles
                    .AsQueryable();

                // Step 2: Apply filter
                if (filter != null)
                {
                    query = query.Where(filter);
                }

                // Step 3: Apply no-tracking
                if (asNoTracking)
                {
                    query = query.AsNoTracking();
                }

                // Step 4: Apply order by condition
                if (orderBy != null)
                {
                    query = orderBy(query);
                }

                // Step 5: Count total records
                int totalRecords = await query.CountAsync(cancellationToken);

                // Step 6: Apply pagination
                if (validFilter != null)
                {
                    // The page is applied to roles before the projection, so each role on the page
                    // carries its full permission list.
                    query = query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                 .Take(validFilter.PageSize);
                }

                // Step 7: Map entities to DTOs
                var rolesWithPermissions = await query
                    .Select(r => new RolePermissionViewModel
                    {
                        RoleId = r.Id,
                        RoleName = r.Name,
                        Status = r.IsActive,
                        Permissions = r.RoleModulePermissions.Select(p => new ModulePermissionViewModel
                        {
                            ModuleId = p.ModuleId,
                            ModuleName = p.Module != null ? p.Module.Name : string.Empty,
                            IsDelete = p.Is_Delete,
                            IsView = p.Is_View,
                            IsBlock_UnBlock = p.Is_Block_UnBlock,
                            IsAccept_Reject = p.Is_Accept_Reject,
                            IsActive_InActive = p.Is_Active_InActive,
                            IsCreate_Update = p.Is_Create_Update,
                            IsVerify_UnVeriy = p.IsVerify_UnVerify
                        }).ToList()
                    })
                    .ToListAsync(cancellationToken);

                // Return the data and total record count
                return (rolesWithPermissions, totalRecords);
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, but callers receive the base
                // Exception type.
                throw new Exception("An error occurred while retrieving roles and permissions.", ex);
            }
        }


    }


}
