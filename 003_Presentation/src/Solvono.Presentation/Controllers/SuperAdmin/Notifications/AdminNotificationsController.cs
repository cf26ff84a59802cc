/*
 * Exposes one admin-only GET endpoint. It passes dashboard filter values from the query string to
 * the admin notification service and returns whatever that service produces, with no logic of its
 * own.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.Notifications
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [ApiController]
    [Route("superadmin/AdminNotifications")]
    public class AdminNotificationsController : ControllerBase
    {
        private readonly IAdminNotificationService _notificationService;
        public AdminNotificationsController(IAdminNotificationService adminNotificationService)
        {
            _notificationService = adminNotificationService;
        }

        /// <summary>
        /// Serves GET superadmin/AdminNotifications/all. The return type is object, so the response
        /// body is serialized from the runtime type the service hands back.
        /// </summary>
        [HttpGet("all")]
        public async Task<object> GetAdminNotificationsAsync([FromQuery] DashboardFilterDto dto, CancellationToken cancellationToken)
        {
            return await _notificationService.GetAdminNotificationsAsync(dto, cancellationToken);
        }
    }
}
