/*
 * Serves admin-side rider reads: a filtered, sorted, paged rider list, a count of riders awaiting
 * approval, one rider's detail with order, earning and rating figures, and the calling rider's
 * wallet history. Every method first reads the caller's id from the JWT and returns 401 if it is
 * not a GUID. The list and detail methods load the caller's user record so timestamps can be shown
 * in that caller's time zone. Repository calls build the queries from expression predicates and
 * ordering delegates. Cancellation maps to a 408 response and any other exception maps to a 500
 * response.
 */
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Response;
using Microsoft.AspNetCore.Http;
using Serilog;
using Solvono.Shared.Helpers.Pagination;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using System.Linq.Expressions;
using Solvono.DataObject.Entities;
using Solvono.Shared.Models.Pagination;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Customer;
using System.Dynamic;

namespace Solvono.Business.Concrete;

public partial class RiderService : BaseService, IRiderService
{
    /// <summary>
    /// Returns one page of riders filtered by account status and an optional search field, sorted
    /// by an optional key. Each rider also carries the global pending-approval count. Timestamps
    /// are converted to the caller's local time.
    /// </summary>
    public async Task<ResponseDto<Response<List<RiderViewModel>>>> GetAllRidersAsync(PaginationFilter filter, GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default)
    {
        try
        {


            var userGuid = Guid.Empty;
            // The caller's id is needed only to load the caller's time zone for the timestamp
            // conversion below.
            var id = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(id, out userGuid))
            {
                _logger.Error($@"

 GetAllKitchens Invalid GUID! UserId: {userGuid}");
                return new ResponseDto<Response<List<RiderViewModel>>>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            }

            var user = await _userRepository.GetById(userGuid, cancellationToken);

            var pagination = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // With status All, only Approved and UnApproved riders are listed, so Pending and any
            // other status are left out. Any other status value matches riders with exactly that
            // status.
            Expression<Func<Rider, bool>> predicate = kitchen => status == GlobalEnums.UserStatus.All
                ? kitchen.User.Status == GlobalEnums.UserStatus.Approved || kitchen.User.Status == GlobalEnums.UserStatus.UnApproved
                : kitchen.User.Status == status;

            // Used when sorting is empty or names no known option.
            Func<IQueryable<Rider>, IOrderedQueryable<Rider>> orderBy = query => query.OrderByDescending(k => k.User.CreatedAt); // Default ordering


            // The key is parsed case-insensitively, so "email" and "Email" both select the email
            // filter. A key that does not parse, or a blank search, leaves the status-only
            // predicate in place.
            if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var searchAll) && !string.IsNullOrWhiteSpace(search))
            {
                switch (searchAll)
                {
                    // Each case rebuilds the full predicate because the status condition must be
                    // repeated next to the search condition. For example, key "name" with search
                    // "ann" and status All keeps Approved or UnApproved riders whose name contains
                    // "ann".
                    case GlobalEnums.SearchAll.Email:
                        predicate = k => (status == GlobalEnums.UserStatus.All
                                         ? k.User.Status == GlobalEnums.UserStatus.Approved || k.User.Status == GlobalEnums.UserStatus.UnApproved
                                         : k.User.Status == status) &&
                                         k.User.Email.Contains(search);
                        break;

                    case GlobalEnums.SearchAll.Name:
                        predicate = k => (status == GlobalEnums.UserStatus.All
                                         ? k.User.Status == GlobalEnums.UserStatus.Approved || k.User.Status == GlobalEnums.UserStatus.UnApproved
                                         : k.User.Status == status) &&
                                         k.User.Name.Contains(search);
                        break;

                    // Phone number is read from the rider entity itself, while the other
                    // searchable fields come from the linked user.
                    case GlobalEnums.SearchAll.PhoneNumber:
                        predicate = k => (status == GlobalEnums.UserStatus.All
                                         ? k.User.Status == GlobalEnums.UserStatus.Approved || k.User.Status == GlobalEnums.UserStatus.UnApproved
                                         : k.User.Status == status) &&
                                         k.PhoneNumber.Contains(search);
                        break;

                    case GlobalEnums.SearchAll.SolvonoNumber:
                        predicate = k => (status == GlobalEnums.UserStatus.All
                                         ? k.User.Status == GlobalEnums.UserStatus.Approved || k.User.Status == GlobalEnums.UserStatus.UnApproved
                                         : k.User.Status == status) &&
                                         k.User.SolvonoNumber.Contains(search);
                        break;

                    // Options such as Date parse successfully but have no search field, so they
                    // fall through and the status-only filter stays.
                    default:
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(sorting))
            {
                // A leading "-" means descending. For example, "-name" sorts by name from Z to A,
                // and "date" sorts oldest first.
                bool isDescending = sorting.StartsWith("-");
                var rawOrder = isDescending ? sorting.Substring(1) : sorting;

                if (Enum.TryParse<GlobalEnums.SearchAll>(rawOrder, true, out var sortOption))
                {
                    switch (sortOption)
                    {
                        case GlobalEnums.SearchAll.Name:
                            orderBy = isDescending ? query => query.OrderByDescending(k => k.User.Name)
                                                   : query => query.OrderBy(k => k.User.Name);
                            break;

                        case GlobalEnums.SearchAll.Email:
                            orderBy = isDescending ? query => query.OrderByDescending(k => k.User.Email)
                                                   : query => query.OrderBy(k => k.User.Email);
                            break;

                        case GlobalEnums.SearchAll.Date:
                            orderBy = isDescending ? query => query.OrderByDescending(k => k.User.CreatedAt)
                                                   : query => query.OrderBy(k => k.User.CreatedAt);
                            break;

                        // A parsed option with no sort column, such as PhoneNumber, falls back to
                        // the default newest-first order.
                        default:
                            orderBy = query => query.OrderByDescending(k => k.User.CreatedAt);
                            break;
                    }
                }
            }

            // The repository returns the page of rider view models together with the total count
            // matching the predicate, which drives the paging metadata.
            var ridersData = await _riderRepository.GetRidersWithCountAsync(predicate, orderBy, pagination, true, cancellationToken);

            var riders = ridersData.Item1;
            var totalRecords = ridersData.Item2;

            // Counts Pending riders regardless of the status and search filters, so every list
            // response shows the same new-request figure.
            var pendingRidersCount = await _riderRepository.CountPendingAsync(k => k.User.Status == GlobalEnums.UserStatus.Pending, cancellationToken);

            // The view models are changed in place, and ToList makes the page concrete before it
            // is handed to the pagination helper.
            riders = riders.Select(k =>
            {
                // The caller's time zone is used, not the rider's, so two admins in different
                // zones see different local times for the same rider.
                k.CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, k.CreatedAt);
                k.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, k.UpdatedAt);
                // The format gives day/month/year and a 12-hour clock with an AM/PM marker.
                k.FormattedCreatedAt = k.CreatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt");
                k.FormattedUpdatedAt = k.UpdatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt");
                k.NewRequestCount = pendingRidersCount != 0 ? pendingRidersCount : 0;
                return k;

            }).ToList();
            // The pagination helper returns the page items and the total, page count and
            // previous/next flags. These are copied into the API response together with the
            // requested page number and page size.
            var pagedResponse = _paginationHelper.CreatePagedResponse(riders, pagination, totalRecords);

            var apiResponse = new Response<List<RiderViewModel>>
            {
                ResponseData = pagedResponse.ResponseData,
                currentPage = pagination.PageNumber,
                pageSize = pagination.PageSize,
                totalCount = pagedResponse.totalCount,
                totalPages = pagedResponse.totalPages,
                hasPrevious = pagedResponse.hasPrevious,
                hasNext = pagedResponse.hasNext,
            };

            return new ResponseDto<Response<List<RiderViewModel>>>
            {
                Data = apiResponse,
                Message = apiResponse.ResponseData.Any() ? "Riders fetched successfully" : "Riders not found!",
                Status = 200
            };
        }
        catch (OperationCanceledException)
        {
            // This catch must come before the general Exception catch, because C# rejects a catch
            // for a derived exception placed after one for its base.
            _logger.Error("Operation was canceled during GetAllRidersAsync.");
            return new ResponseDto<Response<List<RiderViewModel>>>
            {
                Message = "Operation timed out.",
                Status = 408
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retreving the GetAllRidersAsync: " + ex.Message);
            return new ResponseDto<Response<List<RiderViewModel>>>
            {
                Message = "An error occurred while retrieving GetAllRidersAsync: " + ex.Message,
                Status = StatusCodes.Status500InternalServerError
            };
        }
    }

    /// <summary>
    /// Returns the number of riders whose user status is Pending, the same condition the rider list
    /// uses for its new-request count.
    /// </summary>
    public async Task<ResponseDto<int>> GetPendingRiderCountAsync(CancellationToken cancellationToken = default)
    {
        try
        {

            var riderGuid = Guid.Empty;
            // The parsed id is used only to reject callers without a valid GUID; the count itself
            // does not depend on who calls.
            var id = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(id, out riderGuid))
            {
                _logger.Error($@"

 GetTotalKitchenCount Invalid GUID! UserId: {riderGuid}");
                return new ResponseDto<int>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            }

           
            // Define the predicate for filtering
            var predicate = (Expression<Func<Rider, bool>>)(Rider => Rider.User.Status == GlobalEnums.UserStatus.Pending);

            // Fetch the total count of riders based on the predicate
            var totalPendingRidersCount = await _riderRepository.GetCountAsync(predicate, cancellationToken);

            // Construct the response
            var response = new Response<int>
            {
                ResponseData = totalPendingRidersCount
            };

            return new ResponseDto<int>
            {
                Data = totalPendingRidersCount,
                Message = totalPendingRidersCount > 0 ? "Total Pending Riders found." : "No Riders found.",
                Status = 200
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Riders.");
            return new ResponseDto<int>
            {
                Message = "Operation timed out.",
                Status = 408
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving the total Riders count: " + ex.Message);
            return new ResponseDto<int>
            {
                Message = "An error occurred while retrieving the total Riders count: " + ex.Message,
                Status = StatusCodes.Status500InternalServerError
            };
        }
    }

    /// <summary>
    /// Builds a detail view for one rider: the rider's profile plus order, revenue, earning,
    /// delivered and cancelled figures for a chosen period. Each figure is paired with the same
    /// figure over the last seven days. It also returns negative comments, revenue breakdown and
    /// average ratings for the chosen period.
    /// </summary>
    public async Task<ResponseDto<RiderDetailDataById>> GetRiderData(Guid riderId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = new ResponseDto<RiderDetailDataById>();

            var RiderGuid = Guid.Empty;
            var id = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(id, out RiderGuid))
            {
                _logger.Error($@"

 GetRiderData Invalid GUID! UserId: {RiderGuid}");
                return new ResponseDto<RiderDetailDataById>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            }
            // Loaded only for the caller's time zone, used to convert the rider's timestamps.
            var user = await _userRepository.GetById(RiderGuid, cancellationToken);


            // Checked for null before any metric query runs, so an unknown rider id costs one
            // query and returns 404.
            RiderViewModel? riderData = await _riderRepository.GetRider(riderId, true, cancellationToken);

            if (riderData == null)
            {
                return new ResponseDto<RiderDetailDataById>
                {
                    Message = "Rider not found!",
                    Status = StatusCodes.Status404NotFound
                };
            }
            riderData.CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, riderData.CreatedAt);
            riderData.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, riderData.UpdatedAt);
            // Unlike the list, the detail view shows only the date, written as the full month
            // name, day and year.
            riderData.FormattedCreatedAt = riderData.CreatedAt.ToString("MMMM dd, yyyy");
            riderData.FormattedUpdatedAt = riderData.UpdatedAt.ToString("MMMM dd, yyyy");
            // With no dates given, the period is the current UTC day, from midnight to one tick
            // before the next midnight. For example, a call with both dates null covers all of
            // today.
            startdate ??= DateTime.UtcNow.Date;
            enddate ??= DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

            // The comparison window is a rolling seven days ending now, and it does not depend on
            // startdate or enddate.
            var previousWeekEnds = DateTime.UtcNow;
            var previousWeekStarts = previousWeekEnds.AddDays(-7);


            List<RiderNegativeComments> riderNegativeComments = new List<RiderNegativeComments>();


            // The figures are awaited one after another, two per metric: one for the chosen period
            // and one for the rolling week.
            int TotalOrder = await _riderRepository.GetTotalOrdersByRiderIdAsync(
                riderId,
                startdate
               , enddate
                );
            int LastWeekTotalOrder = await _riderRepository.GetTotalOrdersByRiderIdAsync(riderId, previousWeekStarts, previousWeekEnds);

            decimal Revenue = await _riderRepository.GetRiderRevenueAsync(riderId, startdate, enddate);
            decimal LastWeekRevenue = await _riderRepository.GetRiderRevenueAsync(riderId, previousWeekStarts, previousWeekEnds);

            decimal TotalEarning = await _riderRepository.GetTotalEarningByRiderIdAsync(riderId, startdate, enddate);
            decimal LastWeekTotalEarning = await _riderRepository.GetTotalEarningByRiderIdAsync(riderId, previousWeekStarts, previousWeekEnds);

            int DeliveredOrder = await _riderRepository.GetTotalDeliveredOrdersByRiderIdAsync(riderId, startdate, enddate);
            int LastWeekDeliveredOrder = await _riderRepository.GetTotalDeliveredOrdersByRiderIdAsync(riderId, previousWeekStarts, previousWeekEnds);

            int CancelledOrder = await _riderRepository.GetTotalCancelledOrdersByRiderIdAsync(riderId, startdate, enddate);
            int LastWeekCancelledOrder = await _riderRepository.GetTotalCancelledOrdersByRiderIdAsync(riderId, previousWeekStarts, previousWeekEnds);

            // Comments, revenue breakdown and ratings are fetched only for the chosen period and
            // have no last-week counterpart.
            riderNegativeComments = await _riderRepository.GetRidersNegativeCommentByIdAsync(
                      riderId,
                        startdate,
                       enddate);
            // Revenue breakdown comes back as an ExpandoObject, so its shape is decided by the
            // repository and passed through unchanged.
            ExpandoObject RiderRevenue = await _riderRepository.GetRiderRevenueByIdAsync(riderId, startdate, enddate);
            AverageRatingDto averageratingRider = await _riderRepository.GetAverageRatingsByRiderIdAndDayAsync(
               riderId,
                  startdate,
                 enddate);


            response.Status = StatusCodes.Status200OK;
            response.Message = "All Details of Rider  retrieved successfully.";
            // All figures are assembled into a single DTO; the rider's view model travels inside
            // it as ViewModel.
            response.Data = new RiderDetailDataById
            {
                ViewModel = riderData,


                TotalOrder = TotalOrder,
                TotalEarning = TotalEarning,
                LastWeekTotalEarning = LastWeekTotalEarning,
                LastWeekTotalOrder = LastWeekTotalOrder,
                DeliveredOrder = DeliveredOrder,
                LastWeekDeliveredOrder = LastWeekDeliveredOrder,
                CancelledOrder = CancelledOrder,
                LastWeekCancelledOrder = LastWeekCancelledOrder,
                RiderNegativeComments = riderNegativeComments,
                RevenueRider = RiderRevenue,
                averageratingRider = averageratingRider,
                Revenue = Revenue,
                LastWeekRevenue = LastWeekRevenue,

            };

            // The success message is always the same, even when every figure is zero.
            return response;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during GetRiderData.");
            return new ResponseDto<RiderDetailDataById>
            {
                Message = "Operation timed out.",
                Status = 408
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retreving the rider: " + ex.Message);
            return new ResponseDto<RiderDetailDataById>
            {
                Message = "An error occurred while retrieving rider: " + ex.Message,
                Status = StatusCodes.Status500InternalServerError
            };
        }
    }

    /// <summary>
    /// Pages the calling rider's wallet transactions between two dates. A transaction matches if it
    /// is on the caller's own wallet or tied to an order assigned to the caller's rider record.
    /// Newest transactions come first.
    /// </summary>
    public async Task<ResponseDto<Response<List<WalletTransactionViewModel?>>>> GetWalletHistoryAsync(DatesFilterDto datesFilterDto, PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
          {
            // Extract user ID
            var UserId = Guid.Empty;
            // The id from the token is a user id; it is mapped to a rider id later for the
            // order-based match.
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
            {
                _logger.Error($@"

 Rider: GetWalletHistoryAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<Response<List<WalletTransactionViewModel?>>>
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null,
                };
            }

           

               // If either date is missing, both are replaced with the current week. Given dates
               // are instead treated as the caller's local time and converted to UTC.
               if(datesFilterDto.StartDate == null || datesFilterDto.EndDate == null)
            {
                DateTime today = DateTime.UtcNow;
               // DayOfWeek counts from Sunday as 0, so (day + 6) % 7 is the number of days since
               // Monday. Sunday gives 6 days back and Wednesday gives 2. The time of day is kept,
               // but the predicate compares dates only.
               DateTime weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); // Monday
               datesFilterDto.StartDate = weekStart;
               // The end of the week is Monday plus six days, which is the Sunday of that week.
               datesFilterDto.EndDate = weekStart.AddDays(6);
            }
               

               else 
            {
                DateTime providedStartDate = (DateTime)datesFilterDto.StartDate;
                DateTime providedEndDate =(DateTime)datesFilterDto.EndDate;
               
           
                 
                // If the user has no stored time zone, the given dates are used unconverted.
                var userTimeZoneId = await _userRepository.GetUserTimeZoneAsync(UserId, cancellationToken);
                if (!string.IsNullOrEmpty(userTimeZoneId))
                {
                    // Each conversion is tried separately, so a failure keeps that date as given
                    // and logs the error instead of failing the request.
                    try
                    {
                        datesFilterDto.StartDate  = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZoneId, providedStartDate);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($@"

 Rider GetWalletHistoryAsync User_to_Utc_Error: utcStartDate: {providedStartDate} , error: {ex.Message}");
                    }
                    try
                    {
                        datesFilterDto.EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZoneId, (DateTime)datesFilterDto.EndDate);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($@"

 Rider GetWalletHistoryAsync User_to_Utc_Error: userEndDate: {providedEndDate} , error: {ex.Message}");
                    }
                }

            }



              // Create filters for wallet history query
            var pagination = new PaginationFilter(filter.PageNumber, filter.PageSize);
            

            // Lets the predicate also match order transactions linked to this rider.
            var RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId,cancellationToken);

            
         


            // Fetch wallet history data and details
            Expression<Func<WalletTransaction, bool>> predicate = history =>
                (history.Wallet.UserId == UserId ||( history.Order != null && history.Order.RiderId == RiderId))
                 && (history.TransactionDate.Date >= datesFilterDto.StartDate.Value.Date && history.TransactionDate.Date <= datesFilterDto.EndDate.Value.Date);
            // The ordering is fixed; this method takes no sort parameter.
            Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>> orderBy = query => query.OrderByDescending(k => k.TransactionDate); // Default ordering
            // The repository returns the page of view models and the total count of matching
            // transactions as a tuple.
            var (walletHistories, totalRecords) = await _riderRepository.GetWalletHistoryAsync(predicate , orderBy,
                pagination,
                true, // Include joined entities if needed
               
                cancellationToken
            );

            // Create a paginated response
            var pagedResponse = _paginationHelper.CreatePagedResponse(walletHistories, pagination, totalRecords);
            var apiResponse = new Response<List<WalletTransactionViewModel>>
            {
                ResponseData = pagedResponse.ResponseData,
                currentPage = pagination.PageNumber,
                pageSize = pagination.PageSize,
                totalCount = pagedResponse.totalCount,
                totalPages = pagedResponse.totalPages,
                hasPrevious = pagedResponse.hasPrevious,
                hasNext = pagedResponse.hasNext,

            };


            return new ResponseDto<Response<List<WalletTransactionViewModel?>>>
            {
                Data = apiResponse,
            
                Message = totalRecords == 0 ? "Wallet history not found." : "Wallet history found.",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All Rider: GetWalletHistoryAsync.");
            return new ResponseDto<Response<List<WalletTransactionViewModel?>>>
            {
                Data = null,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            // Logs the whole exception object, with its stack trace, rather than only its message.
            _logger.Error(ex, "An error occurred while retrieving Rider: GetWalletHistoryAsync");
            return new ResponseDto<Response<List<WalletTransactionViewModel?>>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving wallet history: " + ex.Message,
                Data = null,
            };
        }
    }

}
