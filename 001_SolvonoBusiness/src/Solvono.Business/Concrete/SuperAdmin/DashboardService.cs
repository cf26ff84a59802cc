/*
 * Builds the super-admin dashboard responses: count KPIs for kitchens, riders, customers and
 * revenue, visitor counts, and a transaction list. It also deletes a payment transaction inside a
 * unit-of-work transaction. Each public read method reads the caller's id from the JWT. It turns a
 * preset FilterBy value or a custom StartDate/EndDate pair into a current window, and for KPIs
 * also a previous window, then converts those windows from the caller's time zone to UTC before
 * building expression filters for the repositories. Results are wrapped in ResponseDto with a
 * StatusCodeEnum status and a message, and exceptions are caught and turned into error statuses
 * instead of being thrown.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.Extensions.Options;
using Serilog;
using System.Linq.Expressions;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Relies on BaseService for _unitOfWork, _jwtToken, _timeZoneHelper and _logger, which the
    /// methods below use without declaring them here.
    /// </summary>
    public class DashboardService : BaseService, IDashboardService
    {
        // Declare repositories
        private readonly IKitchenRepository _kitchenRepository;
        private readonly ICustomerRepository _customerRepository;
        private readonly IRiderRepository _riderRepository;
        private readonly IUserRepository _userRepository;
        private readonly IPaymentTransactionRepository _paymentTransactionRepository;
        /// <summary>
        /// Only the five repositories are stored in this class; the remaining dependencies go
        /// straight to the base constructor.
        /// </summary>
        public DashboardService(
            IKitchenRepository kitchenRepository,
            IUnitOfWork unitOfWork,
            IJwtToken jwtToken,
            IMapper mapper,
            ITimeZoneHelper timeZoneHelper,
            ILogger logger,
            ICustomerRepository customerRepository,
            IRiderRepository riderRepository,
            IUserRepository userRepository,
            IPaymentTransactionRepository paymentTransactionRepository) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _kitchenRepository = kitchenRepository;
            _customerRepository = customerRepository;
            _riderRepository = riderRepository;
            _userRepository = userRepository;
            _paymentTransactionRepository = paymentTransactionRepository;
        }

        /// <summary>
        /// Returns current and previous counts for active kitchens, riders and customers, plus
        /// revenue and the kitchen and rider revenue graph data. A user id that does not parse as a
        /// GUID returns early with an Unauthorized status and no data.
        /// </summary>
        public async Task<ResponseDto<DashboardResponseData>> GetDashboardCountKPIs(DashboardFilterDto dto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<DashboardResponseData>();
            try
            {
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out var userId))
                {
                    _logger.Error($"\n\n GetDashboardCountKPIs Invalid GUID! UserId: {userId}");
                    return new ResponseDto<DashboardResponseData>
                    {
                        Message = "Invalid user ID format!",
                        Status = (int)StatusCodeEnum.Unauthorized
                    };
                }

                // Default dates
                DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MaxValue;
                // With no filter at all, the current window spans all time, while the previous
                // window collapses to DateTime.MinValue at both ends before time zone conversion.
                DateTime previousStartDate = DateTime.MinValue, previousEndDate = DateTime.MinValue;

                // Filter by predefined period
                if (dto.FilterBy != null)
                {
                    (currentStartDate, currentEndDate, previousStartDate, previousEndDate) = GetFilteredDates(dto.FilterBy);
                }

                // Filter by custom date range
                if (dto.StartDate != null)
                {
                    // A custom range applies only when both StartDate and EndDate are set; a
                    // StartDate without an EndDate is ignored. Because this runs after the preset
                    // branch, it replaces any FilterBy dates.
                    if (dto.EndDate != null)
                    {
                        var time = DateTime.UtcNow;
                        // The start keeps the requested calendar day but takes the current UTC
                        // hour, minute and second: a StartDate on day 10, requested at 14:25:07
                        // UTC, becomes day 10 14:25:07.
                        var convertedStartDate = new DateTime(dto.StartDate.Value.Year , dto.StartDate.Value.Month , dto.StartDate.Value.Day , time.Hour , time.Minute , time.Second);
                        // The end becomes the last tick of EndDate's day, so day 12 turns into day
                        // 12 23:59:59.9999999 and the whole end day is included.
                        var convertedEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);

                        // GetPreviousPeriod then derives the previous window from this range: an
                        // equally long span ending one tick before currentStartDate.
                        currentStartDate = convertedStartDate;
                        currentEndDate = convertedEndDate;
                        (previousStartDate, previousEndDate) = GetPreviousPeriod(currentStartDate, currentEndDate);
                    }
                }

                // Each call loads the user and converts its window to UTC separately; kpiType only
                // decides how revenue is read, not which counts are taken.
                var currentCount = await GetKPIsCount(GlobalEnums.AdminKpiType.Current, currentStartDate, currentEndDate, userId, cancellationToken);
                var previousCount = await GetKPIsCount(GlobalEnums.AdminKpiType.Previous, previousStartDate, previousEndDate, userId, cancellationToken);

                // Calculate progress percentages
                var kitchensProgress = CalculateProgress(currentCount.ActiveKitchens, previousCount.ActiveKitchens);
                // CalculateProgress returns a plain difference, not a percentage: 12 active riders
                // now against 9 before gives 3.
                var ridersProgress = CalculateProgress(currentCount.ActiveRiders, previousCount.ActiveRiders);
                var customersProgress = CalculateProgress(currentCount.ActiveCustomers, previousCount.ActiveCustomers);
                var prof = CalculateProgress(currentCount.Profit , previousCount.Profit);

                // Fetching Variables
                var RevenueDataRider = await _riderRepository.GetRiderRevenueGraphAsync(dto, cancellationToken);
                // Both graph queries receive the raw filter DTO, so they apply their own reading
                // of FilterBy and the dates rather than the windows computed above.
                var RevenueDataKitchen = await _kitchenRepository.GetKitchenRevenueGraphAsync(dto, cancellationToken);

                response.Status = (int)StatusCodeEnum.OK;
                response.Message = "KPIs fetched successfully";
                // Counts are sent as strings. Revenue is truncated, not rounded, to two decimals:
                // 12.349 becomes 1234.9, then 1234, then 12.34. Only the current figure gets the
                // dollar prefix.
                response.Data = new DashboardResponseData
                {
                    TotalKitchens = new DashboardMetric
                    {
                        Label = "Active Kitchens",
                        CurrentCount = currentCount.ActiveKitchens.ToString(),
                        PreviousCount = previousCount.ActiveKitchens.ToString(),
                        Progress = kitchensProgress
                    },
                    TotalRiders = new DashboardMetric
                    {
                        Label = "Active Riders",
                        CurrentCount = currentCount.ActiveRiders.ToString(),
                        PreviousCount = previousCount.ActiveRiders.ToString(),
                        Progress = ridersProgress
                    },
                    TotalCustomers = new DashboardMetric
                    {
                        Label = "Active Customers",
                        CurrentCount = currentCount.ActiveCustomers.ToString(),
                        PreviousCount = previousCount.ActiveCustomers.ToString(),
                        Progress = customersProgress
                    },
                    Profit = new DashboardMetric
                    {
                        Label = "Revenue",
                        CurrentCount = "$ " + ((Math.Truncate(currentCount.Profit * 100)) / 100).ToString(),
                        PreviousCount = ((Math.Truncate(previousCount.Profit * 100)) / 100).ToString(),
                        Progress = 0
                    },

                    DashboardRevenueKitchen = RevenueDataKitchen,
                    DashboardRevenueRider = RevenueDataRider,
                };
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is reported as RequestTimeout instead of being rethrown. This catch
                // must stay above the general Exception catch, since C# rejects a specific catch
                // placed after a broader one.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during Get Dashboard Kpis Data.");
                response.Status = (int)StatusCodeEnum.RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // Any other failure becomes InternalServerError, with the exception message copied
                // into the response message.
                _logger.Error(ex, "An error occurred while Dashboard Count KPIs");
                response.Status = (int)StatusCodeEnum.InternalServerError;
                response.Message = $"Error while Dashboard Count KPIs: {ex.Message}";
            }
            return response;
        }

        /// <summary>
        /// Counts entities created inside the window whose linked user is currently Active, then
        /// fills Profit according to kpiType. The incoming dates are in the caller's local time.
        /// </summary>
        private async Task<DashboardCountKPIsDto> GetKPIsCount(GlobalEnums.AdminKpiType kpiType, DateTime startDate, DateTime endDate, Guid userId, CancellationToken cancellationToken = default)
        {
            // If GetById yields null, reading TimeZone below throws, and the caller's general
            // catch turns that into an InternalServerError response.
            var user = await _userRepository.GetById(userId, cancellationToken);

            // Convert user's local time to UTC for comparison
            startDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, startDate);
            // All filters below compare only the .Date part of the converted bounds, so a bound's
            // time of day matters only when the UTC conversion moves it across midnight.
            endDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, endDate);

            // Fetch data using the applied filter
            Expression<Func<Kitchen, bool>> kitchensFilter = kitchen => kitchen.CreatedAt.Date >= startDate.Date && kitchen.CreatedAt.Date <= endDate.Date && kitchen.User.Status == GlobalEnums.UserStatus.Active;
            // Customers and riders are filtered on their User's CreatedAt, while kitchens use the
            // kitchen's own CreatedAt; all three require the user to be Active now.
            Expression<Func<Customer, bool>> customersFilter = customer => customer.User.CreatedAt.Date >= startDate.Date && customer.User.CreatedAt.Date <= endDate.Date && customer.User.Status == GlobalEnums.UserStatus.Active;
            Expression<Func<Rider, bool>> riderFilter = rider => rider.User.CreatedAt.Date >= startDate.Date && rider.User.CreatedAt.Date <= endDate.Date && rider.User.Status == GlobalEnums.UserStatus.Active;
            // Only wallet transactions on the wallet belonging to the SuperAdmin_Key user fall
            // under this filter, which feeds the previous period's profit.
            Expression<Func<WalletTransaction, bool>> transactionFilter = transaction => transaction.TransactionDate.Date >= startDate.Date && transaction.TransactionDate.Date <= endDate.Date && transaction.Wallet.UserId == SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key;

            // Customers, Kitchens and Riders Counts
            var activeKitchens = await _kitchenRepository.GetCountAsync(kitchensFilter, cancellationToken);
            var activeCustomers = await _customerRepository.GetCountAsync(customersFilter, cancellationToken);
            var activeRiders = await _riderRepository.GetCountAsync(riderFilter, cancellationToken);

            // Profit starts at 0, so a null result from either revenue query leaves it at zero.
            var dashboardCountKPIs = new DashboardCountKPIsDto { ActiveCustomers = activeCustomers, ActiveKitchens = activeKitchens, ActiveRiders = activeRiders, Profit = 0};

            if (kpiType == GlobalEnums.AdminKpiType.Current)
            {
                // The current figure comes from GetSolvonoRevenueAsync, which receives only the
                // super-admin key and no dates, so the window above does not bound it.
                var currentProfit = await _userRepository.GetSolvonoRevenueAsync(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, cancellationToken);
                if(currentProfit != null)
                {
                    dashboardCountKPIs.Profit = (decimal)currentProfit;
                }
            }
            else
            {
                // The previous figure is read through transactionFilter, so it is bounded by the
                // previous window's dates.
                var previousProfit = await _userRepository.GetSolvonoProfitAsync(transactionFilter, cancellationToken);
                if(previousProfit != null)
                {
                    dashboardCountKPIs.Profit = (decimal)previousProfit;
                }
            }
            return dashboardCountKPIs;
        }

        /// <summary>
        /// Returns new and returning visitor counts for the current window. The previous window's
        /// counts are used only to compute Progress and are not returned themselves.
        /// </summary>
        public async Task<ResponseDto<VisitorResponseData>> GetVisitorCountKPIs(DashboardFilterDto dto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<VisitorResponseData>();
            try
            {
                // Get User Info
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out var userId))
                {
                    _logger.Error($"\n\n GetVisitorCountKPIs Invalid GUID! UserId: {userId}");
                    return new ResponseDto<VisitorResponseData>
                    {
                        Message = "Invalid user ID format!",
                        Status = (int)StatusCodeEnum.Unauthorized
                    };
                }
                // Same window logic as GetDashboardCountKPIs: the preset FilterBy is applied
                // first, then a complete StartDate/EndDate pair overrides it.
                DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MaxValue;
                DateTime previousStartDate = DateTime.MinValue, previousEndDate = DateTime.MinValue;

                // Filter by predefined period
                if (dto.FilterBy != null)
                {
                    (currentStartDate, currentEndDate, previousStartDate, previousEndDate) = GetFilteredDates(dto.FilterBy);
                }

                // Filter by custom date range
                if (dto.StartDate != null)
                {
                    if (dto.EndDate != null)
                    {
                        var time = DateTime.UtcNow;
                        // As in the KPI method, the start day carries the current UTC time of day,
                        // and the end is the last tick of EndDate's day.
                        var convertedStartDate = new DateTime(dto.StartDate.Value.Year , dto.StartDate.Value.Month , dto.StartDate.Value.Day , time.Hour , time.Minute , time.Second);
                        var convertedEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);

                        currentStartDate = convertedStartDate;
                        currentEndDate = convertedEndDate;
                        (previousStartDate, previousEndDate) = GetPreviousPeriod(currentStartDate, currentEndDate);
                    }
                }

                // Query the total counts for both periods
                var currentCount = await GetVisitorCounts(currentStartDate, currentEndDate, userId, cancellationToken);
                // Each call fetches the user and the matching user list afresh, so one request
                // runs these queries once per window.
                var previousCount = await GetVisitorCounts(previousStartDate, previousEndDate, userId, cancellationToken);

                // Calculate progress percentages
                var VisitorProgress = CalculateProgress(currentCount.NewVisitors, previousCount.NewVisitors);
                // Progress is again current minus previous: 40 returning visitors now against 55
                // before gives -15.
                var ReturningProgress = CalculateProgress(currentCount.ReturningVisitors, previousCount.ReturningVisitors);

                response.Status = (int)StatusCodeEnum.OK;
                response.Message = "KPIs fetched successfully";
                response.Data = new VisitorResponseData
                {
                    TotalVisitors = new DashboardMetric
                    {
                        Label = "New Visitors",
                        CurrentCount = currentCount.NewVisitors.ToString(),
                        Progress = VisitorProgress
                    },
                    ReturningVisitors = new DashboardMetric
                    {
                        Label = "Returning Visitors",
                        CurrentCount = currentCount.ReturningVisitors.ToString(),
                        Progress = ReturningProgress
                    },
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Get Dashboard Kpis Data.");
                response.Status = (int)StatusCodeEnum.RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while Visitor Count KPIs: " + ex.Message);
                response.Status = (int)StatusCodeEnum.InternalServerError;
                response.Message = $"Error occurred while Visitor Count KPIs: {ex.Message}";
            }
            return response;
        }

        /// <summary>
        /// Selects users whose CreatedAt day is on or after the window start and whose UpdatedAt
        /// day is on or before the window end, then derives both counts from that one result.
        /// </summary>
        private async Task<VisitorCountKPIsDto> GetVisitorCounts(DateTime startDate, DateTime endDate, Guid userId, CancellationToken cancellationToken = default)
        {
            var user = await _userRepository.GetById(userId, cancellationToken);

            // Convert user's local time to UTC for comparison
            startDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, startDate);
            endDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, endDate);

            // Fetch data using the applied filter
            Expression<Func<User, bool>> allUsersFilter = user => user.CreatedAt.Date >= startDate.Date && user.UpdatedAt.Date <= endDate.Date;
            // New visitors are the loaded users whose RoleId is not the SubAdmin role key;
            // returning visitors are taken from the same list below.
            var users = await _userRepository.GetAllAsyncDetail(allUsersFilter, cancellationToken);

            // New Visitors User Count
            var newVisitorsCount = users.Where(x => x.RoleId != SolvonoInitialData.SolvonoRoles.SubAdmin_Role_Key && x.RoleId != SolvonoInitialData.SolvonoRoles.SubAdmin_Role_Key).Count();

            // Returning Visitors User Count
            var returningThreshold = TimeSpan.FromDays(60);
            // The cutoff comes from the current UTC time, not from the window, so it is identical
            // for the current and previous calls.
            var cutoffTime = DateTime.UtcNow - returningThreshold;
            // A user counts as returning when UpdatedAt falls on or before the cutoff day: if
            // today is day 100, users last updated on day 40 or earlier count.
            var returningVisitorsCount = users.Where(x => x.UpdatedAt.Date <= cutoffTime.Date).Count();

            return new VisitorCountKPIsDto
            {
                NewVisitors = newVisitorsCount,
                ReturningVisitors = returningVisitorsCount
            };
        }

        /// <summary>
        /// Deletes through DeletePaymentTransactionById with the given userId inside an explicit
        /// transaction. A false result rolls back and returns Not_Found, with Data left at its
        /// default false.
        /// </summary>
        public async Task<ResponseDto<bool>> DeleteTrancationByIdUserAsync(Guid userId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<bool>();

            // Begin a transaction
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // BeginTransactionAsync runs before the try, so if it throws, no rollback is attempted
            // and the exception reaches the caller.
            try
            {
                // On success, SaveChangesAsync must run before CommitAsync so the deletion is
                // written inside the transaction being committed.
                var result = await _paymentTransactionRepository.DeletePaymentTransactionById(userId, cancellationToken);
                if (!result)
                {
                    // The rollback closes the open transaction before the early return; otherwise
                    // neither a commit nor a rollback would run on this path.
                    await _unitOfWork.RollbackAsync(cancellationToken);

                    response.Status = (int)StatusCodeEnum.Not_Found;
                    response.Message = "Payment Transcation not found.";
                    return response;
                }

                // Save the changes made
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Commit the transaction
                await _unitOfWork.CommitAsync(cancellationToken);

                response.Status = (int)StatusCodeEnum.OK;
                response.Message = "Payment Transcation deleted successfully.";
                response.Data = true;
            }
            catch (OperationCanceledException ex)
            {
                // Both failure paths roll back the transaction and set Data to false explicitly.
                _logger.Error("Operation was canceled during user deletion.");
                await _unitOfWork.RollbackAsync(cancellationToken);
                response.Status = (int)StatusCodeEnum.RequestTimeout;
                response.Message = "Operation timed out.";
                response.Data = false;
            }
            catch (Exception ex)
            {
                // Handle any unexpected error
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred while deleting the Payment Transcation.");

                response.Status = (int)StatusCodeEnum.InternalServerError;
                response.Message = $"An unexpected error occurred: {ex.Message}";
                response.Data = false;
            }

            return response;
        }

        /// <summary>
        /// Lists payment transactions, newest order first, whose order was created on or after the
        /// window start and updated on or before its end. Each is formatted in the caller's time
        /// zone and currency.
        /// </summary>
        public async Task<ResponseDto<List<DashboardTransactionDto>>> GetTransactions(DashboardFilterDto dto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<List<DashboardTransactionDto>>();
            try
            {
                // Get User Info
                var UserId = await _jwtToken.ExtractUserId(cancellationToken);
                if (!Guid.TryParse(UserId, out var userId))
                {
                    _logger.Error($"\n\n GetVisitorCountKPIs Invalid GUID! UserId: {userId}");
                    return new ResponseDto<List<DashboardTransactionDto>>
                    {
                        Message = "Invalid user ID format!",
                        Status = (int)StatusCodeEnum.Unauthorized
                    };
                }
                // Only the current window is needed here, so the previous-window values from
                // GetFilteredDates are discarded.
                var currentStartDate = DateTime.MinValue;
                var currentEndDate = DateTime.MaxValue;

                // Filter by predefined period
                if (dto.FilterBy != null)
                {
                    (currentStartDate, currentEndDate, _, _) = GetFilteredDates(dto.FilterBy);
                }

                // Filter by custom date range
                if (dto.StartDate != null)
                {
                    // As in the other methods, a full StartDate/EndDate pair overrides FilterBy,
                    // and the start takes the current UTC time of day.
                    if (dto.EndDate != null)
                    {
                        var time = DateTime.UtcNow;
                        var convertedStartDate = new DateTime(dto.StartDate.Value.Year, dto.StartDate.Value.Month, dto.StartDate.Value.Day, time.Hour , time.Minute , time.Second);
                        var convertedEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                        currentStartDate = convertedStartDate;
                        currentEndDate = convertedEndDate;
                    }
                }

                // The user record supplies TimeZone, used for the UTC conversion and for
                // displaying dates, and Currency, used for the amount prefix.
                var user = await _userRepository.GetById(userId, cancellationToken);

                // Convert user's local time to UTC for comparison
                currentStartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, currentStartDate);
                currentEndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, currentEndDate);

                // Fetch data using the applied filter
                Expression<Func<PaymentTransaction, bool>> transactionFilter = transaction => transaction.Order.CreatedAt.Date >= currentStartDate.Date && transaction.Order.UpdatedAt.Date <= currentEndDate.Date;
                // Sorting by Order.CreatedAt descending is passed in as a query transform, and the
                // tuple's second element is discarded. Each result is mapped with the order date
                // converted back to local time as dd/MM/yyyy. The amount becomes the first element
                // of user.Currency followed by the value in N2 format, so 1234.5 becomes 1,234.50
                // under a comma-grouping culture.
                var (transactions, _) = await _paymentTransactionRepository.GetPaymentsTransactions(
                    transactionFilter, query => query.OrderByDescending(k => k.Order.CreatedAt) , true, cancellationToken);

                // Create transactions DTO
                var transactionsDto = transactions.Select(p => new DashboardTransactionDto
                {
                    Id = p.Id,
                    ReceiptNo = p.InvoiceId,
                    Kitchen = p.Order.Kitchen.Name,
                    Customer = p.Order.Customer.User.Name,
                    OrderNo = p.Order.InvoiceNo,
                    Date = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone , p.Order.CreatedAt).ToString("dd/MM/yyyy"),
                    Amount = $"{user.Currency[0]}{p.Amount.ToString("N2")}",
                    Status = p.IsPaid,
                }).ToList();

                response.Status = (int)StatusCodeEnum.OK;
                response.Message = "Transactions fetched succesfully";
                response.Data = transactionsDto;
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Get Dashboard Kpis Data.");
                response.Status = (int)StatusCodeEnum.RequestTimeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                response.Status = (int)StatusCodeEnum.InternalServerError;
                response.Message = $"Error occurred while getting transactions: {ex.Message}";
            }
            return response;
        }


        // Utility Methods
        private static (DateTime currentStartDate, DateTime currentEndDate, DateTime previousStartDate, DateTime previousEndDate) GetFilteredDates(DashboardFilterBy? filterBy)
        {
            // Default to all-time dates
            DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MaxValue;
            // When filterBy is null or unmatched, the current bounds are all time and the previous
            // bounds are MinValue. Every other case derives its bounds from a single read of
            // DateTime.UtcNow.
            DateTime previousStartDate = DateTime.MinValue, previousEndDate = DateTime.MinValue;
            var time = DateTime.UtcNow;
            if (filterBy != null)
            {
                switch (filterBy)
                {
                    // Today sets both current bounds to now and the previous window to a
                    // one-minute span a day earlier. Because callers compare .Date only, each
                    // window effectively stands for one calendar day.
                    case DashboardFilterBy.Today:
                        currentStartDate = time;
                        currentEndDate = time;
                        previousStartDate = currentStartDate.AddDays(-1);
                        previousEndDate = previousStartDate.AddMinutes(1);
                        break;
                    // Yesterday follows the same one-minute pattern, shifted back by one and two
                    // days.
                    case DashboardFilterBy.Yesterday:
                        currentStartDate = time.AddDays(-1);
                        currentEndDate = currentStartDate.AddMinutes(1);
                        previousStartDate = currentStartDate.AddDays(-1);
                        previousEndDate = previousStartDate.AddMinutes(1);
                        break;
                    // Monday starts the week. On a Wednesday (3), AddDays(-3 + 1) lands on Monday
                    // at the current time of day. On a Sunday (0), it lands on tomorrow, so the
                    // check below moves it back seven days to the preceding Monday.
                    case DashboardFilterBy.CurrentWeek:
                        currentStartDate = time.AddDays(-(int)time.DayOfWeek + 1); // Start of the week
                        if (currentStartDate > time)
                        {
                            currentStartDate = currentStartDate.AddDays(-7);
                        }
                        currentEndDate = time; // Up to now
                        // The previous week is the seven days before currentStartDate, ending one
                        // tick before it.
                        previousStartDate = currentStartDate.AddDays(-7);
                        previousEndDate = previousStartDate.AddDays(7).AddTicks(-1); // End of the previous week
                        break;
                    case DashboardFilterBy.PreviousWeek:
                        // ((DayOfWeek + 6) % 7) is the number of days since Monday, for example 2
                        // on a Wednesday. Subtracting that plus 7 gives last week's Monday, and
                        // adding six days gives that week's Sunday at the same time of day.
                        currentStartDate = time.AddDays(-(((int)time.DayOfWeek + 6) % 7) - 7); // Start of the previous week
                        currentEndDate = currentStartDate.AddDays(6); // End of the previous week
                        previousStartDate = currentStartDate.AddDays(-7);
                        previousEndDate = previousStartDate.AddDays(7).AddTicks(-1); // End of the week before that
                        break;
                    case DashboardFilterBy.CurrentMonth:
                        // The month start keeps the current hour, minute and second; downstream
                        // filters compare by day, so only the day matters there.
                        currentStartDate = new DateTime(time.Year, time.Month, 1, time.Hour , time.Minute , time.Second); // Start of the current month
                        currentEndDate = time; // Up to now
                        previousStartDate = currentStartDate.AddMonths(-1);
                        previousEndDate = previousStartDate.AddMonths(1).AddTicks(-1); // End of the previous month
                        break;
                    case DashboardFilterBy.PreviousMonth:
                        currentStartDate = new DateTime(time.Year, time.Month, 1, time.Hour , time.Minute , time.Second).AddMonths(-1); // Start of the previous month
                        // The end is the start plus a month minus one day: the last day of the
                        // previous month at the current time of day, not the last tick used by
                        // other cases.
                        currentEndDate = currentStartDate.AddMonths(1).AddDays(-1); // End of the previous month
                        previousStartDate = currentStartDate.AddMonths(-1);
                        previousEndDate = previousStartDate.AddMonths(1).AddDays(-1); // End of the month before that
                        break;
                    case DashboardFilterBy.CurrentQuarter:
                        // GetQuarterStart returns midnight, so quarter windows begin at 00:00,
                        // unlike the week and month windows.
                        currentStartDate = GetQuarterStart(time); // Start of the current quarter
                        currentEndDate = time; // Up to now
                        previousStartDate = currentStartDate.AddMonths(-3);
                        previousEndDate = previousStartDate.AddMonths(3).AddTicks(-1); // End of the previous quarter
                        break;
                    case DashboardFilterBy.PreviousQuarter:
                        // The previous quarter ends one tick before the current quarter's start,
                        // so a current quarter beginning on the first of April gives January
                        // through the end of March.
                        currentStartDate = GetQuarterStart(time).AddMonths(-3); // Start of the previous quarter
                        currentEndDate = currentStartDate.AddMonths(3).AddTicks(-1); // End of the previous quarter
                        previousStartDate = currentStartDate.AddMonths(-3);
                        previousEndDate = previousStartDate.AddMonths(3).AddTicks(-1); // End of the quarter before that
                        break;
                    default:
                        break;
                }
            }

            return (currentStartDate, currentEndDate, previousStartDate, previousEndDate);
        }

        /// <summary>
        /// Builds axis labels for a preset filter: one dd MMM label for single days, weekday names
        /// for weeks, day numbers for months and month names for quarters. An enum value outside
        /// these cases throws ArgumentException.
        /// </summary>
        private static List<string> GenerateCategoriesByFilter(DashboardFilterBy filterBy, DateTime startDate, DateTime endDate)
        {
            List<string> categories = [];

            switch (filterBy)
            {
                case DashboardFilterBy.Today:
                    categories.Add(startDate.ToString("dd MMM"));
                    break;
                case DashboardFilterBy.Yesterday:
                    categories.Add(startDate.ToString("dd MMM"));
                    break;
                case DashboardFilterBy.CurrentWeek:
                    for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                    {
                        categories.Add(date.ToString("ddd"));
                    }
                    break;
                case DashboardFilterBy.PreviousWeek:
                    for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                    {
                        categories.Add(date.ToString("ddd"));
                    }
                    break;
                case DashboardFilterBy.CurrentMonth:
                    for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                    {
                        categories.Add(date.Day.ToString());
                    }
                    break;
                case DashboardFilterBy.PreviousMonth:
                    for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                    {
                        categories.Add(date.Day.ToString());
                    }
                    break;
                case DashboardFilterBy.CurrentQuarter:
                    // Stepping by AddMonths keeps startDate's day of month, so a current quarter
                    // from the first of April to a mid-May end yields Apr and May.
                    for (DateTime date = startDate; date <= endDate; date = date.AddMonths(1))
                    {
                        categories.Add(date.ToString("MMM"));
                    }
                    break;
                case DashboardFilterBy.PreviousQuarter:
                    for (DateTime date = startDate; date <= endDate; date = date.AddMonths(1))
                    {
                        categories.Add(date.ToString("MMM"));
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid filter type");
            }

            return categories;
        }

        /// <summary>
        /// Picks label granularity by range length: up to 7 days gives weekday names, up to 31
        /// gives day numbers, up to 365 gives month names, and longer ranges give years. From day 1
        /// 00:00 to day 11 00:00 is 10 days, so day numbers 1 through 11 are produced, because
        /// endDate itself is included.
        /// </summary>
        public List<string> GenerateCategoriesByDateRange(DateTime startDate, DateTime endDate)
        {
            List<string> categories = [];

            // Calculate the difference in days between start and end dates
            double totalDays = (endDate - startDate).TotalDays;

            // totalDays is fractional, so a range of 7 days and one hour already falls into the
            // day-number branch.
            if (totalDays <= 7)
            {
                // If the range is within a week, show daily data
                for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                {
                    categories.Add(date.ToString("ddd")); // e.g., Mon, Tue, Wed
                }
            }
            else if (totalDays <= 31)
            {
                // If the range is within a month, show daily data
                for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                {
                    categories.Add(date.Day.ToString()); // e.g., 1, 2, 3
                }
            }
            else if (totalDays <= 365)
            {
                // If the range is within a year, show monthly data
                for (DateTime date = startDate; date <= endDate; date = date.AddMonths(1))
                {
                    categories.Add(date.ToString("MMM")); // e.g., Jan, Feb, Mar
                }
            }
            else
            {
                // If the range spans multiple years, show yearly data
                for (DateTime date = startDate; date <= endDate; date = date.AddYears(1))
                {
                    categories.Add(date.ToString("yyyy")); // e.g., 2022, 2023
                }
            }

            return categories;
        }

        /// <summary>
        /// Returns midnight on the first day of date's quarter. (Month - 1) / 3 + 1 maps May to 4 /
        /// 3 + 1 = 2, which gives April 1. Months are always 1 to 12, so the fallback arm is not
        /// reached.
        /// </summary>
        private static DateTime GetQuarterStart(DateTime date)
        {
            int quarter = (date.Month - 1) / 3 + 1;
            return quarter switch
            {
                1 => new DateTime(date.Year, 1, 1),     // Q1: Jan 1
                2 => new DateTime(date.Year, 4, 1),     // Q2: Apr 1
                3 => new DateTime(date.Year, 7, 1),     // Q3: Jul 1
                4 => new DateTime(date.Year, 10, 1),    // Q4: Oct 1
                _ => DateTime.MinValue,
            };
        }

        /// <summary>
        /// Produces an equally long window ending one tick before the current start. A window from
        /// day 10 09:30 to day 12 23:59:59.9999999 lasts 2 days 14:29:59.9999999, so the previous
        /// one runs from day 7 19:00 to day 10 09:29:59.9999999.
        /// </summary>
        private static (DateTime startDate, DateTime endDate) GetPreviousPeriod(DateTime currentStartDate, DateTime currentEndDate)
        {
            var currentPeriodDuration = currentEndDate - currentStartDate;

            var precedingEndDate = currentStartDate.AddTicks(-1);
            var precedingStartDate = precedingEndDate - currentPeriodDuration;

            return (precedingStartDate, precedingEndDate);
        }

        /// <summary>
        /// Both overloads return the raw change, current minus previous: a drop yields a negative
        /// value, and a previous of zero simply returns current.
        /// </summary>
        private int CalculateProgress(int current, int previous)
        {
            return (current - previous);
        }

        /// <summary>
        /// Decimal overload for monetary values, performing the same subtraction.
        /// </summary>
        private decimal CalculateProgress(decimal current, decimal previous)
        {
            return (current - previous);
        }
    }
}
