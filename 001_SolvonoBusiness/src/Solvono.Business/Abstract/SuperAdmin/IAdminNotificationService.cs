/*
 * Returns AdminNotification entities directly rather than a view model, filtered by the same
 * DashboardFilterDto the dashboard service uses.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IAdminNotificationService
    {
        #region Dashboard

        Task<ResponseDto<List<AdminNotification>>> GetAdminNotificationsAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default);
        #endregion
    }
}
