/*
 * Declares the contract for invited users: adding one, paging users with their roles, and reading,
 * updating, deleting or changing status by id. All calls are asynchronous and wrap results in
 * ResponseDto.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin.SubAdmin
{
    public interface IUserManagmentService
    {
        /// <summary>
        /// Adding an invited user answers with a LoginResponseDto from the Auth DTOs rather than an
        /// id.
        /// </summary>
        Task<ResponseDto<DataObject.DTOs.Auth.LoginResponseDto>> AddNewInvitedUser(UserDTO userDTO, CancellationToken cancellationToken);
        Task<ResponseDto<Response<List<UserWithRoleDto>>>> GetAllUsersWithRoleAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken);
        /// <summary>
        /// Delete and update report a bool, while the status change reports a string.
        /// </summary>
        Task<ResponseDto<bool>> DeleteInvitedUserAsync(Guid userId, CancellationToken cancellationToken);
        Task<ResponseDto<bool>> UpdateInvitedUserAsync(UpdateUserDTO userUpdateDto, CancellationToken cancellationToken);
        Task<ResponseDto<UserWithRoleDto>> GetByInvitedUserIdAsync(Guid userId, CancellationToken cancellationToken);
        Task<ResponseDto<string>> UpdateUserStatusAsync(UserStatusUpdateDto dto, CancellationToken cancellationToken);
    }
}
