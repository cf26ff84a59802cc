/*
 * Kitchen-side read queries for the signed-in user: new or in-progress orders, finished orders
 * within a date window, orders of any one status, and wallet transaction history. Each method
 * reads the caller's user id from the JWT and answers 401 when it isn't a GUID. It then builds a
 * LINQ expression predicate scoped to that user's kitchen, plus a newest-first ordering, and hands
 * both with the page filter to a repository. The repository returns one page and a total count,
 * which the pagination helper turns into page metadata wrapped in a Response inside a ResponseDto
 * with a status code. Cancellation maps to 408 and any other exception to 500, with the exception
 * message in the body.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    /// <summary>
    /// Returns one page of either new orders (Pending) or active orders (Accepted, Preparing,
    /// Ready, OnDelivery) for the caller's kitchen. Any other status in the request gives 400
    /// before the repository is touched.
    /// </summary>
    public async Task<ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>> GetAllNewOrActiveOrdersAsync(OrderStatus orderStatus, PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
        {
            #region  forUserValidation

            // The user id comes from the request's token, not from the arguments, so the
            // predicates below only match orders of kitchens whose UserId is the caller's own.
            var userIdStr = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(userIdStr, out Guid UserId))
            {
                _logger.Error($"\n\n GetAllNewOrActiveOrdersAsync Invalid GUID! UserId: {UserId}");
                // Data is null on every error path; the null-forgiving operator only silences the
                // nullable warning, so consumers must check Status before reading Data.
                return new ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>()
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null!,
                };
            }

            #endregion

            // Only page number and page size are carried from the incoming filter into a fresh
            // PaginationFilter. The same object is used both for the query and for the page fields
            // of the reply.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            System.Linq.Expressions.Expression<Func<DataObject.Entities.Order, bool>>? predicate = null;
            if (orderStatus == OrderStatus.Pending)
            {
                // New orders also need a paid payment transaction, so pending orders whose payment
                // has not gone through do not appear in the kitchen's queue.
                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Pending && order.PaymentTransaction.IsPaid;
            }
            else if (orderStatus == OrderStatus.Accepted || 
                orderStatus == OrderStatus.Preparing ||
                orderStatus == OrderStatus.Ready ||
                orderStatus == OrderStatus.OnDelivery)
            {
                // Any of the four active statuses selects the same combined predicate, so asking
                // for Preparing also returns Accepted, Ready and OnDelivery orders. No payment
                // check is made in this branch.
                predicate = order => order.Kitchen.UserId == UserId && (order.Status == OrderStatus.Accepted ||
                                                                        order.Status == OrderStatus.Preparing ||
                                                                        order.Status == OrderStatus.Ready ||
                                                                        order.Status == OrderStatus.OnDelivery);
            }
            else
            {
                // Finished statuses such as Delieverd or Cancelled are rejected here;
                // GetDashboardOrdersAsync serves those.
                return new ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>()
                {
                    Status = StatusCodes.Status400BadRequest,
                    Message = "Wrong order status posted!",
                    Data = null!,
                };
            }

            // Order by createdat desc //
            Func<IQueryable<DataObject.Entities.Order>, IOrderedQueryable<DataObject.Entities.Order>>? orderBy = (query) =>
            {
                return query.OrderByDescending(k => k.CreatedAt);
            };


            // The repository returns the page of view models and count, the total number of
            // matches across all pages. That count drives totalPages, hasNext and the message
            // below.
            var (orders, count) = await _kitchenRepository.GetAllNewOrActiveOrdersAsync(predicate, orderBy, validFilter, true, cancellationToken);

            var kitchensPagedResponse = _paginationHelper.CreatePagedResponse<DashboardNewOrActiveOrdersViewModel>(orders, validFilter, count);
            // currentPage and pageSize come from validFilter, while totals and flags come from the
            // helper's result, which was built from the same filter and count.
            var response = new Response<List<DashboardNewOrActiveOrdersViewModel>>()
            {
                ResponseData = kitchensPagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = kitchensPagedResponse.totalCount,
                totalPages = kitchensPagedResponse.totalPages,
                hasPrevious = kitchensPagedResponse.hasPrevious,
                hasNext = kitchensPagedResponse.hasNext
            };

            return new ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>()
            {
                Data = response,
                Message = count == 0 ? "No orders were found." : "Orders have been found.",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All GetAllNewOrActiveOrdersAsync.");
            return new ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>()
            {
                Data = null!,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            // The exception message goes into both the log and the response body.
            _logger.Error("An error occurred while retrieving GetAllNewOrActiveOrdersAsync: " + ex.Message);
            return new ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>()
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving orders: " + ex.Message,
                Data = null!,
            };
        }
    }


    /// <summary>
    /// Returns finished orders (Delieverd, Cancelled, Rejected or Refund) of the caller's kitchen
    /// created within a date window. The window comes from the DTO, or is the last 24 hours when
    /// either bound is missing.
    /// </summary>
    public async Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetDashboardOrdersAsync(DashboardOrdersDto dashboardOrdersDto, PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
        {
            // The original bounds are copied before the DTO's dates are overwritten below, so the
            // null check tests what the caller actually sent.
            DateTime? startDate = dashboardOrdersDto.StartDate;
            DateTime? endDate = dashboardOrdersDto.EndDate;
            #region  forUserValidation

            var userIdStr = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(userIdStr, out Guid UserId))
            {
                _logger.Error($"\n\n GetDashboardOrdersAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<Response<List<AllOrdersViewModel>>>()
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null!,
                };
            }

            #endregion

            // Period boş İse Son 24 Saat
            if (startDate == null || endDate == null)
            {
                DateTime userUtcDate = DateTime.UtcNow;
                // The default window runs from now minus 24 hours up to now. Both values are
                // already UTC, so no time zone conversion is applied in this branch.
                DateTime yesterday = userUtcDate.AddHours(- 24);
                dashboardOrdersDto.StartDate = yesterday;
                dashboardOrdersDto.EndDate   = userUtcDate;

            }
            else
            {
                DateTime providedStartDate = startDate.Value;
                // An end date exactly at midnight is read as a whole day: midnight of the 10th
                // becomes 23:59:59.9999999 on the 10th, so that day's orders are included. An end
                // with a time part is kept as given.
                DateTime providedEndDate = endDate.Value == endDate.Value.Date ? endDate.Value.AddDays(1).AddTicks(-1) : endDate.Value;
                // EndDate is set before conversion, so a failed conversion below still leaves the
                // widened end in place.
                dashboardOrdersDto.EndDate = providedEndDate;
                // Caller-supplied dates are treated as the kitchen's local time. When no time zone
                // name comes back, both bounds are used unconverted.
                string kitchenTimeZone = await _kitchenRepository.GetKitchenTimeZone(UserId,cancellationToken); 

                if (!string.IsNullOrEmpty(kitchenTimeZone))
                {
                    //startDate
                    try
                    {
                        // Each bound is converted in its own try, so a failure on one is only
                        // logged and leaves that bound as provided in local time. The other bound
                        // can still convert.
                        dashboardOrdersDto.StartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(kitchenTimeZone, providedStartDate);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"\n\n GetDashboardOrdersAsync User_to_Utc_Error: utcStartDate: {providedStartDate} , error: {ex.Message}");
                    }


                    //endDate
                    try
                    {
                        dashboardOrdersDto.EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(kitchenTimeZone, providedEndDate);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"\n\n GetDashboardOrdersAsync User_to_Utc_Error: userEndDate: {providedEndDate} , error: {ex.Message}");
                    }
                }
            }
           
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            System.Linq.Expressions.Expression<Func<DataObject.Entities.Order, bool>>? predicate = null;
            // Each predicate reads StartDate and EndDate from the DTO, so all the date adjustments
            // above must be finished before the query runs.
            if (dashboardOrdersDto.OrderStatus == OrderStatus.Delieverd)
            {
                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Delieverd && order.CreatedAt >= dashboardOrdersDto.StartDate  && order.CreatedAt <= dashboardOrdersDto.EndDate;
            }
            else if (dashboardOrdersDto.OrderStatus == OrderStatus.Cancelled)
            {
                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Cancelled && order.CreatedAt >= dashboardOrdersDto.StartDate  && order.CreatedAt <= dashboardOrdersDto.EndDate;
            }
            else if (dashboardOrdersDto.OrderStatus == OrderStatus.Rejected)
            {
                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Rejected && order.CreatedAt >= dashboardOrdersDto.StartDate  && order.CreatedAt <= dashboardOrdersDto.EndDate;
            }          
            else if (dashboardOrdersDto.OrderStatus == OrderStatus.Refund)
            {
                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Refund && order.CreatedAt >= dashboardOrdersDto.StartDate  && order.CreatedAt <= dashboardOrdersDto.EndDate;
            }
            else
            {
                // Statuses still in progress, such as Pending or Ready, are rejected with 400
                // here.
                return new ResponseDto<Response<List<AllOrdersViewModel>>>()
                {
                    Status = StatusCodes.Status400BadRequest,
                    Message = "Wrong order status posted!",
                    Data = null!,
                };
            }

            // Order by createdat desc //
            Func<IQueryable<DataObject.Entities.Order>, IOrderedQueryable<DataObject.Entities.Order>>? orderBy = (query) =>
            {
                return query.OrderByDescending(k => k.CreatedAt);
            };


            // Unlike the new-orders query, this goes through the order repository, which returns
            // AllOrdersViewModel items together with the total count.
            var (orders, count) = await _orderRepository.GetAllOrdersWithCountAsync(predicate, orderBy, validFilter, true, cancellationToken);

            var kitchensPagedResponse = _paginationHelper.CreatePagedResponse(orders, validFilter, count);
            var response = new Response<List<AllOrdersViewModel>>()
            {
                ResponseData = kitchensPagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = kitchensPagedResponse.totalCount,
                totalPages = kitchensPagedResponse.totalPages,
                hasPrevious = kitchensPagedResponse.hasPrevious,
                hasNext = kitchensPagedResponse.hasNext
            };

            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Data = response,
                Message = count == 0 ? "No orders were found." : "Orders have been found.",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All GetDashboardOrdersAsync.");
            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Data = null!,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving GetDashboardOrdersAsync: " + ex.Message);
            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving orders: " + ex.Message,
                Data = null!,
            };
        }
    }

    /// <summary>
    /// Returns the caller's kitchen orders filtered by one status, or all of them when no status is
    /// sent. No date window applies.
    /// </summary>
    public async Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetAlOrdersOfStatusAsync(OrdersByStatusDto ordersByStatusDto, PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
        {
            #region  forUserValidation

            var userIdStr = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(userIdStr, out Guid UserId))
            {
                _logger.Error($"\n\n GetAlOrdersOfStatusAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<Response<List<AllOrdersViewModel>>>()
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null!,
                };
            }

            #endregion

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            System.Linq.Expressions.Expression<Func<DataObject.Entities.Order, bool>>? predicate = null;
            // status is nullable; null means no status filter and is handled by the else branch.
            if (ordersByStatusDto.status is not null)
            {
                // Unlike the new-orders query, Pending here has no payment check, so unpaid
                // pending orders are included.
                if (ordersByStatusDto.status == OrderStatus.Pending)
                {
                                predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Pending;

                }
                else if (ordersByStatusDto.status == OrderStatus.Accepted)
                {
                                            predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Accepted;
                }
                else if (ordersByStatusDto.status == OrderStatus.Preparing)
                {          
                        predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Preparing;
                }  
                else if (ordersByStatusDto.status == OrderStatus.Ready)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Ready;
                }  
                else if (ordersByStatusDto.status == OrderStatus.OnDelivery)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.OnDelivery;
                }  
                else if (ordersByStatusDto.status == OrderStatus.Delieverd)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Delieverd;
                }  
                else if (ordersByStatusDto.status == OrderStatus.Cancelled)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Cancelled;
                }  
                else if (ordersByStatusDto.status == OrderStatus.Rejected)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Rejected;
                }  
                else if (ordersByStatusDto.status == OrderStatus.Refund)
                {
                    predicate = order => order.Kitchen.UserId == UserId && order.Status == OrderStatus.Refund;
                }  
            }
            else
            {
                // Only the kitchen-owner condition applies, so orders of every status are
                // returned, newest first.
                predicate = order => order.Kitchen.UserId == UserId;
            }
           

            // Order by createdat desc //
            Func<IQueryable<DataObject.Entities.Order>, IOrderedQueryable<DataObject.Entities.Order>>? orderBy = (query) =>
            {
                return query.OrderByDescending(k => k.CreatedAt);
            };


            var (orders, count) = await _orderRepository.GetAllOrdersWithCountAsync(predicate, orderBy, validFilter, true, cancellationToken);

            var kitchensPagedResponse = _paginationHelper.CreatePagedResponse(orders, validFilter, count);
            var response = new Response<List<AllOrdersViewModel>>()
            {
                ResponseData = kitchensPagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = kitchensPagedResponse.totalCount,
                totalPages = kitchensPagedResponse.totalPages,
                hasPrevious = kitchensPagedResponse.hasPrevious,
                hasNext = kitchensPagedResponse.hasNext
            };

            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Data = response,
                Message = count == 0 ? "No orders were found." : "Orders have been found.",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All GetAlOrdersOfStatusAsync.");
            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Data = null!,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving GetAlOrdersOfStatusAsync: " + ex.Message);
            return new ResponseDto<Response<List<AllOrdersViewModel>>>()
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving orders: " + ex.Message,
                Data = null!,
            };
        }
    }  

    /// <summary>
    /// Returns one page of wallet transactions linked to the caller, newest first.
    /// </summary>
    public async Task<ResponseDto<Response<List<WalletTransactionViewModel>>>> GetWalletHistoryAsync(PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
        {
            #region  forUserValidation

            var userIdStr = await _jwtToken.ExtractUserId(cancellationToken);

            if (!Guid.TryParse(userIdStr, out Guid UserId))
            {
                _logger.Error($"\n\n Kitchen: GetWalletHistoryAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<Response<List<WalletTransactionViewModel>>>()
                {
                    Status = StatusCodes.Status401Unauthorized,
                    Message = "Invalid user ID format!",
                    Data = null!,
                };
            }

            #endregion

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // The kitchen id is looked up from the user id, so transactions tied to the kitchen's
            // orders can match even when they sit on another wallet.
            var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);
            System.Linq.Expressions.Expression<Func<DataObject.Entities.WalletTransaction, bool>>? predicate = null;

            // A transaction qualifies when it is on the caller's own wallet or when its order
            // belongs to the caller's kitchen. The Order null test keeps transactions with no
            // order out of the second condition.
            predicate = history => history.Wallet.UserId == UserId || (history.Order != null && history.Order.KitchenId == KitchenId);

  
            // Order by createdat desc //
            Func<IQueryable<DataObject.Entities.WalletTransaction>, IOrderedQueryable<DataObject.Entities.WalletTransaction>>? orderBy = (query) =>
            {
                // Wallet entries are sorted by TransactionDate rather than CreatedAt.
                return query.OrderByDescending(k => k.TransactionDate);
            };


            var (history, count) = await _kitchenRepository.GetWalletHistoryAsync(predicate, orderBy, validFilter, true, cancellationToken);
            var KitchenHistoryPagedResponse = _paginationHelper.CreatePagedResponse(history, validFilter, count);


            var response = new Response<List<WalletTransactionViewModel>>()
            {
                ResponseData = KitchenHistoryPagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = KitchenHistoryPagedResponse.totalCount,
                totalPages = KitchenHistoryPagedResponse.totalPages,
                hasPrevious = KitchenHistoryPagedResponse.hasPrevious,
                hasNext = KitchenHistoryPagedResponse.hasNext
            };

            return new ResponseDto<Response<List<WalletTransactionViewModel>>>()
            {
                Data = response,
                Message = (count == 0) ? "Wallet history not found." : "Wallet history found.",
                Status = StatusCodes.Status200OK
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All Kitchen: GetWalletHistoryAsync.");
            return new ResponseDto<Response<List<WalletTransactionViewModel>>>()
            {
                Data = null!,
                Message = "Operation timed out.",
                Status = StatusCodes.Status408RequestTimeout
            };
        }
        catch (Exception ex)
        {
            // This overload passes the exception object itself to the logger, while the client
            // still receives only the message text.
            _logger.Error(ex, "An error occurred while retrieving Kitchen: GetWalletHistoryAsync");
            return new ResponseDto<Response<List<WalletTransactionViewModel>>>()
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving wallet history: " + ex.Message,
                Data = null!,
            };
        }
    }


}
