/*
 * Builds two read-only views for the kitchen owned by the user in the caller's JWT: a dashboard of
 * delivered-order revenue and counts of finished orders in a date range, and a paged list of that
 * kitchen's customer reviews. Both methods first parse the user id from the token and return a 401
 * response if it is not a GUID. They then look up the user's kitchen through the kitchen
 * repository. Each method wraps its work in try/catch and always returns a ResponseDto: 408 on
 * cancellation, 500 with the exception message otherwise.
 */
using System.Linq.Expressions;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    public async Task<ResponseDto<KitchenDashboardViewModel>> GetKitchenDashboardAsync(
        KitchenDashboardFilterDto dashboardFilterDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<KitchenDashboardViewModel>();
        try
        {
            if(!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
            {
                _logger.Error($"\n\n GetKitchenDashboardAsync Invalid GUID! UserId: {UserId}");
                response.Status = StatusCodes.Status401Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }

            var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);
            // Both dates must be present to use the caller's range; if either is missing, both are
            // replaced by the current UTC week.
            if (dashboardFilterDto.StartDate is null || dashboardFilterDto.EndDate is null)
            {
                // default to this week
                var today = DateTime.UtcNow;
                // Shifts DayOfWeek so Monday is 0: Sunday (0) gives 6, Monday (1) gives 0,
                // Wednesday (3) gives 2, so subtracting lands on Monday and EndDate falls on the
                // following Sunday.
                var daysSinceMonday = ((int)today.DayOfWeek + 6) % 7;
                var startOfWeek = today.AddDays(-daysSinceMonday);
                dashboardFilterDto.StartDate = startOfWeek;
                dashboardFilterDto.EndDate = startOfWeek.AddDays(6);
            }
            else
            {
                var providedStartDate = dashboardFilterDto.StartDate.Value;
                var providedEndDate = dashboardFilterDto.EndDate.Value;
                // A caller-supplied range is read as the kitchen's local time and converted to
                // UTC; with no stored time zone the values are used unchanged.
                var userTimeZone = await _kitchenRepository.GetKitchenTimeZone(UserId, cancellationToken);
                if (!string.IsNullOrEmpty(userTimeZone))
                {
                    // Each conversion has its own catch, so a failed conversion only logs and
                    // leaves that date as the caller sent it, without stopping the request.
                    try
                    {
                        dashboardFilterDto.StartDate =
                            _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, providedStartDate);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"\n\n GetKitchenDashboardAsync User_to_Utc_Error: utcStartDate: {providedStartDate} , error: {e.Message}");
                    }

                    try
                    {
                        dashboardFilterDto.EndDate =
                            _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, dashboardFilterDto.EndDate.Value);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"\n\n GetKitchenDashboardAsync User_to_Utc_Error: userEndDate: {providedEndDate} , error: {e.Message}");
                    }
                }
            }

            var DashboardRevenue = new KitchenDashboardRevenue();
            var DashboardCounts = new KitchenDashboardOrderCounts();

            // Only the date parts are compared, so the whole start and end days are included
            // whatever time they carry. Orders still in progress are left out by the status list.
            Expression<Func<Order, bool>> predicate = order =>
                order.Kitchen.UserId == UserId &&
                order.CreatedAt.Date >= dashboardFilterDto.StartDate.Value.Date &&
                order.CreatedAt.Date <= dashboardFilterDto.EndDate.Value.Date &&
                (order.Status == GlobalEnums.OrderStatus.Delivered ||
                 order.Status == GlobalEnums.OrderStatus.Returned ||
                 order.Status == GlobalEnums.OrderStatus.Rejected ||
                 order.Status == GlobalEnums.OrderStatus.Cancelled);



            var orderQuery = await _orderRepository.GetIQueryableListAsync(predicate,
                                                            orderBy: query => query.OrderByDescending(e => e.CreatedAt),
                                                            enableTracking: true
                                                            );
            // When no query comes back, revenue and counts stay as freshly constructed objects and
            // the method still reports 200.
            if(orderQuery is not null)
            {
                var orders = await orderQuery.ToListAsync();

                // Revenue counts only delivered orders and groups them by the day they were last
                // updated, not created. Per order: SubTotal less the kitchen fee percentage, plus
                // the delivery fee less the rider fee percentage when a delivery fee exists and no
                // rider is assigned. Example: SubTotal 50 with 10% gives 45, DeliveryFee 5 with
                // 20% and no rider gives 4, so 49. Each day's sum is truncated, not rounded, to
                // two decimals (12.349 becomes 12.34).
                List<KitchenDashboardDatesRevenue> datesRevenue = orders.Any() ? orders
                                                       .Where(ko => ko.Status == GlobalEnums.OrderStatus.Delivered)
                                                       .GroupBy(o => o.UpdatedAt.Date)
                                                       .Select(group => new KitchenDashboardDatesRevenue
                                                       {
                                                           Date = group.Key.ToString("dd/MM/yyyy"),
                                                           Total = Math.Truncate(group.Sum(order =>
                                                            (order.SubTotal - (order.KitchenFeePercentage / 100) * order.SubTotal) +
                                                            (order.DeliveryFee != decimal.Zero && (order.RiderId is null || order.RiderId == Guid.Empty) ? order.DeliveryFee - (order.RiderFeePercentage / 100) * order.DeliveryFee : decimal.Zero)
                                                            ) * 100) / 100
                                                       })
                                                       .ToList() : new List<KitchenDashboardDatesRevenue>();
                // Assign the full date-wise revenue list
                DashboardRevenue.DatesRevenue = datesRevenue;

                // Calculate and assign total revenue
                DashboardRevenue.Total = Math.Truncate(datesRevenue.Sum(r => r.Total) * 100) / 100;



                // Ensure orders exist before processing
                var statusGroups = orders.GroupBy(o => o.Status)
                    .Select(group => new { Status = group.Key, Count = group.Count() })
                    .ToList();

                // Statuses with no orders are not in the dictionary, and GetValueOrDefault gives
                // them 0. With no orders at all, the counts keep their initial values.
                if (statusGroups.Any())
                {
                    // Efficiently assign order counts using dictionary lookup
                    var statusCounts = statusGroups
                        .Where(g => g.Status is GlobalEnums.OrderStatus.Delivered or GlobalEnums.OrderStatus.Returned or GlobalEnums.OrderStatus.Rejected or GlobalEnums.OrderStatus.Cancelled)
                        .ToDictionary(g => g.Status, g => g.Count);

                    DashboardCounts.Delivered = statusCounts.GetValueOrDefault(GlobalEnums.OrderStatus.Delivered);
                    DashboardCounts.Returned = statusCounts.GetValueOrDefault(GlobalEnums.OrderStatus.Returned);
                    DashboardCounts.Rejected = statusCounts.GetValueOrDefault(GlobalEnums.OrderStatus.Rejected);
                    DashboardCounts.Cancelled = statusCounts.GetValueOrDefault(GlobalEnums.OrderStatus.Cancelled);
                }

            }
            

            response.Status = StatusCodes.Status200OK;
            response.Message = "Dashboard data refreshed";
            response.Data = new KitchenDashboardViewModel
            {
                Revenue = DashboardRevenue,
                OrderCounts = DashboardCounts
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during GetKitchenDashboardAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during GetKitchenDashboardAsync.");
            response.Status = 500;
            // The raw exception message is appended to the client-facing message.
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    public async Task<ResponseDto<Response<List<KitchenReviewViewModel>>>> GetKitchensAllReviewsAsync(
        PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
            {
                _logger.Error($"\n\n GetKitchensAllReviewsAsync Invalid GUID! UserId: {UserId}");
                return
                    new ResponseDto<Response<List<KitchenReviewViewModel>>>
                    {
                        Data = null, Message = "Invalid user ID format!", Status = StatusCodes.Status401Unauthorized
                    };
            }

            var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);
            // Builds a new filter from only the page number and size, so any other settings on the
            // incoming filter are not passed on.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // A review belongs to the kitchen either through its order's kitchen or through its
            // own KitchenId. The null checks keep each branch to the reviews that carry that link.
            Expression<Func<CustomerOrderReview, bool>> predicate = review =>
                (review.OrderId != null && review.Order.KitchenId == KitchenId) ||
                (review.KitchenId != null && review.KitchenId == KitchenId);

            var orderBy = new Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>>(review =>
                review.OrderByDescending(r => r.CreatedAt));


            // The repository returns one page of reviews together with the total match count,
            // which the pagination helper uses to compute page totals and the previous/next flags.
            var (reviews, totalCount) =
                await _kitchenRepository.GetKitchenOrderReviewsAsync
                    (predicate, orderBy, validFilter, true, cancellationToken);
            var pagedResponse =
                _paginationHelper.CreatePagedResponse<KitchenReviewViewModel>(reviews, validFilter, totalCount);
            // Page number and size come from validFilter, while the counts and flags come from the
            // helper's result.
            var response = new Response<List<KitchenReviewViewModel>>
            {
                ResponseData = pagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = pagedResponse.totalCount,
                totalPages = pagedResponse.totalPages,
                hasPrevious = pagedResponse.hasPrevious,
                hasNext = pagedResponse.hasNext
            };

            // An empty result is still a 200. Only the message changes, and it depends on the
            // total count, not on whether the current page has items.
            return new ResponseDto<Response<List<KitchenReviewViewModel>>>
            {
                Data = response, Message = totalCount > 0 ? "Reviews found!" : "Reviews not found!",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("GetKitchensAllReviewsAsync: Operation was canceled during kitchen reviews.");
            return new ResponseDto<Response<List<KitchenReviewViewModel>>>
                { Data = null, Message = "Operation timed out.", Status = 408 };
        }
        catch (Exception ex)
        {
            // Only the message is logged here, not the exception object, unlike the dashboard
            // method's general catch.
            _logger.Error("GetKitchensAllReviewsAsync: An error occurred while retrieving kitchen reviews: " +
                          ex.Message);
            return new ResponseDto<Response<List<KitchenReviewViewModel>>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving kitchen reviews: " + ex.Message, Data = null
            };
        }
    }
}
