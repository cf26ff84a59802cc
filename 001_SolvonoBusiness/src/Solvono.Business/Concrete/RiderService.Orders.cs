/*
 * Serves a rider's order views: a paged, date- and status-filtered order history, one current
 * order (with or without an order id), and the orders the rider has picked up. Every method first
 * reads the caller's user id from the JWT and returns 401 when it is not a GUID, 408 when the
 * token cancels the work, and 500 with the exception text for any other failure. The single-order
 * and active-order methods then load the rider record and return 400 when the rider or the order
 * is missing. The history query first turns the requested dates into a whole-day window. It
 * converts that window to UTC with the rider's stored time zone when one exists. It then builds an
 * expression filter, which the rider repository runs and the pagination helper wraps with page
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Solvono.Business.Abstract;
using Solvono.DataObject;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;

namespace Solvono.Business.Concrete;

public partial class RiderService : BaseService, IRiderService
{
    /// <summary>
    /// Returns one page of the rider's orders inside a day-aligned window. When Status is
    /// Completed, the window is matched against UpdatedAt and only completed orders qualify. For
    /// any other status, or none, it is matched against CreatedAt: Delivered and Cancelled add a
    /// status match, and other values add nothing. An empty page still comes back as 200, and only
    /// the message differs.
    /// </summary>
    public async Task<ResponseDto<Response<List<RiderOrdersViewModel>>>> GetRiderOrdersAsync(
        RiderOrdersDto riderOrdersDto, 
        PaginationFilter filter,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // 1. Authentication & User Info
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n Update GetRiderOrdersAsync Invalid GUID! UserId: {UserId}");
                // A missing or non-GUID user id stops here, before any repository call.
                return new ResponseDto<Response<List<RiderOrdersViewModel>>>
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null
                };
            };

            // 2. Time Zone Conversion for filters
            if (riderOrdersDto.StartDate == null || riderOrdersDto.EndDate == null)
            {
                // If either bound is missing, both are replaced by the current UTC calendar day,
                // 00:00:00 through 23:59:59.9999999, and no time zone conversion is applied.
                DateTime serverDateTime = DateTime.UtcNow;
                DateTime date = serverDateTime.Date;

                riderOrdersDto.StartDate = date;
                riderOrdersDto.EndDate = date.AddDays(1).AddTicks(-1);
            }
            else
            {
                // Get the rider's time zone
                var riderTimeZone = await _riderRepository.GetRiderTimeZoneAsync(UserId, cancellationToken);

                // Start is floored to midnight and end is pushed to the last tick of its day, so
                // an end of 09:15 still covers orders up to 23:59:59.9999999 that day; the
                // inclusive comparisons in the filter rely on this.
                riderOrdersDto.StartDate = riderOrdersDto.StartDate.Value.Date;
                riderOrdersDto.EndDate = riderOrdersDto.EndDate.Value.Date.AddDays(1).AddTicks(-1);

                // The bounds are read as the rider's local wall-clock time and shifted to UTC only
                // when a time zone is stored; otherwise they are used unchanged.
                if (!string.IsNullOrEmpty(riderTimeZone))
                {
                    riderOrdersDto.StartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(riderTimeZone, riderOrdersDto.StartDate.Value);
                    riderOrdersDto.EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(riderTimeZone, riderOrdersDto.EndDate.Value);
                }
            }

            DateTime startDate = riderOrdersDto.StartDate.Value;
            DateTime endDate = riderOrdersDto.EndDate.Value;
            // Both the query and the page fields of the response read paging from this object.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // 3. Data Retrieval
            Guid? RiderId = await _riderRepository.GetRiderIdByUserIdAsync(UserId, cancellationToken);

            // The rider id is nullable, and the filter compares order.RiderId against whatever
            // came back. The base filter depends on status: completed orders are judged by when
            // they were last updated, and everything else by when it was created.
            Expression<Func<Order, bool>>? filterExceptStatus = riderOrdersDto.Status == GlobalEnums.OrderStatus.Completed ?
             order => order.RiderId == RiderId
                     && order.Status == GlobalEnums.OrderStatus.Completed
                     &&  order.UpdatedAt >= startDate 
                     && order.UpdatedAt <= endDate:
             order => order.RiderId == RiderId
                     && order.CreatedAt >= startDate 
                     && order.CreatedAt <= endDate;

            // A null status leaves the base filter as it is, so every order of the rider created
            // in the window is returned.
            if (riderOrdersDto.Status is not null)
            {
                if (riderOrdersDto.Status == GlobalEnums.OrderStatus.Completed)
                {
                    // Merges in the same status and UpdatedAt conditions that the Completed base
                    // filter already carries.
                    filterExceptStatus = filterExceptStatus.CombineFilters(order => order.Status == GlobalEnums.OrderStatus.Completed &&
                                                                order.UpdatedAt >= startDate &&
                                                                order.UpdatedAt <= endDate);
                }
                else if (riderOrdersDto.Status == GlobalEnums.OrderStatus.Delivered)
                {
                    // Delivered and Cancelled keep the CreatedAt window and add a status match.
                    // Any other status value reaches the query with no status condition at all.
                    filterExceptStatus = filterExceptStatus.CombineFilters(order => order.Status == GlobalEnums.OrderStatus.Delivered);
                }
                else if (riderOrdersDto.Status == GlobalEnums.OrderStatus.Cancelled)
                {
                    filterExceptStatus = filterExceptStatus.CombineFilters(order => order.Status == GlobalEnums.OrderStatus.Cancelled);
                }
            }

            // With orderBy null, ordering is left to the repository, and tracking stays on. The
            // call yields the page items plus the total count of matches, which the page
            // calculation needs.
            var (ridersOrders, totalCount) = await _riderRepository.GetRiderOrdersAsync(
                filterExceptStatus,
                orderBy: null,
                validFilter,
                asNoTracking: false,
                cancellationToken);

            // totalPages and the previous/next flags are taken from the helper's result, while
            // currentPage and pageSize come straight from validFilter.
            var pagedRiderOrders = _paginationHelper.CreatePagedResponse(ridersOrders, validFilter, totalCount);

            var pagedRiderOrdersResponse = new Response<List<RiderOrdersViewModel>>
            {
                ResponseData = pagedRiderOrders.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = pagedRiderOrders.totalCount,
                totalPages = pagedRiderOrders.totalPages,
                hasPrevious = pagedRiderOrders.hasPrevious,
                hasNext = pagedRiderOrders.hasNext
            };

            return new ResponseDto<Response<List<RiderOrdersViewModel>>>
            {
                Data = pagedRiderOrdersResponse,
                Message = pagedRiderOrdersResponse.ResponseData.Any() ? "Orders found" : "Orders  not found!",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation through the token maps to 408, and no page data is returned.
            _logger.Error("Operation was canceled during All GetRiderOrdersAsync.");
            return new ResponseDto<Response<List<RiderOrdersViewModel>>>
            {
                Data = null,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            // Any other failure yields 500, and the exception message is passed back to the caller
            // in Message as well as logged.
            _logger.Error("An error occurred while retrieving GetRiderOrdersAsync: " + ex.Message);
            return new ResponseDto<Response<List<RiderOrdersViewModel>>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving orders: " + ex.Message,
                Data = null
            };
        }
    }
    /// <summary>
    /// Returns the rider's current order as chosen by the repository, with no order id given. The
    /// user must map to a rider record, and a missing rider or a missing current order both give
    /// 400.
    /// </summary>
    public async Task<ResponseDto<RiderCurrentOrderViewModel>> GetCurrentOrderAsync1(CancellationToken cancellationToken = default)
    {
        // The response is created up front so the catch blocks can fill Status and Message and
        // share the final return; Data stays at its default there.
        ResponseDto<RiderCurrentOrderViewModel> response = new ResponseDto<RiderCurrentOrderViewModel>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n AcceptOrderAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<RiderCurrentOrderViewModel>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            };

            // Retrieve the rider by userId
            var rider = await _riderRepository.GetRiderAsync(UserId, false, cancellationToken);
            if (rider == null)
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Rider not found!";
                return response;
            }
            // The lookup uses rider.Id, so the user id from the token serves only to find the
            // rider.
            var CurrentOrder = await _riderRepository.GetCurrentOrderAsync(rider.Id, true, cancellationToken);

            if (CurrentOrder == null)
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "No current order found";
                return response;
            }
            response.Data = CurrentOrder;
            response.Status = StatusCodes.Status200OK;
            response.Message = "Current order";
            return response;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during AcceptOrderAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during AcceptOrderAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        // This line is reached only after an exception, since the success and not-found paths
        // return earlier.
        return response;
    }

    /// <summary>
    /// Follows the same flow as the parameterless variant, but passes both the rider's id and
    /// orderid to the repository. A null result is reported as 400, the same as a missing rider.
    /// </summary>
    public async Task<ResponseDto<RiderCurrentOrderViewModel>> GetCurrentOrderAsync(Guid orderid, CancellationToken cancellationToken = default)
    {
        ResponseDto<RiderCurrentOrderViewModel> response = new ResponseDto<RiderCurrentOrderViewModel>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n AcceptOrderAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<RiderCurrentOrderViewModel>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            };

            // Retrieve the rider by userId
            var rider = await _riderRepository.GetRiderAsync(UserId, false, cancellationToken);
            if (rider == null)
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Rider not found!";
                return response;
            }
            var CurrentOrder = await _riderRepository.GetCurrentOrderByIdAsync(rider.Id, orderid, true, cancellationToken);

            if (CurrentOrder == null)
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "No current order found";
                return response;
            }
            response.Data = CurrentOrder;
            response.Status = StatusCodes.Status200OK;
            response.Message = "Current order";
            return response;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during AcceptOrderAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during AcceptOrderAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        // This line is reached only from the catch blocks.
        return response;
    }

    /// <summary>
    /// Lists tracking views for the orders named in the rider's OrderPickIds field. No rider, or no
    /// parseable id in that field, gives 400; otherwise all ids go to the repository in a single
    /// call.
    /// </summary>
    public async Task<ResponseDto<List<TrackOrdersViewModel>>> GetActiveOrderAsync(CancellationToken cancellationToken = default)
    {
        ResponseDto<List<TrackOrdersViewModel>> response = new ResponseDto<List<TrackOrdersViewModel>>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n GetActiveOrderAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<List<TrackOrdersViewModel>>
                {
                    Message = "Invalid user ID format!",
                    Status = StatusCodes.Status401Unauthorized
                };
            };
            
            // Retrieve the rider by userId
            var rider = await _riderRepository.GetRiderAsync(UserId, false, cancellationToken);
            if (rider == null)
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "Rider not found!";
                return response;
            }
            

            // Retrieve active order IDs
            var activeOrderIds = new List<Guid>();
            if (!string.IsNullOrWhiteSpace(rider.OrderPickIds))
            {
                // OrderPickIds holds a comma-separated id list. Empty segments are dropped and
                // each piece is trimmed; pieces that are not GUIDs are skipped without error. For
                // example, " A , x ,B" with A and B valid GUIDs gives [A, B]. Duplicates are kept.
                activeOrderIds = rider.OrderPickIds
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(id =>
                {
                    Guid guidResult;
                    return Guid.TryParse(id.Trim(), out guidResult) ? (Guid?)guidResult : null;
                })
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .ToList();
            }
            
            // The list is empty when the field is blank or holds no valid GUID, and both cases end
            // in 400 without a repository call.
            if (activeOrderIds.Any())
            {
                var activeOrders = await _riderRepository.GetMultipleTrackOrdersAsync(activeOrderIds, cancellationToken);
                
                // The repository's list is returned as-is with 200, and its count is not checked
                // against activeOrderIds.
                response.Data = activeOrders;
                response.Status = StatusCodes.Status200OK;
                response.Message = "Current orders retrieved successfully";
            }
            else
            {
                response.Data = null;
                response.Status = StatusCodes.Status400BadRequest;
                response.Message = "No current order found";
            }
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during GetActiveOrderAsync.");
            response.Status = StatusCodes.Status408RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during GetActiveOrderAsync.");
            response.Status = StatusCodes.Status500InternalServerError;
            response.Message = "An unexpected error occurred: " + ex.Message;
        }

        // This is the shared exit for the success, empty and exception paths.
        return response;
    }
}
