/*
 * Serves one admin-only GET endpoint that passes dashboard filter values from the query string to
 * the reports service. It returns the service's ReportsResponseDto of counts unchanged.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System.Threading;

namespace Solvono.Presentation.Controllers.SuperAdmin.Reports
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [ApiController]
    [Route("superadmin/reports")]
    public class ReportsController : ControllerBase
    {
        private readonly IReportsService _reportsService;
        public ReportsController(IReportsService reportsService)
        {
            _reportsService = reportsService;
        }

        /// <summary>
        /// Reachable at superadmin/reports/all. If the caller disconnects, the cancellation token
        /// lets the service stop its work.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<ReportsResponseDto>> GetAllCountAsync([FromQuery] DashboardFilterDto dashboardFilterDto,
                                        CancellationToken cancellationToken)
        {
            return await _reportsService.GetAllCountAsync(dashboardFilterDto, cancellationToken);
        }
    }
}
