/*
 * Reads admin notifications, optionally bounded by creation time, and returns them as new objects.
 * The constructor gives the same context to the generic base repository and keeps its own
 * reference, so both work on one context. The filters build a single query that runs once.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class AdminNotificationRepository : GenericRepository<AdminNotification>, IAdminNotificationRepository
    {
        private readonly ApplicationDbContext _context;

        public AdminNotificationRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<List<AdminNotification>> GetAdminNotificationsAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // Both bounds are optional and inclusive. With neither set, every row is returned.
            IQueryable<AdminNotification> adminNotifications = _context.AdminNotifications.AsQueryable();

            if (startDate.HasValue)
            {
                adminNotifications = adminNotifications.Where(n => n.CreatedAt >= startDate.Value);
            }

            if (endDate.HasValue)
            {
                adminNotifications = adminNotifications.Where(n => n.CreatedAt <= endDate.Value);
            }

            // The database query runs here. The filters above only build it.
            var notifications = await adminNotifications.ToListAsync(cancellationToken);

            // Copies only the listed properties into new instances, so any other field on the
            // results keeps its default value.
            return notifications.Select(bp => new AdminNotification
            {
                Id = bp.Id,
                Title = bp.Title,
                Type = bp.Type,
                Details = bp.Details,
                CreatedAt = bp.CreatedAt,
                ReadAt = bp.ReadAt,
                UserId = bp.UserId,
                ReferenceId = bp.ReferenceId,
            }).ToList();
        }
    }
}
