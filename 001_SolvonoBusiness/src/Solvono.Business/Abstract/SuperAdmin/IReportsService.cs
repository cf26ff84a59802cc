/*
 * A single report query takes the dashboard's DashboardFilterDto and returns its counts in a
 * ReportsResponseDto.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IReportsService
    {
        #region Report
        Task<ResponseDto<ReportsResponseDto>> GetAllCountAsync
            (DashboardFilterDto dashboardFilterDto, CancellationToken cancellationToken = default);

        #endregion
    }
}
