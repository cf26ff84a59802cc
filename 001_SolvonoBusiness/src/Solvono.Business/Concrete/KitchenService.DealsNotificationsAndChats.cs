/*
 * Serves a kitchen owner's deal list, kitchen columns, notifications and chat partners as
 * HTTP-style response envelopes. Every method first reads the caller's user ID from the JWT and
 * turns a non-GUID value into a 401 response. It then resolves the caller's kitchen and builds an
 * expression filter plus an ordering for a repository query. The paged list methods then pass the
 * rows and total count through the pagination helper into a Response wrapper. The deal listing
 * also runs a cleanup step first, inside a unit-of-work transaction, and removes the matching
 * images from object storage after the commit succeeds. Exceptions are caught and returned as 408
 * or 500 responses instead of being thrown to the caller.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Net;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.Infrastructure.Services.ObjectStorage;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.DataObject.DTOs.User;
using Solvono.Shared.Models.Pagination;
using Hangfire.Server;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Returns one page of the caller's kitchen deals for the chosen status, sorted by name,
        /// after first purging deals tied to deleted foods.
        /// </summary>
        public async Task<ResponseDto<Response<List<AllDealsViewModel>>>> GetDealsAsync(DealStatusType dealStatusType , PaginationFilter filter , CancellationToken cancellationToken)
        {
            try
            {
                // Extract user ID from JWT token
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid userId))
                {
                    _logger.Error($"\n\n GetDealsAsync Invalid GUID! UserId: {userId}");
                    return new ResponseDto<Response<List<AllDealsViewModel>>>
                    {
                        Status = (int)HttpStatusCode.Unauthorized,
                        Message = "Invalid user ID format!",
                        Data = null
                    };
                }

                // Supplies both the kitchen Id used by every filter and the time zone used to work
                // out the kitchen's local time of day. If this returns null, reading Id inside the
                // cleanup try only sets the rollback flag, and reading TimeZone later throws to
                // the outer handler, which returns 500.
                GetIdWithTimeZoneViewModel KitchenData = await _kitchenRepository.GetUsersKitchenIdWithTimeZoneAsync(userId, cancellationToken);

                //HardDelete soft deleted food dealss
                int rollback = 0;
                try
                {
                    // The cleanup runs in its own transaction so that its rows are saved and
                    // committed before any storage objects are removed.
                    await _unitOfWork.BeginTransactionAsync(cancellationToken);
                    var deletedfoodsDealIds = await _kitchenRepository.DeleteFoodDeletedDealsAsync(KitchenData.Id, cancellationToken);
                    // A null result is treated as an empty collection. Save and commit happen only
                    // when at least one item came back, so nothing is committed otherwise.
                    if ((deletedfoodsDealIds ?? []).Any())
                    {
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        await _unitOfWork.CommitAsync(cancellationToken);
                        // Each returned item is handed to object storage as an object to remove,
                        // and this happens only after the database commit.
                        foreach (var dealImageUrl in deletedfoodsDealIds)
                        {
                            // Each removal is wrapped on its own, so a storage failure skips that
                            // object without stopping the loop or failing the request. The rows
                            // are already committed at that point.
                            try
                            {
                                _objectStorageService.RemoveObject(dealImageUrl); // remove the image from storage
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while beginning, deleting, saving or committing only sets the
                    // flag. The deal listing below still runs.
                    rollback = 1;
                }

                if(rollback == 1)
                {
                    // The rollback runs outside the catch block, so a failed cleanup is undone
                    // without aborting the rest of the method.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                }

                // Rebuilt through the PaginationFilter constructor from the caller's page number
                // and size. The same object later feeds both the repository page and the response
                // metadata.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // Prepare date and time variables
                DateTime today = DateTime.UtcNow;
                // The kitchen's local time of day is kept as a TimeSpan so it can be compared with
                // the deal's schedule window. For example, 14:30 UTC in a zone at UTC+5 gives
                // 19:30:00.
                TimeSpan usersTimeToday = TimeSpan.Parse(_timeZoneHelper.ConvertUtcToUserLocalTime(KitchenData.TimeZone, today).TimeOfDay.ToString());

                // Set up filtering

                Expression<Func<Deal, bool>>? filterExpression = null;
                // The date bounds compare against today's UTC date, while the schedule bounds
                // compare against the kitchen's local time of day. For any status not listed here
                // the expression stays null and is passed to the repository as null.
                if (dealStatusType == DealStatusType.Inactive)
                    filterExpression = deal => deal.KitchenId == KitchenData.Id && deal.IsActive == false;
                else if (dealStatusType == DealStatusType.Ongoing)
                    filterExpression = deal => deal.KitchenId == KitchenData.Id &&
                                               deal.IsActive == true &&
                                               deal.From.Date <= today.Date &&
                                               deal.To.Date >= today.Date &&
                                               (
                                                    (deal.SheduleFrom <= usersTimeToday && deal.SheduleTo >= usersTimeToday)
                                                );

                else if (dealStatusType == DealStatusType.Upcoming)
                    filterExpression = deal => deal.KitchenId == KitchenData.Id &&
                                               deal.IsActive == true &&
                                               (
                                                    (deal.From.Date > today.Date) ||
                                                    (deal.From.Date == today.Date && deal.SheduleFrom > usersTimeToday)
                                               );

                else if (dealStatusType == DealStatusType.Expired)
                    filterExpression = deal => deal.KitchenId == KitchenData.Id &&
                                               deal.IsActive == true &&
                                               (
                                                (deal.To.Date < today.Date) ||
                                                (deal.To.Date == today.Date && deal.SheduleTo < usersTimeToday)
                                               );

                List<AllDealsViewModel> allDealsViewModel;
                int TotalItems;

                // Sorting by name gives a stable page order, so page boundaries stay consistent
                // between requests.
                Func<IQueryable<Deal>, IOrderedQueryable<Deal>> order = query =>
                  query.OrderBy(f => f.Name);

                (allDealsViewModel, TotalItems) = await _kitchenRepository.GetDealsAsync(KitchenData.TimeZone, filterExpression, order, new PaginationFilter
                {
                    PageNumber = validFilter.PageNumber,
                    PageSize = validFilter.PageSize
                }, true, CancellationToken.None);

                // The helper's totals are copied into a fresh Response, with currentPage and
                // pageSize taken from validFilter.
                var pagedResponse = _paginationHelper.CreatePagedResponse(allDealsViewModel, validFilter, TotalItems);

                var response = new Response<List<AllDealsViewModel>>
                {
                    ResponseData = pagedResponse.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };

                // An empty page still returns 200. Only the message changes to say that no deals
                // were found.
                return new ResponseDto<Response<List<AllDealsViewModel>>>
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? "Deals found" : "Deals not found!",
                    Status = (int)HttpStatusCode.OK
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation can happen after the cleanup transaction has begun, so a rollback
                // is issued before the 408 is returned.
                await _unitOfWork.RollbackAsync(cancellationToken);

                // Handle timeout scenario
                _logger.Error("Operation was canceled during All GetDealsAsync.");
                return new ResponseDto<Response<List<AllDealsViewModel>>>
                {
                    Status = (int)HttpStatusCode.RequestTimeout,
                    Message = "Operation timed out.",
                    Data = null
                };
            }
            catch (Exception ex)
            {
                // The exception message is both logged and echoed back in the response Message.
                _logger.Error("An error occurred while retrieving GetDealsAsync: " + ex.Message);
                await _unitOfWork.RollbackAsync(cancellationToken);

                return new ResponseDto<Response<List<AllDealsViewModel>>>
                {
                    Status = (int)HttpStatusCode.InternalServerError,
                    Message = "An error occurred while retrieving GetDealsAsync: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Returns every kitchen column row whose UserId matches the caller, mapped to DTOs. This
        /// method does not page its results.
        /// </summary>
        public async Task<ResponseDto<List<GetKitchenColumnDto>>> GetKitchenColumnByUserIdAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Extract user ID from JWT token
                Guid UserId = new();

                // A token value that does not parse as a GUID yields 401 with no Data.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n GetKitchenColumnByUserIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<List<GetKitchenColumnDto>>
                    {
                        Status = (int)HttpStatusCode.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }

                //Get user's kitchen details
                var getKitchenColumn = await _kitchenColumnRepository.GetAllAsyncDetail(x => x.UserId == UserId, cancellationToken);
                // Only a null result gives 404. A non-null empty result goes on to mapping and
                // returns 200 with an empty list.
                if (getKitchenColumn == null)
                {
                    _logger.Error($"Kitchen Column not found.");
                    return new ResponseDto<List<GetKitchenColumnDto>>
                    {
                        Status = (int)HttpStatusCode.NotFound,
                        Message = "Kitchen Column not found."
                    };
                }

                // Map the result to the GetKitchenColumnDto
                var kitchenColumns = _mapper.Map<List<GetKitchenColumnDto>>(getKitchenColumn);

                return new ResponseDto<List<GetKitchenColumnDto>>
                {
                    Status = (int)HttpStatusCode.OK,
                    Message = "Kitchen Column retrieved successfully.",
                    Data = kitchenColumns
                };
            }
            catch (OperationCanceledException)
            {
                // Handle timeout scenario
                _logger.Error("Operation was canceled during GetKitchenColumns.");
                // Unlike GetDealsAsync, this method opens no transaction, so the cancellation path
                // only logs and returns 408.
                return new ResponseDto<List<GetKitchenColumnDto>>
                {
                    Status = (int)HttpStatusCode.RequestTimeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving the kitchen columns: " + ex.Message);
                return new ResponseDto<List<GetKitchenColumnDto>>
                {
                    Status = (int)HttpStatusCode.InternalServerError,
                    Message = "An error occurred while retrieving the kitchen columns: " + ex.Message
                };
            }
        }

        #region GetNotifcationsAsync

        /// <summary>
        /// Returns one page of the caller's kitchen notifications, newest first, whose creation
        /// date falls within an inclusive date range.
        /// </summary>
        public async Task<ResponseDto<Response<List<KitchenNotificationsViewModel>>>> GetNotificationsAsync(NotificationDto notificationDto , PaginationFilter filter , CancellationToken cancellationToken = default)
        {
            try
            {
                // A failed parse returns 401 before the notification DTO is touched.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n Kitchen GetNotificationsAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Response<List<KitchenNotificationsViewModel>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = (int)HttpStatusCode.Unauthorized
                    };
                }

                //Get user's timeZone
                if (notificationDto.StartDate == null || notificationDto.EndDate == null)
                {
                    // If either bound is missing, both are overwritten with the current UTC time,
                    // so the range becomes today's UTC date only. The caller's DTO is modified in
                    // place.
                    notificationDto.StartDate = DateTime.UtcNow;
                    notificationDto.EndDate = DateTime.UtcNow;
                }
                else
                {
                    // Supplied dates are treated as the user's local time and converted to UTC.
                    // For example, local midnight at UTC+3 becomes 21:00 on the previous UTC day,
                    // so that day is included once only dates are compared.
                    string userTimeZone = await _userRepository.GetUserTimeZoneAsync(UserId, cancellationToken);
                    // With no stored time zone, the supplied dates are used unchanged as UTC.
                    if (!string.IsNullOrEmpty(userTimeZone))
                    {
                        notificationDto.StartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, (DateTime)notificationDto.StartDate);
                        notificationDto.EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(userTimeZone, (DateTime)notificationDto.EndDate);
                    }
                }

                // The kitchen is found from the user ID, and notifications are filtered by this
                // kitchen Id, not by the user directly.
                Guid KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);

                // Validate and set pagination defaults
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // Only the date parts are compared and both ends are inclusive, so equal start and
                // end dates cover that whole day. The .Value reads are reached only after both
                // dates have been set above.
                Expression<Func<AppKitchenNotification, bool>> filterExpression = notification => notification.KitchenId == KitchenId && notification.CreatedAt.Date >= notificationDto.StartDate.Value.Date && notification.CreatedAt.Date <= notificationDto.EndDate.Value.Date;

                // Sorting by CreatedAt in descending order puts the newest notifications on the
                // first page.
                Func<IQueryable<AppKitchenNotification>, IOrderedQueryable<AppKitchenNotification>> order = query =>
                    query.OrderByDescending(k => k.CreatedAt);

                (List<KitchenNotificationsViewModel> notifications, int TotalItems) = await _kitchenRepository.GetNotificationsAsync(filterExpression, order, paginationFilter , true, cancellationToken);

                // Return
                var pagedResponse = _paginationHelper.CreatePagedResponse(notifications, paginationFilter, TotalItems);

                // Page metadata comes from the pagination helper, while currentPage and pageSize
                // echo the normalized filter.
                var response = new Response<List<KitchenNotificationsViewModel>>
                {
                    ResponseData = pagedResponse.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };

                // An empty page is still a 200 response. Only the message text changes.
                return new ResponseDto<Response<List<KitchenNotificationsViewModel>>>
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? "Notifications found" : "Notifications not found",
                    Status = (int)HttpStatusCode.OK
                };
            }
            catch (OperationCanceledException)
            {
                // Handle timeout scenario
                _logger.Error("Operation was canceled during Kitchen GetNotificationsAsync.");
                // No Data is set on this path, so callers receive a null payload with status 408.
                return new ResponseDto<Response<List<KitchenNotificationsViewModel>>>
                {
                    Message = "Operation timed out.",
                    Status = (int)HttpStatusCode.RequestTimeout
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retreving the Kitchen GetNotificationsAsync: " + ex.Message);
                // The response message includes the exception text, while the log line carries its
                // own prefix.
                return new ResponseDto<Response<List<KitchenNotificationsViewModel>>>
                {
                    Message = "An error occurred while retrieving notifications: " + ex.Message,
                    Status = (int)HttpStatusCode.InternalServerError
                };
            }
        }

        #endregion GetNotifcationsAsync

        #region GetChatsAsync

        /// <summary>
        /// Lists the people the kitchen owner has chatted with, either customers or riders
        /// depending on ChatMode. Each page is grouped by the calendar date of the entries'
        /// CreatedAt.
        /// </summary>
        public async Task<ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>> GetKitchenChatUsersAsync(ChatUsersDto chatUsersDto, PaginationFilter filter , CancellationToken cancellationToken)
        {
            try
            {
                // Extract user ID from JWT token
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n Update GetOnlineStatusAsync Invalid GUID! UserId: {UserId}");
                    // Unlike the other methods, the failure paths here return an empty Response
                    // object as Data instead of null.
                    return new ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>
                    {
                        Status = (int)HttpStatusCode.Unauthorized,
                        Message = "Invalid user ID format!",
                        Data = new Response<List<IGrouping<DateTime, ChatUsersViewModel>>>()
                    };
                }

                // The normalized filter is reused for both the repository call and the response
                // metadata.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // These defaults only matter when neither branch below assigns them, and that case
                // already returns early.
                List<ChatUsersViewModel> users = new List<ChatUsersViewModel>();
                int TotalItems = 0;
                

                // Chats are matched through the related Kitchen's UserId, so only the caller's own
                // kitchen chats are returned. Rows marked ChatDeleteFor.Deleted are excluded.
                if(chatUsersDto.ChatMode == UserChatMode.User)
                {
                    // Create the filter expression
                    Expression<Func<KitchenCustomerChat, bool>> chatExpressionForCustomer = chat => chat.Kitchen.UserId == UserId && chat.ChatDeleteFor != ChatDeleteFor.Deleted;

                    // Call the repository method with the expression
                    (users, TotalItems) = await _kitchenRepository.GetKitchenChatCustomers(chatExpressionForCustomer, new PaginationFilter
                    {
                        PageNumber = validFilter.PageNumber,
                        PageSize = validFilter.PageSize
                    }, true, cancellationToken);
                }
                else if(chatUsersDto.ChatMode == UserChatMode.Rider)
                {
                    // Create the filter expression
                    Expression<Func<KitchenRiderChat, bool>> chatExpressionForRider = chat => chat.Kitchen.UserId == UserId && chat.ChatDeleteFor != ChatDeleteFor.Deleted;

                    // Call the repository method with the expression
                    (users, TotalItems) = await _kitchenRepository.GetKitchenChatRiders(chatExpressionForRider, new PaginationFilter
                    {
                        PageNumber = validFilter.PageNumber,
                        PageSize = validFilter.PageSize
                    }, true, cancellationToken);
                }
                else
                {
                    // A ChatMode other than User or Rider stops here with status 500, before any
                    // query is run.
                    return new ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>
                    {
                        Status = (int)HttpStatusCode.InternalServerError,
                        Message = "Oops! Wrong chat mode provided",
                        Data = new Response<List<IGrouping<DateTime, ChatUsersViewModel>>>()
                    };
                }

                // Return
                var pagedResponse = _paginationHelper.CreatePagedResponse(users, validFilter, TotalItems);

                // Grouping runs after paging, so groups cover only this page. A date can be split
                // across two pages, and totalCount still counts users, not groups.
                var groupedResult = pagedResponse.ResponseData
                        .GroupBy(u => u.CreatedAt.Date)
                        .ToList();

                // ResponseData holds a list of groupings, and each group's Key is the date shared
                // by its entries.
                var response = new Response<List<IGrouping<DateTime, ChatUsersViewModel>>>
                {
                    ResponseData = groupedResult,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };

                // The result is 200 whether or not any chat users were found. Only the message
                // differs.
                return new ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? "Kitchen chat users found" : "Kitchen chat user not found!",
                    Status = (int)HttpStatusCode.OK
                };
            }
            catch (OperationCanceledException)
            {
                // Handle timeout scenario
                _logger.Error("Operation was canceled during All GetDealsAsync.");
                // The 408 response still carries an empty Response object, which matches the other
                // failure paths in this method.
                return new ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>
                {
                    Status = (int)HttpStatusCode.RequestTimeout,
                    Message = "Operation timed out.",
                    Data = new Response<List<IGrouping<DateTime, ChatUsersViewModel>>>()
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving GetDealsAsync: " + ex.Message);
                return new ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>
                {
                    Status = (int)HttpStatusCode.InternalServerError,
                    Message = "An error occurred while retrieving GetDealsAsync: " + ex.Message,
                    Data = new Response<List<IGrouping<DateTime, ChatUsersViewModel>>>()
                };
            }
        }

        #endregion GetChatsAsync
    }
}
