/*
 * Admin profile members: Me takes no id, UpdateProfile takes an UpdateAdminProfileDto, and the
 * device-token update takes a raw string. None gives its token a default.
 */
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface ISuperAdminService
    {
        #region Admin
        Task<ResponseDto<Me>> Me(CancellationToken cancellationToken);

        Task<ResponseDto<string>> UpdateProfile(UpdateAdminProfileDto dto, CancellationToken cancellationToken);
        Task<ResponseDto<AdminDeviceTokeUpdate>> AdminDeviceTokeUpdateAsync(string devicetoken, CancellationToken cancellationToken);
        #endregion
    }
}
