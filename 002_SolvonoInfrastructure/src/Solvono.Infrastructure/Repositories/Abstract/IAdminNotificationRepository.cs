/*
 * Declares a contract for loading admin notifications within optional, nullable start and end
 * dates.
 */
using Solvono.DataObject.Entities;

namespace Solvono.Infrastructure.Repositories.Abstract;

public interface IAdminNotificationRepository
{
    Task<List<AdminNotification>> GetAdminNotificationsAsync(DateTime? startDate, DateTime? endDate,
        CancellationToken cancellationToken);
}
