using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
#if OTHER_PROGRAM // a repeat of the field the constructor's piece (RiderService.cs) holds
        private readonly IRiderRepository _riderRepository;
#endif

        public async Task<ResponseDto<RiderDashboardCountsViewModel>> GetDashboardCountsAsync(CancellationToken cancellationToken)
        {
            var response = new ResponseDto<RiderDashboardCountsViewModel>();
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetDashboardCountsAsync Invalid GUID! UserId: {UserId}");
                    response.Message = "Invalid user ID format!";
                    response.Status = StatusCodes.Status401Unauthorized;
                    return response; // Invalid GUID

                }
                var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId, cancellationToken);
                if (RiderId == null)
                {
                    _logger.Error($"GetDashboardCountsAsync. Rider not found against userid: {UserId}");
                    response.Status = StatusCodes.Status400BadRequest;
                    response.Data = null;
                    response.Message = "Rider user not found!";
                    return response;
                }
                var counts = await _riderRepository.GetDashboardCountsAsync((Guid)RiderId, cancellationToken);
                response.Data = counts;
                response.Message = "Dasboard counts refreshed";
                response.Status = StatusCodes.Status200OK;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during rider GetDashboardCountsAsync.");
                response.Status = StatusCodes.Status408RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during rider GetDashboardCountsAsync.");
                response.Status = StatusCodes.Status500InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
