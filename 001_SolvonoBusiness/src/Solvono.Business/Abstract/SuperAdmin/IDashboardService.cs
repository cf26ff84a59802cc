/*
 * Super-admin dashboard queries share DashboardFilterDto: one returns transactions as a list, and
 * two return counted KPIs for general figures and for visitors.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IDashboardService
    {
        #region Dashboard
        Task<ResponseDto<List<DashboardTransactionDto>>> GetTransactions(DashboardFilterDto dto, CancellationToken cancellationToken = default);
        Task<ResponseDto<DashboardResponseData>> GetDashboardCountKPIs(DashboardFilterDto dto, CancellationToken cancellationToken = default);
        Task<ResponseDto<VisitorResponseData>> GetVisitorCountKPIs(DashboardFilterDto dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// It is the only member here that takes a user Guid and whose token has no default, and it
        /// reports the outcome as a bool.
        /// </summary>
        Task<ResponseDto<bool>> DeleteTrancationByIdUserAsync(Guid userId, CancellationToken cancellationToken);
        #endregion

    }
}
