/*
 * Fetches admin notifications within a date window and wraps them in a ResponseDto with a status
 * code. The window comes either from a named preset in dto.FilterBy, resolved by
 * DateFilteration.GetFilteredDates, or from the explicit StartDate and EndDate, widened to whole
 * days. The repository runs the actual query. Every failure becomes a 500 response instead of
 * being thrown.
 */
using AutoMapper;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.DateFilteration;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete.SuperAdmin
{
    public class AdminNotificationService : BaseService, IAdminNotificationService
    {
        private readonly IAdminNotificationRepository _adminNotificationRepository;
        public AdminNotificationService(IAdminNotificationRepository adminNotificationRepository, IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork, mapper)
        {
            _adminNotificationRepository = adminNotificationRepository;
        }
        /// <summary>
        /// FilterBy takes priority over the explicit dates whenever it is non-null.
        /// </summary>
        public async Task<ResponseDto<List<AdminNotification>>> GetAdminNotificationsAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;

                // Apply date filtering
                if (dto.FilterBy != null)
                {
                    (startDate, endDate) = DateFilteration.GetFilteredDates(dto.FilterBy);
                }
                else
                {
                    // When FilterBy is null, both StartDate and EndDate must be set. A missing one
                    // makes .Value throw, and the general catch below turns that into a 500.
                    startDate = dto.StartDate.Value.Date;
                    // Moves the end to the last tick of its day so the whole end day is included.
                    // For example, an end of 09:30 becomes 23:59:59.9999999 on that same day.
                    endDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                }
                // Get the admin notifications
                var adminNotifications = await _adminNotificationRepository.GetAdminNotificationsAsync(
                    startDate: startDate,
                    endDate: endDate,
                    cancellationToken: cancellationToken
                );

                return new ResponseDto<List<AdminNotification>>()
                {
                    Status = 200,
                    Message = "AdminNotifications retrieved retrieved successfully.",
                    Data = adminNotifications
                };
            }
            catch (OperationCanceledException)
            {
                // A cancelled request also returns 500, with a message that carries no exception
                // details.
                _logger.Error("Operation was canceled during Getting AdminNotifications.");
                return new ResponseDto<List<AdminNotification>>()
                {
                    Status = 500,
                    Message = "An error occurred while retrieving AdminNotifications",
                    Data = null
                };
            }
            catch (Exception ex)
            {
                // Here the exception message goes into both the log and the response Message.
                _logger.Error("An error occurred while retreving the AdminNotifications: " + ex.Message);
                return new ResponseDto<List<AdminNotification>>()
                {
                    Status = 500,
                    Message = "An error occurred while retrieving AdminNotifications: " + ex.Message,
                    Data = null
                };
            }
        }

    }
}
