using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Admin
{
    /// <summary>
    /// Every action here requires the AdminsOnlyPolicy authorization policy, and all routes sit
    /// under superadmin/admin.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/admin")]
    [ApiController]
    public class SuperAdminController : ControllerBase
    {
        private readonly ISuperAdminService _superAdminService;

        public SuperAdminController(ISuperAdminService superAdminService)
        {
            _superAdminService = superAdminService;
        }

        [HttpGet("me")]
        public async Task<ResponseDto<Me>> Me(CancellationToken cancellationToken)
        {
            return await _superAdminService.Me(cancellationToken);
        }

        [HttpPut("update-profile")]
        public async Task<ResponseDto<string>> UpdateProfile([FromForm] UpdateAdminProfileDto dto, CancellationToken cancellationToken)
        {
            // The DTO is bound from form fields, not JSON, so clients must send multipart or
            // url-encoded data.
            return await _superAdminService.UpdateProfile(dto, cancellationToken);
        }

        [HttpPut("device-token")]
        public async Task<ResponseDto<AdminDeviceTokeUpdate>> AdminDeviceTokeUpdateAsync([FromQuery] string devicetoken, CancellationToken cancellationToken)
        {
            // The device token is read from the query string, not the body.
            return await _superAdminService.AdminDeviceTokeUpdateAsync(devicetoken, cancellationToken);
        }
    }
}
