/*
 * Builds the super-admin report: counts of blocked and newly registered kitchens, riders and
 * customers for a current period and the period before it, plus top-five rankings, complaint
 * rankings and daily average ratings read from the repositories. GetAllCountAsync works out the
 * period from a preset filter (GetFilteredDates, using GetQuarterStart) or from explicit dates
 * (GetPreviousPeriod). It then calls GetKPIsCount four times and each ranking query once, and
 * merges the results into one ResponseDto. GetKPIsCount moves each range from the logged-in user's
 * time zone to UTC before counting. The label helpers turn a filter or a date span into chart axis
 * labels.
 */
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Serilog;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;
using AutoMapper;
using Solvono.DataObject.Entities;
using System.Linq.Expressions;
using Solvono.Shared.Extensions;
using Solvono.Shared.Helpers.TimeZoneHelper;
using System.Dynamic;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Report service for the super-admin area. The unit of work, token reader, mapper, time-zone
    /// helper and logger are handed to BaseService, which exposes the _jwtToken, _logger and
    /// _timeZoneHelper members used below.
    /// </summary>
    public class ReportsService : BaseService, IReportsService
    {
        /// <summary>
        /// Used for the kitchen counts and for the kitchen rankings, complaints and ratings.
        /// </summary>
        private readonly IKitchenRepository _kitchenRepository;
        private readonly ICustomerRepository _customerRepository;
        /// <summary>
        /// Used for the rider counts and for the rider rankings, complaints and ratings.
        /// </summary>
        private readonly IRiderRepository _riderRepository;
        /// <summary>
        /// Used only to load the logged-in user, whose time zone converts the count ranges to UTC.
        /// </summary>
        private readonly IUserRepository _userRepository;

        public ReportsService(IKitchenRepository kitchenRepository, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger, ICustomerRepository customerRepository, IRiderRepository riderRepository, IUserRepository userRepository)
            : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _kitchenRepository = kitchenRepository;
            _customerRepository = customerRepository;
            _riderRepository = riderRepository;
            _userRepository = userRepository;
        }

        /// <summary>
        /// Returns every report figure in one response. Errors are not thrown to the caller: they
        /// come back as a 401, 408 or 500 Status with a Message, and Data is set only on success.
        /// </summary>
        public async Task<ResponseDto<ReportsResponseDto>> GetAllCountAsync(DashboardFilterDto dashboardFilterDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<ReportsResponseDto>();

            try
            {
                var loggedInUserId = await _jwtToken.ExtractUserId(cancellationToken);
                // The token's user id must parse as a Guid, because GetKPIsCount looks the user up
                // by it to get a time zone.
                if (!Guid.TryParse(loggedInUserId, out Guid UserId))
                {
                    _logger.Error($"\n\n GetDashboardCountKPIs Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<ReportsResponseDto> { Message = "Invalid user ID format!", Status = 401 };
                }

                // The statuses are passed as ints because the count filters compare
                // (int)User.Status against this value.
                int BlockStatus = (int)UserStatus.Blocked;
                int ActiveStatus = (int)UserStatus.Active;

                // If FilterBy is null and the two explicit dates are not both given, all four
                // dates stay at DateTime.MinValue and are passed on unchanged.
                DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MinValue;
                DateTime previousStartDate = DateTime.MinValue, previousEndDate = DateTime.MinValue;

                if (dashboardFilterDto.FilterBy != null)
                {
                    (currentStartDate, currentEndDate, previousStartDate, previousEndDate) = GetFilteredDates(dashboardFilterDto.FilterBy);
                }

                // This block runs after the preset, so an explicit StartDate and EndDate pair
                // overrides FilterBy. It applies only when both dates are present.
                if (dashboardFilterDto.StartDate.HasValue && dashboardFilterDto.EndDate.HasValue)
                {
                    DateTime currentDate = DateTime.UtcNow;

                    // The start keeps its calendar day but takes the current UTC time of day. The
                    // end becomes the last tick of EndDate's day. Example: 10 Mar to 12 Mar at
                    // 14:30 UTC gives 10 Mar 14:30:00 to 12 Mar 23:59:59.9999999.
                    currentStartDate = new DateTime(dashboardFilterDto.StartDate.Value.Year, dashboardFilterDto.StartDate.Value.Month, dashboardFilterDto.StartDate.Value.Day, currentDate.Hour, currentDate.Minute, currentDate.Second);
                    currentEndDate = dashboardFilterDto.EndDate.Value.Date.AddDays(1).AddTicks(-1);

                    (previousStartDate, previousEndDate) = GetPreviousPeriod(currentStartDate, currentEndDate);
                }


                // There are four sequential queries: blocked and active, each for the current and
                // the previous range. Each call reloads the user to read the time zone.
                var currentblockCount = await GetKPIsCount(currentStartDate, currentEndDate, BlockStatus, UserId, cancellationToken);
                var previousblockCount = await GetKPIsCount(previousStartDate, previousEndDate, BlockStatus, UserId, cancellationToken);
                var currentnewCount = await GetKPIsCount(currentStartDate, currentEndDate, ActiveStatus, UserId, cancellationToken);
                var previousnewCount = await GetKPIsCount(previousStartDate, previousEndDate, ActiveStatus, UserId, cancellationToken);

                List<Top5KitchenCountDto> top5KitchenCountDtos = new List<Top5KitchenCountDto>();
                List<Top5RiderCountDto> top5RiderCountDtos = new List<Top5RiderCountDto>();
                var AverageRatingKitchen = new List<DayWiseAverageRatingDto>();
                var AverageRatingRider = new List<DayWiseAverageRatingDto>();
                List<Top5KitchenWithLowestTimeToPrepareMealCountDto> top5kitchenWithLowestTimeCount = new List<Top5KitchenWithLowestTimeToPrepareMealCountDto>();

                // The rankings and complaint lists use only the current range; they have no
                // previous-period figure.
                top5RiderCountDtos = await _riderRepository.GetTopRidersWithPercentageAsync(currentStartDate, currentEndDate, cancellationToken);
                top5KitchenCountDtos = await _kitchenRepository.GetTopKitchensWithPercentageAsync(currentStartDate, currentEndDate, cancellationToken);
                top5kitchenWithLowestTimeCount = await _kitchenRepository.GetTop5KitchensWithLowestCookingTimeAsync(currentStartDate, currentEndDate, cancellationToken);

                var Top5KitchenComplains = await _kitchenRepository.GetTop5KitchensWithMostComplaintsAsync(currentStartDate, currentEndDate, cancellationToken);
                var Top5RiderComplains = await _riderRepository.GetTop5RidersWithMostComplaintsAsync(currentStartDate, currentEndDate, cancellationToken);

                // The ratings get the raw filter DTO, not the dates computed above, so the
                // repository does its own date handling.
                var AverageRatingKitchens = await _kitchenRepository.GetAverageRatingsByKitchenAndDayAsync(dashboardFilterDto, cancellationToken);
                var AverageRatingriders = await _riderRepository.GetAverageRatingsByRiderAndDayAsync(dashboardFilterDto, cancellationToken);

                response.Status = 200;
                response.Message = "All Count  retrieved successfully.";
                // Each ReportsCountDto pairs the current count (Count) with the previous-period
                // count (PreCount) for the same status and entity type.
                response.Data = new ReportsResponseDto
                {
                    BlockKitchens = new ReportsCountDto
                    {
                        Label = "Block Kitchens",
                        Count = currentblockCount.Kitchens,
                        PreCount = previousblockCount.Kitchens
                    },
                    BlockRiders = new ReportsCountDto
                    {
                        Label = "Block Riders",
                        Count = currentblockCount.Riders,
                        PreCount = previousblockCount.Riders
                    },
                    BlockCustomers = new ReportsCountDto
                    {
                        Label = "Block Customers",
                        Count = currentblockCount.Customers,
                        PreCount = previousblockCount.Customers
                    },
                    NewKitchens = new ReportsCountDto
                    {
                        Label = "New Kitchens Registered",
                        Count = currentnewCount.Kitchens,
                        PreCount = previousnewCount.Kitchens
                    },
                    NewRiders = new ReportsCountDto
                    {
                        Label = "New Riders Registered",
                        Count = currentnewCount.Riders,
                        PreCount = previousnewCount.Riders
                    },
                    NewCustomers = new ReportsCountDto
                    {
                        Label = "New Customers Registered",
                        Count = currentnewCount.Customers,
                        PreCount = previousnewCount.Customers
                    },
                    Top5KitchenCount = top5KitchenCountDtos,
                    Top5RiderCount = top5RiderCountDtos,
                    Top5KitchenWithLowestTimeForMealCount = top5kitchenWithLowestTimeCount,
                    Top5KitchenComplaints = Top5KitchenComplains,
                    Top5RiderComplaints = Top5RiderComplains,
                    AverageRatingKitchen = AverageRatingKitchens,
                    AverageRatingRider = AverageRatingriders
                };
            }
            catch (OperationCanceledException)
            {
                // A cancelled token ends up here, including one cancelled during the repository
                // calls, and is reported as 408 rather than 500.
                _logger.Error("Operation was canceled during Fetching Report Data.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"An unexpected error occurred during BlockKitchenCount.");
                response.Status = 500;
                // The exception text is appended to the message returned to the caller.
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Counts kitchens, customers and riders created within the range and currently holding the
        /// given status. Kitchens are dated by their own CreatedAt; customers and riders by their
        /// User's CreatedAt.
        /// </summary>
        private async Task<ReportCountAPIsDto> GetKPIsCount(DateTime startDate, DateTime endDate, int status, Guid userId, CancellationToken cancellationToken = default)
        {
            var user = await _userRepository.GetById(userId, cancellationToken);
            // Both bounds are treated as the user's local time and moved to UTC, so the calendar
            // days compared below follow that shift.
            startDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, startDate);
            endDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(user.TimeZone, endDate);

            // Only the Date parts are compared, inclusive at both ends, so any creation on the
            // first or last calendar day counts. For example, ThisDay passes the same instant as
            // start and end, which still matches everything created on that whole day.
            Expression<Func<Kitchen, bool>> kitchenFilter = kitchen => kitchen.CreatedAt.Date >= startDate.Date && kitchen.CreatedAt.Date <= endDate.Date && (int)kitchen.User.Status == status;
            Expression<Func<Customer, bool>> customerFilter = customer => customer.User.CreatedAt.Date >= startDate.Date && customer.User.CreatedAt.Date <= endDate.Date && (int)customer.User.Status == status;
            Expression<Func<Rider, bool>> riderFilter = rider => rider.User.CreatedAt.Date >= startDate.Date && rider.User.CreatedAt.Date <= endDate.Date && (int)rider.User.Status == status;

            var Kitchens = await _kitchenRepository.GetCountAsync(kitchenFilter, cancellationToken);
            var Customers = await _customerRepository.GetCountAsync(customerFilter, cancellationToken);
            var Riders = await _riderRepository.GetCountAsync(riderFilter, cancellationToken);

            return new ReportCountAPIsDto
            {
                Customers = Customers,
                Kitchens = Kitchens,
                Riders = Riders
            };
        }

        /// <summary>
        /// Maps a preset to a current range and a comparison range, all based on the current UTC
        /// time. Most ranges keep that time of day; the quarter ranges start at midnight. A value
        /// not handled by the switch leaves all four dates at MinValue.
        /// </summary>
        private static (DateTime CurrentStartDate, DateTime CurrentEndDate, DateTime PreviousStartDate, DateTime PreviousEndDate) GetFilteredDates(DashboardFilterBy? filterBy)
        {
            DateTime currentStartDate = DateTime.MinValue, currentEndDate = DateTime.MinValue;
            DateTime previousStartDate = DateTime.MinValue, previousEndDate = DateTime.MinValue;
            DateTime CurrentDate = DateTime.UtcNow;


            if (filterBy is not null)
            {
                switch (filterBy)
                {
                    case DashboardFilterBy.ThisDay:

                        // Start and end are the same instant. The count filters compare dates
                        // only, so this still covers the whole of today, and the one-minute
                        // previous window covers the whole of yesterday.
                        currentStartDate = CurrentDate;
                        currentEndDate = CurrentDate;
                        previousStartDate = currentStartDate.AddDays(-1);
                        previousEndDate = previousStartDate.AddMinutes(1);

                        break;
                    case DashboardFilterBy.LastDay:
                        currentStartDate = CurrentDate.AddDays(-1);
                        currentEndDate = currentStartDate.AddMinutes(1);
                        previousStartDate = currentStartDate.AddDays(-1);
                        previousEndDate = previousStartDate.AddMinutes(1);

                        break;
                    case DashboardFilterBy.ThisWeek:
                        // Moves back to Monday. For Wednesday (3) it adds -2 days. For Sunday (0)
                        // it adds +1, which lands in the future, so the check below takes it back
                        // 7 days to the Monday six days earlier.
                        currentStartDate = CurrentDate.AddDays(-(int)CurrentDate.DayOfWeek + 1);
                        if (currentStartDate > CurrentDate)
                        {
                            currentStartDate = currentStartDate.AddDays(-7);
                        }
                        currentEndDate = CurrentDate;
                        previousStartDate = currentStartDate.AddDays(-7);
                        // The previous week runs for exactly seven days, ending one tick before
                        // this week's start.
                        previousEndDate = previousStartDate.AddDays(7).AddTicks(-1);

                        break;
                    case DashboardFilterBy.LastWeek:
                        // (DayOfWeek + 6) % 7 counts days since Monday (Mon 0 to Sun 6);
                        // subtracting 7 more gives the previous week's Monday. For a Wednesday
                        // that is 2 + 7 = 9 days back.
                        currentStartDate = CurrentDate.AddDays(-(((int)CurrentDate.DayOfWeek + 6) % 7) - 7);
                        // The range runs Monday to Sunday at the same time of day, six days apart.
                        currentEndDate = currentStartDate.AddDays(6);
                        previousStartDate = currentStartDate.AddDays(-7);
                        previousEndDate = previousStartDate.AddDays(6);
                        break;
                    case DashboardFilterBy.ThisMonth:
                        // The current month runs from the 1st, at the current time of day, up to
                        // now. The previous month is the full month before it, ending one tick
                        // before this start.
                        currentStartDate = new DateTime(CurrentDate.Year, CurrentDate.Month, 1, CurrentDate.Hour, CurrentDate.Minute, CurrentDate.Second);
                        currentEndDate = CurrentDate;
                        previousStartDate = currentStartDate.AddMonths(-1);
                        previousEndDate = previousStartDate.AddMonths(1).AddTicks(-1);

                        break;
                    case DashboardFilterBy.LastMonth:
                        // Example: now 15 Mar 10:00 gives a current range of 1 Feb 10:00 to 28 Feb
                        // 10:00 in a non-leap year, and a previous range of 1 Jan 10:00 to 31 Jan
                        // 10:00.
                        currentStartDate = new DateTime(CurrentDate.Year, CurrentDate.Month, 1, CurrentDate.Hour, CurrentDate.Minute, CurrentDate.Second).AddMonths(-1);
                        currentEndDate = currentStartDate.AddMonths(1).AddDays(-1);
                        previousStartDate = currentStartDate.AddMonths(-1);
                        previousEndDate = previousStartDate.AddMonths(1).AddDays(-1);

                        break;
                    case DashboardFilterBy.ThisQuarter:
                        // GetQuarterStart returns midnight, so this range runs from the quarter's
                        // first day at 00:00 up to now.
                        currentStartDate = GetQuarterStart(CurrentDate);
                        currentEndDate = CurrentDate;
                        previousStartDate = currentStartDate.AddMonths(-3);
                        previousEndDate = previousStartDate.AddMonths(3).AddTicks(-1);

                        break;
                    case DashboardFilterBy.LastQuarter:
                        // Last quarter is the three full months before the current quarter, ending
                        // one tick before it starts. The previous range is the three months before
                        // that.
                        currentStartDate = GetQuarterStart(CurrentDate).AddMonths(-3);
                        currentEndDate = currentStartDate.AddMonths(3).AddTicks(-1);
                        previousStartDate = currentStartDate.AddMonths(-3);
                        previousEndDate = previousStartDate.AddMonths(3).AddTicks(-1);

                        break;
                }
            }

            return (currentStartDate, currentEndDate, previousStartDate, previousEndDate);
        }

        /// <summary>
        /// Builds chart labels for a preset: one day label for single days, weekday names for
        /// weeks, day numbers for months and month names for quarters. The names come from the
        /// current culture. Any other value throws ArgumentException.
        /// </summary>
        private static List<string> GenerateCategoriesByFilter(DashboardFilterBy filterBy, DateTime startDate, DateTime endDate)
        {
            var categories = new List<string>();

            switch (filterBy)
            {
                case DashboardFilterBy.ThisDay:
                    categories.Add(startDate.ToString("dd MMM")); // Single Day Label
                    break;

                case DashboardFilterBy.LastDay:
                    categories.Add(startDate.ToString("dd MMM")); // Single Day Label
                    break;

                case DashboardFilterBy.ThisWeek:
                    // The loop includes both ends and keeps startDate's time of day. It stops once
                    // a step passes endDate's exact instant.
                    for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    {
                        categories.Add(day.ToString("ddd")); // Mon, Tue, etc.
                    }
                    break;

                case DashboardFilterBy.LastWeek:
                    for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    {
                        categories.Add(day.ToString("ddd")); // Mon, Tue, etc.
                    }
                    break;

                case DashboardFilterBy.ThisMonth:
                    for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    {
                        categories.Add(day.Day.ToString()); // Date (1, 2, 3, ...)
                    }
                    break;

                case DashboardFilterBy.LastMonth:
                    for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    {
                        categories.Add(day.Day.ToString()); // Date (1, 2, 3, ...)
                    }
                    break;

                case DashboardFilterBy.ThisQuarter:
                    // Steps a month at a time from startDate's day. With the LastQuarter range,
                    // from the 1st to the last tick, this gives three month names.
                    for (var month = startDate; month <= endDate; month = month.AddMonths(1))
                    {
                        categories.Add(month.ToString("MMM")); // Jan, Feb, etc.
                    }
                    break;

                case DashboardFilterBy.LastQuarter:
                    for (var month = startDate; month <= endDate; month = month.AddMonths(1))
                    {
                        categories.Add(month.ToString("MMM")); // Jan, Feb, etc.
                    }
                    break;

                default:
                    throw new ArgumentException("Invalid filter type");
            }

            return categories;
        }

        /// <summary>
        /// Picks the label granularity from the span length: up to 7 days gives weekday names, up
        /// to 31 gives day numbers, up to 365 gives month names, and anything longer gives years.
        /// If endDate is before startDate, the span is negative, the first branch is taken, and the
        /// loop adds nothing.
        /// </summary>
        public List<string> GenerateCategoriesByDateRange(DateTime startDate, DateTime endDate)
        {
            var categories = new List<string>();

            double totalDays = (endDate - startDate).TotalDays;

            // Both ends are included, so a span of exactly 7 days yields 8 labels. For example, 3
            // Mar to 10 Mar gives Mon through the next Mon.
            if (totalDays <= 7) // Less than or equal to 7 days (Day Wise)
            {
                for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    categories.Add(day.ToString("ddd")); // Mon, Tue, etc.
            }
            else if (totalDays <= 31) // Between 8-31 days (Month Wise)
            {
                for (var day = startDate; day <= endDate; day = day.AddDays(1))
                    categories.Add(day.Day.ToString()); // Date (1, 2, 3, ...)
            }
            else if (totalDays <= 365) // Between 32-365 days (Quarter Wise)
            {
                // Example: 1 Jan to 31 Mar is 89 days, which gives Jan, Feb and Mar. The steps
                // keep the start's day of month, and a step that passes endDate is dropped.
                for (var month = startDate; month <= endDate; month = month.AddMonths(1))
                    categories.Add(month.ToString("MMM")); // Jan, Feb, etc.
            }
            else // More than 365 days (Year Wise)
            {
                for (var year = startDate; year <= endDate; year = year.AddYears(1))
                    categories.Add(year.ToString("yyyy")); // 2023, 2024, etc.
            }

            return categories;
        }

        /// <summary>
        /// (Month - 1) / 3 + 1 maps months 1 to 12 onto quarters 1 to 4. For example, August gives
        /// 7 / 3 + 1 = 3, so the result is 1 Jul at midnight. No valid month reaches the discard
        /// arm.
        /// </summary>
        private static DateTime GetQuarterStart(DateTime date) =>
            (((date.Month - 1) / 3) + 1) switch
            {
                1 => new DateTime(date.Year, 1, 1),
                2 => new DateTime(date.Year, 4, 1),
                3 => new DateTime(date.Year, 7, 1),
                4 => new DateTime(date.Year, 10, 1),
                _ => DateTime.MinValue
            };

        /// <summary>
        /// Returns a window of the same length ending one tick before the current start. Example:
        /// 10 Mar 14:30:00 to 12 Mar 23:59:59.9999999 gives 8 Mar 05:00:00 to 10 Mar
        /// 14:29:59.9999999.
        /// </summary>
        private static (DateTime, DateTime) GetPreviousPeriod(DateTime currentStartDate, DateTime currentEndDate)
        {
            var duration = currentEndDate - currentStartDate;
            var previousEndDate = currentStartDate.AddTicks(-1);
            return (previousEndDate - duration, previousEndDate);
        }

        /// <summary>
        /// The difference between the current and previous values: positive means an increase,
        /// negative a drop. For example, 12 against 9 gives 3.
        /// </summary>
        private int CalculateProgress(int current, int previous)
        {
            return current - previous;
        }

        /// <summary>
        /// The decimal version of the same difference, for values such as averages.
        /// </summary>
        private decimal CalculateProgress(decimal current, decimal previous)
        {
            return current - previous;
        }
    }
}
