using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Dashboard
{
    /// <summary>
    /// All dashboard endpoints require AdminsOnlyPolicy.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/dashboard")]
    [ApiController]
    public class DashboardController : ControllerBase
    {
        private readonly IDashboardService _dashboardService;

        public DashboardController(IDashboardService dashboardService)
        {
            _dashboardService = dashboardService;
        }

        [HttpGet("transactions")]
        public async Task<ResponseDto<List<DashboardTransactionDto>>> GetTransactions([FromQuery] DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            // The three read endpoints share DashboardFilterDto, bound from query string fields,
            // so a change to it affects all of them.
            return await _dashboardService.GetTransactions(dto, cancellationToken);
        }

        [HttpGet("kpis")]
        public async Task<ResponseDto<DashboardResponseData>> GetDashboardCountKPIs([FromQuery] DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            return await _dashboardService.GetDashboardCountKPIs(dto, cancellationToken);
        }

        [HttpGet("visitors")]
        public async Task<ResponseDto<VisitorResponseData>> GetVisitorCountKPIs([FromQuery] DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            return await _dashboardService.GetVisitorCountKPIs(dto, cancellationToken);
        }

        [HttpDelete("transactions")]
        public async Task<ResponseDto<bool>> DeleteTrancationByIdUserAsync([FromQuery] Guid userId, CancellationToken cancellationToken)
        {
            // This shares the "transactions" route with the GET above, and the HTTP verb alone
            // separates reading from deleting.
            return await _dashboardService.DeleteTrancationByIdUserAsync(userId, cancellationToken);
        }
    }
}
