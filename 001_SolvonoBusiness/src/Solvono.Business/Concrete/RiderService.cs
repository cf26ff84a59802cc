/*
 * Sets up RiderService's dependencies and provides its work-graph endpoint. The constructor stores
 * the repositories, payment, storage, notification, configuration and pagination services in
 * fields that the service's partial files read. It hands the unit of work, JWT reader, mapper,
 * time zone helper and logger to BaseService, and the order methods use them as _jwtToken,
 * _timeZoneHelper and _logger.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Dynamic;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class RiderService : BaseService, IRiderService
    {
        private readonly IRiderRepository _riderRepository;
        private readonly IUserRepository _userRepository;
        private readonly IKitchenRepository _kitchenRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly IStripeService _stripeService;
        private readonly IPaginationHelper _paginationHelper;
        private readonly IConfiguration _config;
        private readonly IObjectStorageService _objectStorageService;
        private readonly IFirebaseNotificationService _firebaseNotificationService;

        public RiderService(IRiderRepository riderRepository, IUserRepository userRepository, IKitchenRepository kitchenRepository,
            IOrderRepository orderRepository, IStripeService stripeService, IConfiguration config, IFirebaseNotificationService firebaseNotificationService,
            IObjectStorageService objectStorageService, IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger)
               : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _riderRepository = riderRepository;
            _userRepository = userRepository;
            _kitchenRepository = kitchenRepository;
            _orderRepository = orderRepository;
            _stripeService = stripeService;
            _paginationHelper = paginationHelper;
            _config = config;
            _firebaseNotificationService = firebaseNotificationService;
            _objectStorageService = objectStorageService;
        }
        /// <summary>
        /// Returns the caller's work-graph data as a dynamic object. On success, the repository's
        /// object replaces the local one and receives lowercase message and status members. The
        /// error paths set Message and Status instead, and because ExpandoObject member names are
        /// case-sensitive, callers see differently cased keys on success and on failure.
        /// </summary>
        public async Task<ExpandoObject> GetWorkGraphAsync(TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken)
        {
            dynamic response = new ExpandoObject();
            try
            {
                var userId = await _jwtToken.ExtractUserId(cancellationToken);
                // An unparseable id returns 401 before the repository is called.
                if (!Guid.TryParse(userId, out var guidValue))
                {
                    _logger.Error($"\n\n App Rider GetWorkGraphAsync Invalid GUID! UserId: {guidValue}");

                    response.Message = "Invalid user ID format!";
                    response.Status = 401;
                    return response;
                }

                // The repository receives the parsed user id, not a rider id, together with the
                // requested time period.
                response = await _riderRepository.GetWorkGraphAsync(guidValue, timePeriodFilter, cancellationToken);
                response.message = "Graph data refreshed";
                response.status = 200;
                return response;
            }
            catch (OperationCanceledException)
            {
                // Status codes here are plain integers rather than StatusCodes constants: 408 on
                // cancellation, and 500 with the exception text otherwise.
                _logger.Error("Operation was canceled during Rider GetWorkGraphAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during Rider GetWorkGraphAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }
    }
}
