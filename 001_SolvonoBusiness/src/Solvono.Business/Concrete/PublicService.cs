/*
 * Serves the public endpoints of a food ordering system. It covers paged listings and searches of
 * foods, banners, kitchens, categories, top picks and FAQs, along with order tracking, user
 * images, terms text, one-time codes sent by SMS and wallet withdrawals through Stripe. Most
 * public methods wrap a repository or service call in try/catch and turn the outcome into a
 * ResponseDto with an HTTP-like Status and a message, so callers receive a value rather than an
 * exception. The paged listings share one pattern: rebuild a PaginationFilter, fetch a page plus a
 * total from a repository, then let IPaginationHelper derive the page metadata. The payout flows
 * open a unit-of-work transaction, call Stripe, and debit the wallet only when Stripe's status
 * allows it, rolling back otherwise; the checkout flow only returns a Stripe session URL and
 * leaves the balance alone.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Notification;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Infrastructure.Services.Twillio;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Serilog;
using Stripe;
using static Solvono.Shared.Enums.GlobalEnums;
using KitchenWithOrderCountDto = Solvono.DataObject.DTOs.Kitchen.KitchenWithOrderCountDto;

namespace Solvono.Business.Concrete
{

    /// <summary>
    /// Implements IPublicService on top of BaseService, which supplies the _unitOfWork and _logger
    /// used throughout; the fields below add the repositories and outside services that only this
    /// class uses.
    /// </summary>
    public class PublicService : BaseService, IPublicService
    {
        private readonly IPublicRepository _publicRepository;
        private readonly ICustomerRepository _customerRepository;
        private readonly IPaginationHelper _paginationHelper;
        private readonly IUserRepository _userRepository;
        private readonly IStripeService _stripeService;
        private readonly ITwilioService _twilioService;


        /// <summary>
        /// Dependency injection supplies every collaborator: five are forwarded to BaseService and
        /// six are kept in this class's own fields.
        /// </summary>
        public PublicService(IPublicRepository publicRepository, ICustomerRepository customerRepository, IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger, IUserRepository userRepository, IStripeService stripeService, ITwilioService twilioService)
            : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _publicRepository = publicRepository;
            _customerRepository = customerRepository;
            _paginationHelper = paginationHelper;
            _userRepository = userRepository;
            _stripeService = stripeService;
            _twilioService = twilioService;
        }

        /// <summary>
        /// Returns one page of foods matching the search DTO and, as a side effect, counts how
        /// often a keyword produced results. The repository returns the page and the total match
        /// count, and the pagination helper derives the remaining page metadata from that total.
        /// Cancellation maps to 408, and any other failure maps to 500 with the exception text in
        /// Message.
        /// </summary>
        public async Task<ResponseDto<Response<List<FindFoodsViewModel>>>> FindFoodsAsync(FindFoodDto findFoodDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The filter is rebuilt from the filter nested in the DTO; if that nested filter
                // is null, this line throws and the caller gets the 500 response.
                var validFilter = new PaginationFilter(findFoodDto.filter.PageNumber, findFoodDto.filter.PageSize);

                var (data, totalRecords) = await _publicRepository.FindFoodsAsync(findFoodDto, validFilter, cancellationToken);

                // pagedData supplies the list, totals and page flags, while currentPage and
                // pageSize are copied from validFilter so they echo what was actually queried.
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<FindFoodsViewModel>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };

                // Keyword logging runs only when the search matched at least one food and the
                // keyword is non-empty; a keyword of spaces only still passes this check. Example:
                // "pizza" with a stored row of Count 4 becomes 5, while a term seen for the first
                // time gets a new row with Count 1. Any exception in this block is caught and
                // dropped, so a logging failure does not change the search response.
                if (totalRecords > 0 && !string.IsNullOrEmpty(findFoodDto.Keyword)) try
                    {
                        // Looks up the existing log row for this exact keyword; the matching rule
                        // lives in the repository.
                        var topPick = await _customerRepository.GetTopPickAsync(findFoodDto.Keyword, cancellationToken);

                        if (topPick != null)
                        {
                            topPick.Count = topPick.Count + 1;

                            // The incremented count is persisted only by the SaveChangesAsync that
                            // follows.
                            _customerRepository.UpdateTopPicksLogsAsync(topPick);
                            await _unitOfWork.SaveChangesAsync();
                        }
                        else
                        {
                            var newLog = new TopPicksLogs
                            {
                                Term = findFoodDto.Keyword,
                                Count = 1,
                            };

                            await _customerRepository.AddTopPicksLogsAsync(newLog, cancellationToken);
                            await _unitOfWork.SaveChangesAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                // Status is 200 even when nothing matched; only Message tells "Data found" apart
                // from "Not found!".
                return new ResponseDto<Response<List<FindFoodsViewModel>>>()
                {
                    Data = response,
                    Message = (totalRecords > 0) ? "Data found" : "Not found!",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"Operation was canceled during All Customer FindFoodsAsync.");
                return new ResponseDto<Response<List<FindFoodsViewModel>>>()
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"An error occurred while retrieving Customer FindFoodsAsync: {ex.Message}");
                return new ResponseDto<Response<List<FindFoodsViewModel>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving orders: {ex.Message}",
                    Data = null
                };
            }

        }

        /// <summary>
        /// Fetches an order's state by id and pairs it with a readable message. The repository
        /// result is both the payload and the subject of the switch, so a specific message appears
        /// only when that result equals one of the nine listed OrderStatus values; every other
        /// value gets the default text with Status still 200. A null result means no order and
        /// yields 404 without Data.
        /// </summary>
        public async Task<ResponseDto<object>> GetKitchenDetailsAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {

            var response = new ResponseDto<object>();

            try
            {
                var getDetails = await _publicRepository.GetKitchenDetailsAsync(OrderId, cancellationToken);

                if (getDetails == null)
                {
                    response.Status = 404;
                    response.Message = "Order not found.";
                    return response;
                }

                // Map status to user-friendly message
                response.Data = getDetails;
                response.Status = 200;
                response.Message = getDetails switch
                {
                    OrderStatus.Pending => "Order is pending.",
                    OrderStatus.Confirmed => "Order is confirmed.",
                    OrderStatus.Progress => "Order is in progress.",
                    OrderStatus.ReadyForPickup => "Order is ready for pickup.",
                    OrderStatus.OutForDelivery => "Order is out for delivery.",
                    OrderStatus.Completed => "Order is completed.",
                    OrderStatus.Cancelled => "Order has been cancelled.",
                    OrderStatus.Returned => "Order has been returned.",
                    OrderStatus.Rejected => "Order was rejected.",
                    _ => "Unknown order status."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetTrackOrderAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetTrackOrderAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Sends a one-time code to the given number through the SMS service and reports the
        /// outcome. The service returns a success flag together with the generated code. A false
        /// flag maps to 404, cancellation to 408 and any other exception to 500 with the exception
        /// text.
        /// </summary>
        public async Task<ResponseDto<object>> SendOTP(string to, CancellationToken cancellationToken = default)
        {

            var response = new ResponseDto<object>();

            try
            {
                var (success, otp) = await _twilioService.SendSmsAsync(to, cancellationToken);

                if (!success)
                {
                    response.Status = 404;
                    response.Message = "Failed to send OTP to the user.";
                    return response;
                }

                response.Data = $"{otp}";
                response.Status = 200;
                response.Message = "send OTP to the user Successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during SendOTP.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during SendOTP.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Loads a tracking view model by order id and builds Message by appending a status phrase
        /// to "Order is ". Example: Status ReadyForPickup gives "Order is ready for pickup.". A
        /// null result means no matching order and returns 404 with Data unset.
        /// </summary>
        public async Task<ResponseDto<TrackOrderViewModel>> GetTrackOrderAsync(string OrderId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<TrackOrderViewModel>();

            try
            {
                var order = await _publicRepository.GetTrackOrderAsync(OrderId, cancellationToken);

                if (order == null)
                {
                    response.Status = 404;
                    response.Message = "Order not found.";
                    return response;
                }

                // Map status to user-friendly message
                response.Data = order;
                response.Status = 200;
                // The switch expression binds more tightly than +, so the whole switch result is
                // appended to the prefix.
                response.Message = "Order is " + order.Status switch
                {
                    OrderStatus.Pending => "pending.",
                    OrderStatus.Confirmed => "confirmed.",
                    OrderStatus.Progress => "progress.",
                    OrderStatus.ReadyForPickup => "ready for pickup.",
                    OrderStatus.OutForDelivery => "out for delivery.",
                    OrderStatus.Completed => "completed.",
                    OrderStatus.Cancelled => "cncelled.",
                    OrderStatus.Returned => "returned.",
                    OrderStatus.Rejected => "rejected.",
                    _ => "Unknown order status."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetTrackOrderAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetTrackOrderAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns the image string the repository holds for a user, passed through unchanged. A
        /// null result is treated as an unknown user and returns 404.
        /// </summary>
        public async Task<ResponseDto<string>> GetImageById(Guid userid, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();

            try
            {
                var cartSummary = await _publicRepository.GetImageForUserAsync(userid, cancellationToken);

                if (cartSummary == null)
                {
                    response.Status = 404;
                    response.Message = "User not found.";
                    return response;
                }

                response.Data = cartSummary;
                response.Status = 200;
                response.Message = "Get Image By Id Successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetImageById.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetImageById.");
                response.Status = 500;
                response.Message = "An unexpected error occurred: " + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns one page of banners whose StartDate is not later than the current UTC time. An
        /// empty result still returns 200 with an empty Response object rather than null, and the
        /// 408 and 500 paths use the same empty object, so Data is non-null on every path of this
        /// method.
        /// </summary>
        public async Task<ResponseDto<Response<List<DataObject.DTOs.Banner.BannerViewModel>>>> GetBannersAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                PaginationFilter validFilter = new(filter.PageNumber, filter.PageSize);
                var currentUtcTime = DateTime.UtcNow;

                // The predicate calls DateTime.UtcNow itself when the repository evaluates it, and
                // only the start date limits the result; banners are not filtered by any end date
                // here.
                System.Linq.Expressions.Expression<Func<DataObject.Entities.Banner, bool>>? expression = banner =>

                 banner.StartDate <= DateTime.UtcNow;

                // Passes the predicate, null in the position where GetFAQsAsync passes an
                // ordering, the rebuilt filter and a true flag; the repository returns the page
                // and the total count.
                var (data, totalRecords) = await _publicRepository.GetBannersAsync(expression, null, validFilter, true, cancellationToken);
                // A zero total returns early, skipping the pagination helper, with Status 200, an
                // empty Response and "Banners not found".
                if (totalRecords == 0)
                {
                    return new ResponseDto<Response<List<DataObject.DTOs.Banner.BannerViewModel>>>()
                    {
                        Data = new Response<List<DataObject.DTOs.Banner.BannerViewModel>>(),
                        Message = "Banners not found",
                        Status = 200
                    };
                }
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<DataObject.DTOs.Banner.BannerViewModel>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };

                return new ResponseDto<Response<List<DataObject.DTOs.Banner.BannerViewModel>>>()
                {
                    Data = response,
                    Message = (response.ResponseData.Any()) ? "Banners found" : "Banners not found",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"Operation was canceled during All public GetBannersAsync.");
                return new ResponseDto<Response<List<DataObject.DTOs.Banner.BannerViewModel>>>()
                {
                    Data = new Response<List<DataObject.DTOs.Banner.BannerViewModel>>(),
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"An error occurred while retrieving public GetBannersAsync: {ex.Message}");
                return new ResponseDto<Response<List<DataObject.DTOs.Banner.BannerViewModel>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving banners: {ex.Message}",
                    Data = new Response<List<DataObject.DTOs.Banner.BannerViewModel>>()
                };
            }

        }

        /// <summary>
        /// Returns the repository's dashboard banner list with no paging or filtering in this
        /// layer. On a general failure Data is set to an empty list, while on cancellation Data is
        /// left unset.
        /// </summary>
        public async Task<ResponseDto<List<DataObject.DTOs.Banner.DashboardBannersViewModel>>> GetDashboardBannersAsync(CancellationToken cancellationToken)
        {
            var response = new ResponseDto<List<DataObject.DTOs.Banner.DashboardBannersViewModel>>();

            try
            {
                var banners = await _publicRepository.GetDasboardBannersAsync(cancellationToken);

                response.Data = banners;
                response.Message = "Terms & Conditions";
                response.Status = 200;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during TermsConditions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during TermsConditions.");
                response.Status = 500;
                response.Data = new List<DataObject.DTOs.Banner.DashboardBannersViewModel>();
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns a page of kitchens whose linked user is Active, passing the caller's coordinates
        /// to the customer repository's GetTopKitchensAsync. The coordinate string is checked by
        /// the charges helper before parsing, and a string that fails the check returns 400 before
        /// any query runs. No customer id is supplied, so only the position describes the caller.
        /// </summary>
        public async Task<ResponseDto<Response<List<KitchenWithOrderCountDto>>>> GetAllKitchensAsync(string LongitudeLatitude, PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                // Validate latitude and longitude into string
                if (!CalculateDistanceChargesHelper.IsValidLatitudeLongitude(LongitudeLatitude))
                {
                    _logger.Error("\n\n Public GetAllKitchensAsync Invalid Latitude Longitude provided : " + LongitudeLatitude);
                    return new ResponseDto<Response<List<KitchenWithOrderCountDto>>>()
                    {
                        Data = null,
                        Message = "Invalid coordinates provided! Please try again with valid coordinates.",
                        Status = 400, // StatusCodes.Status400BadRequest
                    };
                }

                PaginationFilter validFilter = new(filter.PageNumber, filter.PageSize);

                // The predicate reaches through Kitchen.User, so only kitchens whose linked user
                // has Status Active are counted and returned.
                System.Linq.Expressions.Expression<Func<Kitchen, bool>>? expression = Kitchen => Kitchen.User.Status == UserStatus.Active;
                // The string is split on the comma, and the first part is read as latitude and the
                // second as longitude. Example: "40.71,-74.00" gives lat 40.71 and lon -74.00. A
                // parse failure here lands in the general catch as a 500.
                string[] parts = LongitudeLatitude.Split(',');
                decimal lat = decimal.Parse(parts[0]);
                decimal lon = decimal.Parse(parts[1]);

                var getCustomer = new DataObject.DTOs.Public.PublicCustomerDto()
                {
                    CustomerId = null,
                    Latitude = lat,
                    Longitude = lon
                };

                // The null and true arguments sit in the same positions as in the public
                // repository's paged calls, and the method returns the page and total in the same
                // tuple shape.
                var (data, totalRecords) = await _customerRepository.GetTopKitchensAsync(
                    getCustomer, expression, null, validFilter, true,
                    cancellationToken);
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<KitchenWithOrderCountDto>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };

                return new ResponseDto<Response<List<KitchenWithOrderCountDto>>>()
                {
                    Data = response,
                    Message = (response.ResponseData.Any()) ? "Kicthens found" : "Kicthens list resfreshed",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"Public Service: GetAllKitchensAsync: Operation was canceled during All public Kitchens.");
                return new ResponseDto<Response<List<KitchenWithOrderCountDto>>>()
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"Public Service: GetAllKitchensAsync: An error occurred while retrieving public Kitchens: {ex.Message}");
                return new ResponseDto<Response<List<KitchenWithOrderCountDto>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving Kichens: {ex.Message}",
                    Data = null
                };
            }
        }

        /// <summary>
        /// Returns a page of categories with no predicate and no ordering passed (both null), so
        /// the order is whatever the repository applies. Status is 200 whether or not the page has
        /// items; only Message differs.
        /// </summary>
        public async Task<ResponseDto<Response<List<DataObject.DTOs.Category.CategoriesViewModel>>>> GetCategoriesAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                PaginationFilter validFilter = new(filter.PageNumber, filter.PageSize);

                System.Linq.Expressions.Expression<Func<Category, bool>>? expression = null;

                var (data, totalRecords) = await _publicRepository.GetCategoriesAsync(expression, null, validFilter, true, cancellationToken);
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<DataObject.DTOs.Category.CategoriesViewModel>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };

                return new ResponseDto<Response<List<DataObject.DTOs.Category.CategoriesViewModel>>>()
                {
                    Data = response,
                    Message = (response.ResponseData.Any()) ? "Categories found" : "Categories list resfreshed",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"Operation was canceled during All public GetCategoriesAsync.");
                return new ResponseDto<Response<List<DataObject.DTOs.Category.CategoriesViewModel>>>()
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"An error occurred while retrieving public GetCategoriesAsync: {ex.Message}");
                return new ResponseDto<Response<List<DataObject.DTOs.Category.CategoriesViewModel>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving categories: {ex.Message}",
                    Data = null
                };
            }
        }

        /// <summary>
        /// Returns a page of top-pick food items with no filter or ordering supplied here; how
        /// items are chosen lives in the repository's GeTopPicksAsync. An empty page still returns
        /// 200, with "Top picks not found" as Message.
        /// </summary>
        public async Task<ResponseDto<Response<List<DataObject.DTOs.Food.TopPicksViewModel>>>> GeTopPicksAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                PaginationFilter validFilter = new(filter.PageNumber, filter.PageSize);
                System.Linq.Expressions.Expression<Func<FoodItem, bool>>? expression = null;
                var (data, totalRecords) = await _publicRepository.GeTopPicksAsync(expression, null, validFilter, true, cancellationToken);
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<DataObject.DTOs.Food.TopPicksViewModel>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };
                return new ResponseDto<Response<List<DataObject.DTOs.Food.TopPicksViewModel>>>()
                {
                    Data = response,
                    Message = (response.ResponseData.Any()) ? "Top picks found" : "Top picks not found",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"Operation was canceled during All public GeTopPicksAsync.");
                return new ResponseDto<Response<List<DataObject.DTOs.Food.TopPicksViewModel>>>()
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"An error occurred while retrieving public GeTopPicksAsync: {ex.Message}");
                return new ResponseDto<Response<List<DataObject.DTOs.Food.TopPicksViewModel>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving top picks: {ex.Message}",
                    Data = null
                };
            }
        }

        /// <summary>
        /// Returns the terms text exactly as the repository yields it, null included, with Status
        /// 200; only exceptions change the status.
        /// </summary>
        public async Task<ResponseDto<string>> GetTermsConditionsAsync(CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();

            try
            {
                var termsConditions = await _publicRepository.GetTermsConditionsAsync(cancellationToken);

                response.Data = termsConditions;
                response.Message = "Terms & Conditions";
                response.Status = 200;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during TermsConditions.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during TermsConditions.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns a page of FAQs ordered by CreatedAt ascending, so the oldest entry comes first
        /// and entries with later CreatedAt values land on later pages.
        /// </summary>
        public async Task<ResponseDto<Response<List<DataObject.DTOs.Faq.FaqsViewModel>>>> GetFAQsAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
        {
            try
            {
                PaginationFilter validFilter = new(filter.PageNumber, filter.PageSize);

                var (data, totalRecords) = await _publicRepository.GetFAQsAsync(null, q => q.OrderBy(f => f.CreatedAt), validFilter, true, cancellationToken);
                var pagedData = _paginationHelper.CreatePagedResponse(data, validFilter, totalRecords);
                var response = new Response<List<DataObject.DTOs.Faq.FaqsViewModel>>()
                {
                    ResponseData = pagedData.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = pagedData.totalCount,
                    totalPages = pagedData.totalPages,
                    hasPrevious = pagedData.hasPrevious,
                    hasNext = pagedData.hasNext
                };

                return new ResponseDto<Response<List<DataObject.DTOs.Faq.FaqsViewModel>>>()
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? "FAQs found" : "FAQs not found!",
                    Status = 200,
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during All GetFAQsAsync.");
                return new ResponseDto<Response<List<DataObject.DTOs.Faq.FaqsViewModel>>>()
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = 408,
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"An error occurred while retrieving GetFAQsAsync: {ex.Message}");
                return new ResponseDto<Response<List<DataObject.DTOs.Faq.FaqsViewModel>>>()
                {
                    Status = 500,
                    Message = $"An error occurred while retrieving FAQs: {ex.Message}",
                    Data = null
                };
            }
        }

        /// <summary>
        /// Pays a wallet amount out to a user through Stripe inside a unit-of-work transaction. The
        /// steps run in this order: confirm the user exists, begin the transaction, load the wallet
        /// and check the balance, transfer to a connected account, charge through the Stripe
        /// service, then map Stripe's status. The wallet is debited and a Withdraw transaction
        /// saved only for "succeeded" with Paid set, or for "pending"; every other outcome rolls
        /// back.
        /// </summary>
        public async Task<ResponseDto<string>> PayOutFromSolvonoWallet(PaymentRequestDto paymentRequestDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            // Fixed connected-account id used for the transfer below and in the log lines.
            var StripeAccountId = "acct_PLACEHOLDER"; //Test Data;
            // Starts as Failed and is overwritten once Stripe's status is known.
            var status = TransactionStatus.Failed;

            try
            {
                // Fetch user by UserId
                var user = await _userRepository.GetById(paymentRequestDto.UserId);
                // A missing user returns 401 before the transaction is opened.
                if (user == null)
                {
                    _logger.Error($"User WithdrawAmountAsync Invalid GUID! UserId: {paymentRequestDto.UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // After this point every exit path calls RollbackAsync or CommitAsync before
                // returning, including the outer catches.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                Wallet UserWallet = await _userRepository.GetUserWalletAsync(paymentRequestDto.UserId, cancellationToken);
                // A balance equal to Amount passes, and only a strictly smaller balance is
                // refused. Example: balance 50 with amount 50 continues, while amount 50.01 rolls
                // back with 400. If the wallet lookup returns null, reading Balance throws and the
                // general catch rolls back with a 500.
                if (UserWallet.Balance < paymentRequestDto.Amount)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Insufficient wallet balance!";
                    return response;
                }

                // TransferToConnectedAccountAsync turns a StripeException into a null return, and
                // its result is not read here, so control continues to the payment call after a
                // Stripe transfer error. Other exceptions from it reach the general catch.
                decimal amountToConnectedAccount = paymentRequestDto.Amount;
                //Transfer to connected user account
                await TransferToConnectedAccountAsync(StripeAccountId, amountToConnectedAccount);

                //Make an to user payment
                var stripeResponse = await _stripeService.MakePaymentAsync(paymentRequestDto);
                // A null response from MakePaymentAsync is treated as a failed payout: roll back
                // and return 500.
                if (stripeResponse == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Stripe payout failed: No response received.");
                    response.Status = 500;
                    response.Message = "Stripe payout failed. Please try again later.";
                    return response;
                }

                // Validate payout status
                status = stripeResponse.Status switch
                {
                    "pending" => TransactionStatus.Pending,
                    "succeeded" => TransactionStatus.Completed,
                    "failed" => TransactionStatus.Failed,
                    "canceled" => TransactionStatus.Cancelled,
                    _ => TransactionStatus.Unknown
                };

                //Create wallet transaction
                var walletTransaction = new WalletTransaction
                {
                    WalletId = UserWallet.Id,
                    Amount = paymentRequestDto.Amount,
                    Currency = stripeResponse.Currency,
                    TransactionType = TransactionType.Withdraw,
                    StripeTransactionId = stripeResponse.Id,
                    Description = $"User amount withdrawal. Statuscode: {stripeResponse.Status}",
                    TransactionDate = DateTime.UtcNow,
                    Status = status,
                };
                // The mapping above turns "succeeded" into Completed, "pending" into Pending,
                // "failed" into Failed and "canceled" into Cancelled; any other text becomes
                // Unknown. The raw status text is also kept in the transaction's Description.
                _logger.Information($"User Withdraw Payout info:: StripeAccountId:{StripeAccountId}: UserId:{paymentRequestDto.UserId}; withdrawPayout Data: Id: {stripeResponse.Id}, Status: {stripeResponse.StripeResponse.StatusCode}, Object:{stripeResponse.Object}");

                // Example: Status "succeeded" with Paid false fails this test and rolls back.
                // Status "pending" debits the wallet, and the stored transaction carries Pending.
                if ((stripeResponse.Status == "succeeded" && stripeResponse.Paid) || stripeResponse.Status == "pending")
                {

                    // The debit and the transaction insert go to the database in the same
                    // SaveChangesAsync and are then committed; if either step throws, the catch
                    // below runs instead.
                    try
                    {
                        // Update wallet balance
                        UserWallet.Balance -= paymentRequestDto.Amount;
                        // Marks the modified wallet for update; the new balance is written by the
                        // SaveChangesAsync below.
                        _userRepository.UpdateWalletAsync(UserWallet);

                        // Add wallet transaction
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        // Save Data
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        await _unitOfWork.CommitAsync(cancellationToken);
                        response.Status = 200;
                        response.Message = "Withdrawn payout successfully.";
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error updating wallet or saving transaction while payout. StripeAccountId:{StripeAccountId}: UserId:{paymentRequestDto.UserId}");
                        // Recovery path: roll back, restore the in-memory balance, then re-add the
                        // same transaction record with Status Failed and save and commit it, so
                        // the attempt is still recorded. The caller gets 500 with Data null.
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        UserWallet.Balance += paymentRequestDto.Amount;
                        walletTransaction.Status = TransactionStatus.Failed;
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        await _unitOfWork.CommitAsync(cancellationToken);
                        response.Status = 500;
                        response.Message = "Failed to process the withdrawal.";
                        response.Data = null;
                    }
                }
                else
                {
                    // Statuses such as "failed", "canceled", an unmapped value, or "succeeded"
                    // without Paid leave the wallet untouched and return 400.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = 400,
                        Message = "Payout failed. Please try again."
                    };
                }
            }
            catch (StripeException ex)
            {
                // Each outer catch rolls back before building its response: Stripe errors give 500
                // with Stripe's message, cancellation gives 408, and anything else gives 500 with
                // the exception text.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, $"StripeException during withdrawal: StripeAccountId:{StripeAccountId}: UserId:{paymentRequestDto.UserId}");
                response.Status = 500;
                response.Message = "Stripe error: " + ex.Message;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during WithdrawAmountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "Unexpected error during WithdrawAmountAsync");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Reads a connected account's Stripe balance by sending the request with
        /// RequestOptions.StripeAccount, which makes Stripe act on behalf of that account. It
        /// prints the first available and the first pending amount, both in Stripe's smallest
        /// currency unit. An empty list there throws; that error and any Stripe error are printed
        /// and rethrown to the caller.
        /// </summary>
        public async Task<Balance> GetConnectedAccountBalanceAsync(string connectedAccountId)
        {
            try
            {
                var balanceService = new BalanceService();

                var requestOptions = new RequestOptions
                {
                    StripeAccount = connectedAccountId // Connected user account ID
                };

                var balance = await balanceService.GetAsync(requestOptions);

                Console.WriteLine("Available balance: " + balance.Available[0].Amount);
                Console.WriteLine("Pending balance: " + balance.Pending[0].Amount);

                return balance;
            }
            catch (StripeException ex)
            {
                Console.WriteLine("Stripe error: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a USD Stripe transfer from the platform account to the given connected account.
        /// The decimal amount is converted through CurrencyConversionHelper into the long that
        /// Stripe's Amount field takes, since Stripe counts in the currency's smallest unit. A
        /// StripeException is logged and becomes a null return; other exceptions propagate.
        /// </summary>
        public async Task<Transfer> TransferToConnectedAccountAsync(string connectedAccountId, decimal amount)
        {
            try
            {
                long amountInCents = CurrencyConversionHelper.ConvertToSmallestUnit(amount, "USD");
                var transferOptions = new TransferCreateOptions
                {
                    Amount = amountInCents,
                    Currency = "usd",
                    Destination = connectedAccountId,
                    Description = $"Transfer from platform to connected account: {connectedAccountId}",
                };
                // TransferService is built without a client, so it uses the globally configured
                // Stripe API key.
                var transferService = new TransferService();
                return await transferService.CreateAsync(transferOptions);
            }
            catch (StripeException ex)
            {
                _logger.Error(ex, $"Stripe error during transfer to account: {connectedAccountId}");
                return null;
            }
        }

        /// <summary>
        /// Creates a one-item card checkout session in payment mode for the given amount and
        /// returns its hosted URL. Any exception, Stripe or otherwise, is written to the console
        /// and yields an empty string, so callers have to check for an empty result rather than
        /// catch.
        /// </summary>
        public async Task<string> CreateTestCheckoutSessionAsync(decimal amount)
        {
            try
            {
                long amountInCents = CurrencyConversionHelper.ConvertToSmallestUnit(amount, "USD");
                var options = new Stripe.Checkout.SessionCreateOptions
                {
                    AllowedPaymentMethodTypes = new List<string> { "card" },
                    LineItems = new List<Stripe.Checkout.SessionLineItemOptions>
                   {
                       new()
                       {
                           PriceData = new Stripe.Checkout.SessionLineItemPriceDataOptions
                           {
                               UnitAmount = amountInCents,
                               Currency = "usd",
                               ProductData = new Stripe.Checkout.SessionLineItemPriceDataProductDataOptions
                               {
                                   Name = "Solvono Wallet WithDral from Users"
                               }
                           },
                           Quantity = 1,
                       }
                   },
                    Mode = "payment",
                    SuccessUrl = "https://example.com/success",
                    CancelUrl = "https://example.com/cancel"
                };

                var service = new Stripe.Checkout.SessionService();
                var session = await service.CreateAsync(options);

                return session.Url;
            }
            catch (StripeException ex)
            {
                Console.WriteLine("Stripe error occurred: " + ex.Message);
                return "";
            }
            catch (Exception ex)
            {
                Console.WriteLine("General error occurred: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Payout flow that asks the Stripe service for a payout rather than a charge. It follows
        /// the same transaction steps as PayOutFromSolvonoWallet but maps payout statuses, and only
        /// "paid" debits the wallet.
        /// </summary>
        public async Task<ResponseDto<string>> WithdrawAmountAsync1(PaymentWithdrawlRequestDto paymentRequestDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            Guid UserId = Guid.Empty;
            var StripeAccountId = "";
            // Starts as Failed and is replaced by the mapped payout status.
            var status = TransactionStatus.Failed;

            try
            {
                // Fetch user by UserId
                var user = await _userRepository.GetById(paymentRequestDto.UserId);
                if (user == null)
                {
                    _logger.Error($"User WithdrawAmountAsync Invalid GUID! UserId: {paymentRequestDto.UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                Wallet UserWallet = await _userRepository.GetUserWalletAsync(paymentRequestDto.UserId, cancellationToken);
                // Same rule as the other payout: a balance equal to Amount passes, and a smaller
                // balance rolls back with 400.
                if (UserWallet.Balance < paymentRequestDto.Amount)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    response.Status = 400;
                    response.Message = "Insufficient wallet balance!";
                    return response;
                }

                var test = CreateTestCheckoutSessionAsync(paymentRequestDto.Amount);

                //Make payout
                var stripeResponse = await _stripeService.CreateWithdrawPayoutAsync(paymentRequestDto.Amount, "USD", StripeAccountId, $"Rider Payout", cancellationToken);
                // A null payout response rolls back and returns 500.
                if (stripeResponse == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error("Stripe payout failed: No response received.");
                    response.Status = 500;
                    response.Message = "Stripe payout failed. Please try again later.";
                    return response;
                }

                // Validate payout status
                status = stripeResponse.Status switch
                {
                    "pending" => TransactionStatus.Pending, // Processing
                    "paid" => TransactionStatus.Completed,  // Successful
                    "failed" => TransactionStatus.Failed,   // Failed
                    "canceled" => TransactionStatus.Cancelled, // Canceled
                    "in_transit" => TransactionStatus.Processing, // Processing
                    _ => TransactionStatus.Unknown         // Undefined or new status
                };

                //Create wallet transaction
                var walletTransaction = new WalletTransaction
                {
                    WalletId = UserWallet.Id,
                    Amount = paymentRequestDto.Amount,
                    Currency = stripeResponse.Currency,
                    TransactionType = TransactionType.Withdraw,
                    StripeTransactionId = stripeResponse.Id,
                    Description = $"Rider amount withdrawal. Statuscode: {stripeResponse.Status}",
                    TransactionDate = DateTime.UtcNow,
                    Status = status,
                };
                // The mapping above turns "paid" into Completed, "pending" into Pending,
                // "in_transit" into Processing, "failed" into Failed and "canceled" into
                // Cancelled; anything else becomes Unknown.
                _logger.Information($"Rider Withdraw Payout info:: StripeAccountId:{StripeAccountId}: UserId:{UserId}; withdrawPayout Data: Id: {stripeResponse.Id}, Status: {stripeResponse.StripeResponse.StatusCode}, Object:{stripeResponse.Object}");

                // Only a final "paid" status debits. Example: an "in_transit" payout is mapped to
                // Processing above but ends in the rollback branch with 400, and no transaction
                // row is stored.
                if (stripeResponse.Status == "paid")
                {

                    try
                    {
                        // Update wallet balance
                        UserWallet.Balance -= paymentRequestDto.Amount;
                        _userRepository.UpdateWalletAsync(UserWallet);

                        // Add wallet transaction
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        // Save Data
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        await _unitOfWork.CommitAsync(cancellationToken);
                        response.Status = 200;
                        response.Message = "Withdrawn payout successfully.";
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error updating wallet or saving transaction while payout. StripeAccountId:{StripeAccountId}: UserId:{UserId}");
                        // Same recovery as the other payout: roll back, restore the in-memory
                        // balance, record the transaction as Failed, then save and commit it.
                        await _unitOfWork.RollbackAsync(cancellationToken);
                        UserWallet.Balance += paymentRequestDto.Amount;
                        walletTransaction.Status = TransactionStatus.Failed;
                        await _userRepository.AddWalletTransactionAsync(walletTransaction, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        await _unitOfWork.CommitAsync(cancellationToken);
                        response.Status = 500;
                        response.Message = "Failed to process the withdrawal.";
                        response.Data = null;
                    }
                }
                else
                {
                    // Every non-"paid" status, including "pending" and "in_transit", rolls back
                    // and returns 400.
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = 400,
                        Message = "Payout failed. Please try again."
                    };
                }
            }
            catch (StripeException ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, $"StripeException during withdrawal: StripeAccountId:{StripeAccountId}: UserId:{UserId}");
                response.Status = 500;
                response.Message = "Stripe error: " + ex.Message;
            }
            catch (OperationCanceledException)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during WithdrawAmountAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "Unexpected error during WithdrawAmountAsync");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Starts a withdrawal by creating a Stripe checkout session and returning its URL; it
        /// opens no transaction and does not change the wallet. The user must exist (else 401), and
        /// the wallet must exist and hold at least Amount (else 400). Stripe errors give 500 with
        /// Stripe's message. Every other exception, cancellation included, gives 500 with a fixed
        /// message and no exception text.
        /// </summary>
        public async Task<ResponseDto<string>> WithdrawAmountAsync(PaymentWithdrawlRequestDto paymentRequestDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();

            try
            {
                // Fetch user by UserId
                var user = await _userRepository.GetById(paymentRequestDto.UserId);
                if (user == null)
                {
                    _logger.Error($"User WithdrawAmountAsync Invalid GUID! UserId: {paymentRequestDto.UserId}");
                    return new ResponseDto<string>
                    {
                        Status = 401,
                        Message = "Invalid user ID format!"
                    };
                }

                var userWallet = await _userRepository.GetUserWalletAsync(paymentRequestDto.UserId, cancellationToken);
                // Unlike the transaction-based payouts, this method checks for a null wallet, so a
                // missing wallet returns 400 instead of throwing.
                if (userWallet == null || userWallet.Balance < paymentRequestDto.Amount)
                {
                    return new ResponseDto<string>()
                    {
                        Status = 400,
                        Message = $"Insufficient wallet balance!"
                    };
                }

                // Re Direct to stripe for payment (using payment session)
                var paymentUrl = await CreateCheckoutSessionAsync(paymentRequestDto.Amount, paymentRequestDto.UserId, user.Name);
                // A null or empty session URL is reported as 500.
                if (string.IsNullOrEmpty(paymentUrl))
                {
                    return new ResponseDto<string>
                    {
                        Status = 500,
                        Message = "Failed to initiate Stripe checkout session."
                    };
                }

                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Redirect to Stripe for payment confirmation.",
                    Data = paymentUrl
                };

            }
            catch (StripeException ex)
            {
                _logger.Error(ex, "StripeException during withdrawal (checkout)");
                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "Stripe error: " + ex.Message
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error during WithdrawAmountAsync");
                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "An unexpected error occurred."
                };
            }
        }

        /// <summary>
        /// Builds a card checkout session in payment mode with one line item named after the user
        /// and quantity 1. Metadata records userId, amount and the purpose "withdrawal", and the
        /// method returns the session URL. There is no catch here, so Stripe errors propagate; in
        /// WithdrawAmountAsync they become a 500.
        /// </summary>
        public async Task<string> CreateCheckoutSessionAsync(decimal amount, Guid userId, string name)
        {
            var options = new Stripe.Checkout.SessionCreateOptions
            {
                AllowedPaymentMethodTypes = new List<string> { "card" },
                LineItems = new List<Stripe.Checkout.SessionLineItemOptions>
            {
                new Stripe.Checkout.SessionLineItemOptions
                {
                    // The cast truncates toward zero after multiplying by 100: 12.34 becomes 1234
                    // cents, and 12.345 becomes 1234.5, then 1234.
                    PriceData = new Stripe.Checkout.SessionLineItemPriceDataOptions
                    {
                        UnitAmount = (long)(amount * 100), // convert to cents
                        Currency = "usd",
                        ProductData = new Stripe.Checkout.SessionLineItemPriceDataProductDataOptions
                        {
                            Name = $"{name} Wallet Withdrawal"
                        }
                    },
                    Quantity = 1,
                }
            },
                Mode = "payment",
                SuccessUrl = $"https://example.com/api/stripewebhook?userId={userId}",
                CancelUrl = "https://yourdomain.com/stripe/cancel",
                Metadata = new Dictionary<string, string>
                {
                    { "userId", userId.ToString() },
                    { "amount", amount.ToString() },
                    { "purpose", "withdrawal" }
                }

            };

            // SessionService is created without a client, so the globally configured Stripe API
            // key is used.
            var service = new Stripe.Checkout.SessionService();

            var session = await service.CreateAsync(options);
            return session.Url;

        }


    }
}
