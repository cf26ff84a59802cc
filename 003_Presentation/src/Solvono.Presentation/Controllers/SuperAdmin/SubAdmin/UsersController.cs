/*
 * Manages invited admin users under superadmin/users through the user management service: invite a
 * new user, list users with role names, change status, update, delete and fetch one by id. Each
 * action hands its input to the matching service call and returns the ResponseDto it produces.
 * Adding a user yields a login response DTO rather than a plain acknowledgement.
 */
using Solvono.Business.Abstract.SuperAdmin.SubAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.SubAdmin
{
    /// <summary>
    /// The class carries no ApiController attribute, so automatic 400 responses and binding-source
    /// inference are off. Parameters without a source attribute fall back to the default MVC value
    /// providers.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/users/")]
    public class UsersController : ControllerBase
    {
        private readonly IUserManagmentService _userManagmentService;

        public UsersController(IUserManagmentService userManagmentService)
        {
            _userManagmentService = userManagmentService;
        }
        /// <summary>
        /// A bare HttpPost makes this action answer POST superadmin/users/ itself.
        /// </summary>
        [HttpPost]
        public async Task<ResponseDto<DataObject.DTOs.Auth.LoginResponseDto>> AddNewUser([FromBody] UserDTO userDTO, CancellationToken cancellationToken)
        {
            return await _userManagmentService.AddNewInvitedUser(userDTO, cancellationToken);
        }

        /// <summary>
        /// Paging fields come from the query string, and key and search pass unchanged to the
        /// service to filter the role-annotated user list.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<UserWithRoleDto>>>> GetAllUsersWithRoleNameAsync
                ([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            return await _userManagmentService.GetAllUsersWithRoleAsync(filter, key, search, cancellationToken);
        }

        [HttpPut("status")]
        public async Task<ResponseDto<string>> UpdateUserStatusAsync(UserStatusUpdateDto dto, CancellationToken cancellationToken)
        {
           return await _userManagmentService.UpdateUserStatusAsync(dto, cancellationToken);
        }

        /// <summary>
        /// With no route template for id, the Guid is read from the query string, as in DELETE
        /// superadmin/users/delete?id= followed by the Guid.
        /// </summary>
        [HttpDelete("delete")]
        public async Task<ResponseDto<bool>> DeleteUserAsync(Guid id, CancellationToken cancellationToken)
        {
            return await _userManagmentService.DeleteInvitedUserAsync(id, cancellationToken);
        }

        [HttpPut("update")]
        public async Task<ResponseDto<bool>> UpdateUserAsync(UpdateUserDTO userUpdateDto, CancellationToken cancellationToken)
        {
            return await _userManagmentService.UpdateInvitedUserAsync(userUpdateDto, cancellationToken);
        }

        /// <summary>
        /// The template joins getby and the id into one segment, so a request is GET
        /// superadmin/users/getby followed directly by the Guid, with no slash between them.
        /// </summary>
        [HttpGet("getby{id}")]
        public async Task<ResponseDto<UserWithRoleDto>> GetByUserIdAsync([FromRoute] Guid id, CancellationToken cancellationToken)
        {
            return await _userManagmentService.GetByInvitedUserIdAsync(id, cancellationToken);
        }
    }
}
