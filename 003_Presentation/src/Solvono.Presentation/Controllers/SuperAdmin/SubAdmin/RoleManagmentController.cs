/*
 * Exposes role and permission administration over HTTP under superadmin/role, for callers who meet
 * the AdminsOnlyPolicy authorization policy. Each action takes its bound input and the request's
 * cancellation token, awaits the matching IRoleManagmentService method and returns that method's
 * ResponseDto unchanged. Success flags, messages and paging therefore all come from the service,
 * and the controller adds no validation, mapping or state of its own.
 */
using Solvono.Business.Abstract.SuperAdmin.SubAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.SubAdmin
{
    /// <summary>
    /// The policy covers every action here. ASP.NET Core looks it up by this exact name, so it must
    /// be registered with the authorization options or each request fails with an exception.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/role")]
    public class RoleManagmentController : ControllerBase
    {
        /// <summary>
        /// Set once by dependency injection; every role, permission and module lookup goes through
        /// it.
        /// </summary>
        private readonly IRoleManagmentService roleManagmentService;
        public RoleManagmentController(IRoleManagmentService roleManagmentService)
        {
            this.roleManagmentService = roleManagmentService;
        }
        /// <summary>
        /// Name is a simple parameter with no source attribute, so it is read from the query
        /// string, for example POST superadmin/role?Name=Editor.
        /// </summary>
        [HttpPost]
        public async Task<ResponseDto<string>> AddRoleAsync(string Name, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.AddRoleAsync(Name, cancellationToken);
            return response;
        }
        [HttpPut]
        public async Task<ResponseDto<string>> UpdateRoleAsync(RoleUpdateDto dto, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.UpdateRoleAsync(dto, cancellationToken);
            return response;
        }
        [HttpPut("status")]
        public async Task<ResponseDto<string>> UpdateRoleStatusAsync(RoleStatusUpdateDto dto, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.UpdateRoleStatusAsync(dto, cancellationToken);
            return response;
        }
        [HttpPost("add-permissions")]
        public async Task<ResponseDto<string>> CreateRoleWithPermissionsAsync([FromBody] RolePermissionDto rolePermissionDto, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.CreateRoleWithPermissionsAsync(rolePermissionDto, cancellationToken);
            return response;
        }
        /// <summary>
        /// Takes the same RolePermissionDto as the add-permissions action; only the verb and route
        /// decide whether the service creates or updates.
        /// </summary>
        [HttpPut("update-permissions")]
        public async Task<ResponseDto<string>> UpdateRoleWithPermissionsAsync([FromBody] RolePermissionDto rolePermissionDto, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.UpdateRoleWithPermissionsAsync(rolePermissionDto, cancellationToken);
            return response;
        }
        /// <summary>
        /// Id comes from the query string, as in DELETE superadmin/role/delete?Id=...; a missing
        /// value binds as Guid.Empty.
        /// </summary>
        [HttpDelete("delete")]
        public async Task<ResponseDto<string>> DeleteRoleWithPermissionsAsync(Guid Id, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.DeleteRoleWithPermissionsAsync(Id, cancellationToken);
            return response;
        }
        /// <summary>
        /// Unlike delete, the role id here is a route segment, as in superadmin/role/getby/{guid}.
        /// </summary>
        [HttpGet("getby/{id}")]
        public async Task<ResponseDto<List<ModulePermissionDto>>> GetByRoleIdRoleModulePermissionsAsync([FromRoute] Guid id, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.GetByRoleIdRoleModulePermissionsAsync(id, cancellationToken);
            return response;
        }
        [HttpGet("getall-permissions")]
        public async Task<ResponseDto<Response<List<ModulePermissionDto>>>> GetAllModulePermissionsAsync([FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.GetAllModulePermissionsAsync(filter, cancellationToken);
            return response;
        }
        /// <summary>
        /// The PaginationFilter properties bind from the query string alongside key and search,
        /// which go to the service untouched.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<RolePermissionViewModel>>>> GetAllRoleModulePermissionsAsync([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            var response = await roleManagmentService.GetAllRoleModulePermissionsAsync(filter, key, search, cancellationToken);
            return response;
        }
        /// <summary>
        /// The default lets the method be called directly without a token; over HTTP the framework
        /// supplies the request's abort token.
        /// </summary>
        [HttpGet("roleddl")]
        public async Task<ResponseDto<List<RoleDDL>>> GetRoleDDL(CancellationToken cancellationToken = default)
        {
            var response = await roleManagmentService.GetRoleDDL(cancellationToken);
            return response;
        }
        [HttpGet("access")]
        public async Task<ResponseDto<List<ModuleDDL>>> GetModuleDDL(CancellationToken cancellationToken = default)
        {
            var response = await roleManagmentService.GetModuleDDL(cancellationToken);
            return response;
        }
    }
}
