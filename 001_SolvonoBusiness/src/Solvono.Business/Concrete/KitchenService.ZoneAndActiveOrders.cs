using Microsoft.Extensions.Configuration;
using Serilog;
using Solvono.Business.Abstract;
using Solvono.Business.Common.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    public async Task<ResponseDto<KitchenZoneDataViewModel>> GetZoneDataAsync(CancellationToken cancellationToken)
    {
        var response = new ResponseDto<KitchenZoneDataViewModel>();
        try
        {
            var getUserIdByGuid = await _jwtToken.ExtractUserId(cancellationToken);
            if (!Guid.TryParse(getUserIdByGuid, out var userId))
            {
                _logger.Error($"\n\n App kitchen GetMeAsync Invalid GUID! UserId: {userId}");
                response.Message = "Invalid user ID format!";
                response.Status = 401;
                return response;
            }

            var kitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(userId, cancellationToken);

            var zoneData = await _commonService.GetKitchensGeofenceZoneDataAsync(kitchenId, cancellationToken);

            response.Data = zoneData!;
            response.Message = "Zone data refreshed";
            response.Status = 200;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during kitchen ZoneDataAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during kitchen ZoneDataAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        
        return response;
    }

    public async Task<ResponseDto<DashboardActiveNewOrdersViewModel>> GetDashboardActiveAndNewOrdersAsync(CancellationToken cancellationToken)
    {
        var response = new ResponseDto<DashboardActiveNewOrdersViewModel>();
        try
        {
            var getUserIdByGuid = await _jwtToken.ExtractUserId(cancellationToken);
            if (!Guid.TryParse(getUserIdByGuid, out var userId))
            {
                _logger.Error($"\n\n App kitchen GetDashboardActiveAndNewOrdersAsync Invalid GUID! UserId: {userId}");
                response.Message = "Invalid user ID format!";
                response.Status = 401;
                return response;
            }
            
            var countSummary = await _kitchenRepository.GetDashboardActiveAndNewOrdersAsync(userId, cancellationToken);

            response.Data = countSummary;
            response.Message = "Active and new orders count refreshed";
            response.Status = 200;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during kitchen GetDashboardActiveAndNewOrdersAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during kitchen GetDashboardActiveAndNewOrdersAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        
        return response;
    }

#if KITCHEN_DASHBOARD_RATINGS_REPEAT // repeat: the fuller GetKitchenDashboardRatingsAsync (KitchenService.DashboardRatings.cs) is built
    public async Task<ResponseDto<KitchenDashboardReviews>> GetKitchenDashboardRatingsAsync(CancellationToken cancellationToken)
    {
        var response = new ResponseDto<KitchenDashboardReviews>();
        try
        {
            var getUserIdByGuid = await _jwtToken.ExtractUserId(cancellationToken);
            if (!Guid.TryParse(getUserIdByGuid, out var userId))
            {
                _logger.Error($"\n\n App kitchen GetKitchenDashboardRatingsAsync Invalid GUID! UserId: {userId}");
                response.Message = "Invalid user ID format!";
                response.Status = (int)StatusCode.Unauthorized;
                return response;
            }
            
            var reviewsSummary = await _kitchenRepository.GetKitchenDashboardRatingsAsync(userId, cancellationToken);

            response.Data = reviewsSummary;
            response.Message = "Ratings refreshed";
            response.Status = (int)StatusCode.OK;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during kitchen GetKitchenDashboardRatingsAsync.");
            response.Status = (int)StatusCode.RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during kitchen GetKitchenDashboardRatingsAsync.");
            response.Status = (int)StatusCode.InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        
        return response;
    }
#endif

}
