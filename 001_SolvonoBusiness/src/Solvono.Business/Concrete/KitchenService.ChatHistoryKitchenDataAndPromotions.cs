/*
 * Kitchen-side reads that wrap their results in ResponseDto envelopes: paged chat history for one
 * customer or rider conversation, a dashboard bundle of counts, ratings, earnings and revenue for
 * a kitchen, a kitchen dropdown list, and the caller's own promotions, either paged or by id.
 * Every method except the chat history one first parses the caller's user id from the JWT through
 * _jwtToken and returns 401 when it is not a GUID. UTC dates that reach the caller are converted
 * to the time zone on the caller's user record through _timeZoneHelper. Exceptions are turned into
 * responses, never rethrown: cancellation becomes 408 where it has its own catch, and anything
 * else becomes 500 with the exception message copied into Message.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Promotions;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        #region get kitchen Chat History
        /// <summary>
        /// Reads one conversation's messages for either the customer or the rider chat table,
        /// chosen by ChatMode, leaving out entries marked ChatDeleteFor.Deleted. It pages the rows
        /// in the repository and then groups the page by CreatedAt. The group key is the full
        /// CreatedAt value, not the calendar day, so two messages share a group only when their
        /// timestamps are equal. No JWT check is made here.
        /// </summary>
        public async Task<ResponseDto<Response<List<IGrouping<DateTime, ChattingViewModel>>>>> GetKitchenChatHistoryAsync(KitchenChatHistoryDto historyDto, PaginationFilter filter, CancellationToken cancellationToken)
        {
            try
            {
                // The rebuilt filter is used for the repository query and also for currentPage and
                // pageSize in the response, so the page numbers reported match the ones queried.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
                List<ChattingViewModel> chatHistory = new List<ChattingViewModel>();
                int totalRecords = 0;


                // Only Customer and Rider are handled. Any other ChatMode value falls through to
                // the else branch and returns without touching the repository.
                if (historyDto.ChatMode == UserChatMode.Customer)
                {

                    Expression<Func<KitchenCustomerChatHistory, bool>> customerFilter = history =>
                    history.KitchenCustomerChatId == historyDto.KitcheChatId &&
                    history.ChatDeleteFor != ChatDeleteFor.Deleted;


                    // The repository returns a tuple of the page of rows as ChattingViewModel
                    // items and the total count of rows matching the filter. The tuple's first
                    // item is the page and its second is the total.
                    var customerFilterResult = await _kitchenRepository.GetKitchenChatCustomerHistory(
                        customerFilter,
                        new PaginationFilter
                        {
                            PageNumber = validFilter.PageNumber,
                            PageSize = validFilter.PageSize
                        },
                        asNoTracking: false,
                        cancellationToken: cancellationToken);

                    chatHistory = customerFilterResult.Item1;
                    totalRecords = customerFilterResult.Item2;
                }
                else if (historyDto.ChatMode == UserChatMode.Rider)
                {

                    // Same shape as the customer filter, but against the rider history entity and
                    // its KitchenRiderChatId foreign key.
                    Expression<Func<KitchenRiderChatHistory, bool>> riderFilter = history =>
                    history.KitchenRiderChatId == historyDto.KitcheChatId &&
                    history.ChatDeleteFor != ChatDeleteFor.Deleted;

                    var riderFilterResult = await _kitchenRepository.GetKitchenChatRiderHistory(
                        riderFilter,
                        new PaginationFilter
                        {
                            PageNumber = validFilter.PageNumber,
                            PageSize = validFilter.PageSize
                        },
                        asNoTracking: false,
                        cancellationToken: cancellationToken);

                    chatHistory = riderFilterResult.Item1;
                    totalRecords = riderFilterResult.Item2;
                }
                else
                {
                    // An unknown chat mode is reported as 500 with an empty Response object rather
                    // than null Data, so callers can still read the paging fields.
                    return new ResponseDto<Response<List<IGrouping<DateTime, ChattingViewModel>>>>
                    {
                        Status = StatusCodes.Status500InternalServerError,
                        Message = "Oops! Wrong chat mode provided",
                        Data = new Response<List<IGrouping<DateTime, ChattingViewModel>>>()
                    };
                }

                // The helper builds the page metadata from totalRecords and the filter. The list
                // it gets back is used only for its ResponseData and counts.
                var paginatedResult = _paginationHelper.CreatePagedResponse(
                    chatHistory,
                    validFilter,
                    totalRecords);

                // Grouping runs after paging, so a group only ever holds messages from the current
                // page. Equal timestamps that span two pages show up as separate groups on each
                // page.
                var response = new Response<List<IGrouping<DateTime, ChattingViewModel>>>
                {
                    ResponseData = paginatedResult.ResponseData
                        .GroupBy(u => u.CreatedAt)
                        .ToList(),
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = paginatedResult.totalCount,
                    totalPages = paginatedResult.totalPages,
                    hasPrevious = paginatedResult.hasPrevious,
                    hasNext = paginatedResult.hasNext
                };
                // Status is 200 whether or not anything was found. Only the message changes with
                // an empty page.
                return new ResponseDto<Response<List<IGrouping<DateTime, ChattingViewModel>>>>
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? "Chat history found" : "Chat history not found!",
                    Status = 200                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation through cancellationToken lands here and is reported as 408,
                // separate from the general 500 handler below.
                _logger.Error("Operation was canceled during All GetKitchenChatHistoryAsync.");
                return new ResponseDto<Response<List<IGrouping<DateTime, ChattingViewModel>>>>
                {
                    Status = 408,
                    Message = "Operation timed out.",

                    Data = new Response<List<IGrouping<DateTime, ChattingViewModel>>>()
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving GetKitchenChatHistoryAsync: " + ex.Message);
                return new ResponseDto<Response<List<IGrouping<DateTime, ChattingViewModel>>>>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving chat history: " + ex.Message,
                    Data = new Response<List<IGrouping<DateTime, ChattingViewModel>>>()
                };
            }
        }
        #endregion

        #region kitchen revenue
        /// <summary>
        /// Gathers dashboard figures for one kitchen over [startdate, enddate]. It pairs several of
        /// them with the same figure over the seven days ending now, whatever range was requested.
        /// The caller's id is used only to load their time zone for the kitchen's Date.
        /// </summary>
        public async Task<ResponseDto<KitchecnDetailsDataById>> GetKitchenData(
                    Guid kitchenId,
                    DateTime? startdate,
            DateTime? enddate,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var response = new ResponseDto<KitchecnDetailsDataById>();
                // ExtractUserId is awaited first. A value that is not a GUID stops the method
                // before any repository work.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n GetAllKitchens Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<KitchecnDetailsDataById>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized,
                    };
                }

                // A missing start defaults to midnight UTC today. A supplied start is used as
                // given, with no truncation to the day, unlike the end.
                startdate ??= DateTime.UtcNow.Date;
                // The end is pushed to the last tick of its calendar day. For example, 15:30 on
                // some day becomes 23:59:59.9999999 of that same day, so the whole day is
                // included. A missing end uses the end of today in UTC.
                enddate = enddate.HasValue
                    ? enddate.Value.Date.AddDays(1).AddTicks(-1) // End of the provided day
                    : DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                // The comparison window is the rolling 168 hours before the current UTC instant.
                // It is not the week before startdate, so it stays the same for any requested
                // range.
                var previousWeekEnds = DateTime.UtcNow;
                var previousWeekStarts = previousWeekEnds.AddDays(-7);

                // The user record is read before the figures, but it is needed only for the time
                // zone conversion further down.
                var user = await _userRepository.GetById(UserId, cancellationToken);

                List<NegetiveCommitsByKitchenId> negetiveCommitsByKitchen = new List<NegetiveCommitsByKitchenId>();

                // Every repository call below is awaited one after another. The current range and
                // the previous week use the same method with different bounds, which keeps each
                // pair of values comparable.
                var kitchenData = await _kitchenRepository.GetKitchenData(kitchenId, cancellationToken);

                var TotalCutomers = await _kitchenRepository.GetCustomerCountByKitchenIdAsync(kitchenId, startdate, enddate);
                var PreviousTotalCutomers = await _kitchenRepository.GetCustomerCountByKitchenIdAsync(kitchenId, previousWeekStarts, previousWeekEnds);
                var ReturningCutomers = await _kitchenRepository.GetReturningCustomerCountByKitchenIdAsync(kitchenId, startdate, enddate);
                var PreiousReturningCutomers = await _kitchenRepository.GetReturningCustomerCountByKitchenIdAsync(kitchenId, previousWeekStarts, previousWeekEnds);
                var averageratingkitchen = await _kitchenRepository.GetAverageRatingsByKitchenIdAndDayAsync(kitchenId, startdate, enddate);

                // The list initialised above is replaced here by the repository result, so the
                // empty list is only a default before this assignment.
                negetiveCommitsByKitchen = await _kitchenRepository.GetKitchensNegativeCommentByIdAsync(kitchenId, startdate, enddate);

                var TotalOrders = await _kitchenRepository.GetTotalOrdersByKitchenIdAsync(kitchenId, startdate, enddate);
                var LastWeekTotalOrders = await _kitchenRepository.GetTotalOrdersByKitchenIdAsync(kitchenId, previousWeekStarts, previousWeekEnds);
                var TotalEarning = await _kitchenRepository.GetTotalEarningByKitchenIdAsync(kitchenId, startdate, enddate);
                var LastWeekTotalEarning = await _kitchenRepository.GetTotalEarningByKitchenIdAsync(kitchenId, previousWeekStarts, previousWeekEnds);
                // The two revenue calls differ. GetKitchenRevenueByIdAsync goes to RevenueKitchen,
                // while GetKitchenRevenueAsync goes to Revenue, and its previous-week result goes
                // to LastWeekRevenue.
                var KitchenRevenue = await _kitchenRepository.GetKitchenRevenueByIdAsync(kitchenId, startdate, enddate);
                var KitchenRevenueById = await _kitchenRepository.GetKitchenRevenueAsync(kitchenId, startdate, enddate);
                var LastWeekRevenue = await _kitchenRepository.GetKitchenRevenueAsync(kitchenId, previousWeekStarts, previousWeekEnds);

                // kitchenData.Date is overwritten with the caller's local time. FormattedDate is
                // then built from the converted value, so the order of these two lines matters.
                kitchenData.Date = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, kitchenData.Date);
                // The MMMM pattern spells out the month name using the current thread culture.
                kitchenData.FormattedDate = kitchenData.Date.ToString("MMMM dd, yyyy");

                response.Status = 200;
                response.Message = "All Details of Kitchen  retrieved successfully.";
                response.Data = new KitchecnDetailsDataById
                {
                    kitchenViewModel = kitchenData,
                    TotalCutomers = TotalCutomers,
                    PreviousTotalCutomers=PreviousTotalCutomers,
                    ReturningCutomers = ReturningCutomers,
                    PreiousReturningCutomers= PreiousReturningCutomers,
                    averageratingkitchen = averageratingkitchen,
                    negetiveCommitsByKitchen = negetiveCommitsByKitchen,
                    TotalOrders = TotalOrders,
                    LastWeekTotalOrders = LastWeekTotalOrders,
                    TotalEarning = TotalEarning,
                    LastWeekTotalEarning = LastWeekTotalEarning,
                    Revenue = KitchenRevenueById,
                    LastWeekRevenue = LastWeekRevenue,
                    RevenueKitchen = KitchenRevenue,
                };
                return response;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as 408 with no Data, so callers get a null payload in
                // this case.
                _logger.Error("Operation was canceled during GetKitchenData.");
                return new ResponseDto<KitchecnDetailsDataById>
                {
                    Message = "Operation timed out.",
                    Status = StatusCodes.Status408RequestTimeout

                };
            }
            catch (Exception ex)
            {
                // Any other failure, including a null user or kitchen record reached above, ends
                // up here as 500.
                _logger.Error("An error occurred while retreving the kitchen: " + ex.Message);
                return new ResponseDto<KitchecnDetailsDataById>
                {
                    Message = "An error occurred while retrieving kitchen: " + ex.Message,
                    Status = StatusCodes.Status500InternalServerError
                };
            }
        }


        #endregion

        #region  kithcen DTOD
        /// <summary>
        /// Returns the repository's kitchen dropdown entries. The parsed user id only gates access,
        /// and the repository call takes no user argument.
        /// </summary>
        public async Task<ResponseDto<List<KitchenDDLDto>>> GetKitchenDDL(CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n GetAllKitchens Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<List<KitchenDDLDto>>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized,
                    };
                }
                // The repository result goes into Data unchanged, with status 200 even when the
                // list is empty.
                var kitchensDDL = await _kitchenRepository.GetKitchenDDL(cancellationToken);

                return new ResponseDto<List<KitchenDDLDto>>
                {
                    Data = kitchensDDL,
                    Message = "Kitchens fetched successfully",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to 408, following the same pattern as the dashboard method.
                _logger.Error("Operation was canceled during GetKitchenData.");
                return new ResponseDto<List<KitchenDDLDto>>
                {
                    Message = "Operation timed out.",
                    Status = StatusCodes.Status408RequestTimeout

                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retreving the kitchen: " + ex.Message);
                return new ResponseDto<List<KitchenDDLDto>>
                {
                    Message = "An error occurred while retrieving kitchen: " + ex.Message,
                    Status = StatusCodes.Status500InternalServerError
                };
            }
        }



        #endregion

        #region  kithcen Promotion
        /// <summary>
        /// Returns a page of promotions whose kitchen belongs to the calling user, newest first,
        /// with deleted promotions left out. Start and end dates are converted to the caller's
        /// local time.
        /// </summary>
        public async Task<ResponseDto<Response<List<AppPromotionViewModel>>>> GetAllPromotionsAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {

                #region validation and extraction UserId from JWT
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n GetApp side AllPromotionsAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Response<List<AppPromotionViewModel>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized,
                    };
                }
                #endregion

                // The user is loaded before the query because its TimeZone is needed for every
                // returned promotion.
                var user = await _userRepository.GetById(UserId, cancellationToken);
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // Ownership is checked through the Promotion.Kitchen.UserId navigation, so a
                // caller only sees promotions of kitchens linked to their own user id.
                Expression<Func<Promotion, bool>> filterCondition = promotion => promotion.Kitchen.UserId == UserId && promotion.Status != OfferStatus.Deleted;
                // Sorting by CreatedAt descending is passed to the repository, so it is applied
                // before paging and page 1 holds the newest promotions.
                Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>> orderBy = query => query.OrderByDescending(k => k.CreatedAt);


                // The tuple is deconstructed into the page and the total match count, and
                // totalRecords feeds the paging metadata.
                var (promotions, totalRecords) = await _promotionRepository.GetAllKitchensPromotionsAsync(
                    filterCondition,
                    orderBy,
                    validFilter,
                    asNoTracking: false,
                    cancellationToken
                );
                // Select mutates each view model in place and returns the same object. ToList
                // forces the conversion to run now, before the list is paged into the response.
                promotions = promotions.Select(b =>
                {
                    b.StartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.StartDate);
                    b.EndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.EndDate);
                    return b;
                }).ToList();


                // The helper receives the already converted list, so the page sent to the caller
                // carries local dates.
                var pagedResponse = _paginationHelper.CreatePagedResponse(promotions, validFilter, totalRecords);
                var response = new Response<List<AppPromotionViewModel>>
                {
                    ResponseData = pagedResponse.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };

                return new ResponseDto<Response<List<AppPromotionViewModel>>>
                {
                    Status = StatusCodes.Status200OK,
                    Message = "Promotions retrieved successfully.",
                    Data = response
                };
            }
            catch (Exception ex)
            {
                // There is no separate cancellation catch here, so a canceled token is reported as
                // 500 like any other exception.
                _logger.Error("An error occurred while retrieving GetAll app PromotionsAsync: " + ex.Message);
                return new ResponseDto<Response<List<AppPromotionViewModel>>>
                {
                    Status = StatusCodes.Status500InternalServerError,
                    Message = "An error occurred while retrieving promotions: " + ex.Message,
                };
            }
        }


        #endregion

        #region get kitchen promotion by id
        /// <summary>
        /// Looks up one promotion by id, restricted to the calling user through the UserId passed
        /// to the repository. It returns 404 when nothing matches, then converts the dates to the
        /// caller's time zone.
        /// </summary>
        public async Task<ResponseDto<PromotionViewModel>> GetPromotionByIdAsync(Guid PromotionId, CancellationToken cancellationToken = default)
        {

            try
            {
                #region validation and extraction UserId from JWT

                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var UserId))
                {
                    _logger.Error($"\n\n GetPromotionByIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<PromotionViewModel>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized,
                    };
                }
                #endregion

                // The repository gets both ids, so a promotion that exists but belongs to another
                // user's kitchen also comes back as null and yields 404.
                var promotion = await _promotionRepository.GetKitchensPromotionAsync(UserId, PromotionId, cancellationToken);
                if (promotion == null)
                {
                    return new ResponseDto<PromotionViewModel>
                    {
                        Status = StatusCodes.Status404NotFound,
                        Message = "Promotion not found.",
                    };
                }

                // The user is loaded only after the promotion is found, so a 404 costs just one
                // query.
                var user = await _userRepository.GetById(UserId, cancellationToken);
                // The casts require StartDate and EndDate to have values. A null would throw
                // InvalidOperationException and be reported through the 500 handler below.
                promotion.StartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, (DateTime)promotion.StartDate);
                promotion.EndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, (DateTime)promotion.EndDate);
                return new ResponseDto<PromotionViewModel>
                {
                    Status = StatusCodes.Status200OK,
                    Message = "Promotion retrieved successfully.",
                    Data = promotion
                };
            }
            catch (Exception ex)
            {
                // As in the paged variant, cancellation is not told apart here and comes back as
                // 500.
                _logger.Error("An error occurred while retrieving the app promotion: " + ex.Message);
                return new ResponseDto<PromotionViewModel>
                {
                    Status = StatusCodes.Status500InternalServerError,
                    Message = "An error occurred while retrieving the promotion: " + ex.Message,
                };
            }


        }
        #endregion
    }
}
