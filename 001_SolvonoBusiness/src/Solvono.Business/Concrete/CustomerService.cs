/*
 * Serves the customer-facing read endpoints for the profile, kitchens, cuisines, foods,
 * promotions, delivery charges, reviews and deals. Most methods read the user id from the JWT
 * through CurrentUserIdAsync, often turn it into a customer id, rebuild a PaginationFilter, and
 * hand filter and ordering expressions to the repositories. Results are wrapped into ResponseDto
 * by Answer, and paged lists go through Paged. Any exception inside a method's try block becomes a
 * 408 or 500 response through Failed, so callers get status codes instead of exceptions.
 * GetDateOrderGraphAsync differs: it returns a bare ExpandoObject with no status.
 */
using System.Dynamic;
using System.Linq.Expressions;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Serilog;

namespace Solvono.Business.Concrete;

public partial class CustomerService : BaseService, ICustomerService
{
    /// <summary>
    /// Repositories and services set once by the constructor and never reassigned, as all are
    /// readonly.
    /// </summary>
    private readonly ICustomerRepository _customerRepository;
    private readonly IUserRepository _userRepository;
    private readonly IPaymentMethodRepository _paymentMethodRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IGenericRepository<Order> _orderRepository;
    private readonly IGenericRepository<CustomerAddress> _customerAddressRepository;
    private readonly IGenericRepository<FoodItem> _foodItemRepository;
    private readonly IGenericRepository<Rider> _riderRepository;
    private readonly IGenericRepository<ClaimedPromotions> _claimedPromotionRepository;
    private readonly IStripeService _stripeService;
    private readonly IObjectStorageService _objectStorageService;
    private readonly IFirebaseNotificationService _firebaseNotificationService;
    private readonly IEmailService _emailService;
    private readonly IPaginationHelper _paginationHelper;

    /// <summary>
    /// Hands the unit of work, token reader, mapper, time-zone helper and logger to BaseService;
    /// the remaining dependencies are stored in the fields above.
    /// </summary>
    public CustomerService(ICustomerRepository customerRepository, IUserRepository userRepository, IPaymentMethodRepository paymentMethodRepository, ICategoryRepository categoryRepository, IGenericRepository<Order> orderRepository, IGenericRepository<CustomerAddress> customerAddressRepository, IGenericRepository<FoodItem> foodItemRepository, IGenericRepository<Rider> riderRepository, IGenericRepository<ClaimedPromotions> claimedPromotionRepository, IStripeService stripeService, IObjectStorageService objectStorageService, IFirebaseNotificationService firebaseNotificationService, IEmailService emailService, IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken, ILogger logger) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _customerRepository = customerRepository;
        _userRepository = userRepository;
        _paymentMethodRepository = paymentMethodRepository;
        _categoryRepository = categoryRepository;
        _orderRepository = orderRepository;
        _customerAddressRepository = customerAddressRepository;
        _foodItemRepository = foodItemRepository;
        _riderRepository = riderRepository;
        _claimedPromotionRepository = claimedPromotionRepository;
        _stripeService = stripeService;
        _objectStorageService = objectStorageService;
        _firebaseNotificationService = firebaseNotificationService;
        _emailService = emailService;
        _paginationHelper = paginationHelper;
    }

    #region Helpers

    // The signed-in user's id from the token, or null when it is not a valid id
    private async Task<Guid?> CurrentUserIdAsync(CancellationToken cancellationToken)
        => Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid userId) ? userId : null;

    /// <summary>
    /// Builds the ResponseDto results of this class; when data is omitted it is default(T), so
    /// error replies carry null for reference types and 0 for the decimal of
    /// GetDeliveryChargesAsync.
    /// </summary>
    private static ResponseDto<T> Answer<T>(int status, string message, T data = default)
        => new ResponseDto<T> { Status = status, Message = message, Data = data };

    /// <summary>
    /// Turns an exception caught in one of the methods below into a response, logging it under the
    /// given operation name.
    /// </summary>
    private ResponseDto<T> Failed<T>(Exception ex, string job)
    {
        // Cancellation, including TaskCanceledException which derives from
        // OperationCanceledException, is reported as 408 and logged without the exception object.
        if (ex is OperationCanceledException)
        {
            _logger.Error($"Operation was canceled during {job}.");
            return Answer<T>(StatusCodes.Status408RequestTimeout, "Operation timed out.");
        }
        // Any other exception becomes 500, with the exception's message appended to the reply
        // text.
        _logger.Error(ex, $"An unexpected error occurred during {job}.");
        return Answer<T>(StatusCodes.Status500InternalServerError, "An unexpected error occurred: " + ex.Message);
    }

    /// <summary>
    /// Wraps a repository's (rows, total) tuple into the paging helper's response and picks the
    /// message by whether the page has rows; a query with no rows still returns 200, only with the
    /// notFound text.
    /// </summary>
    private ResponseDto<Response<List<T>>> Paged<T>((List<T> Data, int Total) page, PaginationFilter validFilter, string found, string notFound)
    {
        var paged = _paginationHelper.CreatePagedResponse(page.Data, validFilter, page.Total);
        return Answer(StatusCodes.Status200OK, paged.ResponseData.Any() ? found : notFound, paged);
    }

    #endregion

    #region Get Api's

    /// <summary>
    /// Copies the customer's profile into an ExpandoObject, replacing the stored image key with the
    /// value returned by the object storage service.
    /// </summary>
    public async Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            // A token without a parseable user id gives 401; a valid id with no customer row gives
            // 404.
            if (userId is null)
                return Answer<ExpandoObject>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var me = await _customerRepository.GetCustomerMeAsync(userId.Value, cancellationToken);
            if (me is null)
                return Answer<ExpandoObject>(StatusCodes.Status404NotFound, "Customer not found!");

            dynamic data = new ExpandoObject();
            data.Id = me.Id;
            data.UserId = me.UserId;
            data.Name = me.Name;
            data.Email = me.Email;
            data.PhoneNumber = me.PhoneNumber;
            data.Biography = me.Biography;
            // A null or empty image key yields an empty string and storage is not called;
            // otherwise GetObject is called with the key and the fixed argument 30.
            data.Image = string.IsNullOrEmpty(me.Image) ? "" : _objectStorageService.GetObject(me.Image, 30);
            data.WalletBalance = me.WalletBalance;
            data.DefaultAddress = me.DefaultAddress;
            data.Addresses = me.Addresses;
            return Answer<ExpandoObject>(StatusCodes.Status200OK, "Customer found", data);
        }
        catch (Exception ex)
        {
            return Failed<ExpandoObject>(ex, "GetMeAsync");
        }
    }

    /// <summary>
    /// Returns the repository's graph object directly with no status: an unreadable token, a user
    /// without a customer record and any exception, cancellation included, all produce an empty
    /// ExpandoObject that is logged as an error.
    /// </summary>
    public async Task<ExpandoObject> GetDateOrderGraphAsync(GlobalEnums.TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            // The customer lookup only runs when the token holds a valid user id; otherwise
            // customerId stays null.
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            if (customerId is null)
            {
                _logger.Error($"GetDateOrderGraphAsync customer not found! UserId: {userId}");
                return new ExpandoObject();
            }
            return await _customerRepository.GetDateOrderGraphAsync(customerId.Value, timePeriodFilter, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during GetDateOrderGraphAsync.");
            return new ExpandoObject();
        }
    }

    public async Task<ResponseDto<Response<List<KitchenWithOrderCountDto>>>> GetAllKitchensForCustomerAsync(string LongitudeLatitude, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<Response<List<KitchenWithOrderCountDto>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // A null argument becomes an empty string, which splits into one part and fails the
            // two-part check below.
            string[] parts = (LongitudeLatitude ?? "").Split(',');
            // The first part is parsed as latitude and the second as longitude, using the
            // invariant culture so the dot is the decimal separator whatever the server culture;
            // "23.81,90.41" gives lat 23.81 and lon 90.41, while "23.81" or "1,2,3" gives 400.
            if (parts.Length != 2 || !decimal.TryParse(parts[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal lat)
                || !decimal.TryParse(parts[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal lon))
            {
                _logger.Error("Customer GetAllKitchensForCustomerAsync Invalid Latitude Longitude provided : " + LongitudeLatitude);
                return Answer<Response<List<KitchenWithOrderCountDto>>>(StatusCodes.Status400BadRequest, "Invalid coordinates provided! Please try again with valid coordinates.");
            }

            // The same rebuilt filter goes to the repository and to Paged, so the page query and
            // the paging metadata use the same page number and size.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // CustomerId is null when the user has no customer record; the listing still proceeds
            // with the coordinates.
            var customer = new PublicCustomerDto
            {
                CustomerId = await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken),
                Latitude = lat,
                Longitude = lon
            };
            // Only kitchens whose user is active and which are marked available are listed,
            // most-ordered first.
            var page = await _customerRepository.GetTopKitchensAsync(customer, kitchen => kitchen.User.Status == GlobalEnums.UserStatus.Active && kitchen.IsAvailable,
                query => query.OrderByDescending(k => k.Orders.Count), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Kitchens found", "Kitchens not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<KitchenWithOrderCountDto>>>(ex, "GetAllKitchensForCustomerAsync");
        }
    }

    public async Task<ResponseDto<CustomerKitchenViewModel>> GetKitchenDetailsAsync(PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<CustomerKitchenViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Only the shape is checked here, non-blank with exactly one comma; unlike
            // GetAllKitchensForCustomerAsync, the parts are not parsed as numbers before reaching
            // the repository.
            if (string.IsNullOrWhiteSpace(publicCustomerKitchenVisitDto.LatitudeLongitude) || publicCustomerKitchenVisitDto.LatitudeLongitude.Split(',').Length != 2)
                return Answer<CustomerKitchenViewModel>(StatusCodes.Status400BadRequest, "Invalid coordinates provided! Please try again with valid coordinates.");

            // The repository receives the user id, not a customer id.
            var kitchen = await _customerRepository.GetKitchenDetailsAsync(userId.Value, publicCustomerKitchenVisitDto, cancellationToken);
            // A result whose Id is Guid.Empty is treated the same as null, as not found.
            if (kitchen is null || kitchen.Id == Guid.Empty)
                return Answer<CustomerKitchenViewModel>(StatusCodes.Status404NotFound, "Kitchen not found!");

            return Answer(StatusCodes.Status200OK, "Kitchen found", kitchen);
        }
        catch (Exception ex)
        {
            return Failed<CustomerKitchenViewModel>(ex, "GetKitchenDetailsAsync");
        }
    }

    /// <summary>
    /// Needs no signed-in user.
    /// </summary>
    public async Task<ResponseDto<Response<List<CategoriesViewModel>>>> GetTopCuisinesAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // A null id list from the repository is replaced by an empty array, which makes the
            // filter match nothing and the reply 200 with "Cuisines not found!".
            var kitchenIds = await _customerRepository.GetKitchensContainsFoodsAsync(cancellationToken) ?? Array.Empty<Guid>();
            // A category qualifies only if its kitchen is in that list and it has at least one
            // food item itself; null passes no explicit ordering.
            var page = await _categoryRepository.GetTopCuisinesWithCountAsync(category => kitchenIds.Contains(category.KitchenId) && category.FoodItems.Any(),
                null, validFilter.PageNumber, validFilter.PageSize, true, cancellationToken);
            return Paged(page, validFilter, "Cuisines found", "Cuisines not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CategoriesViewModel>>>(ex, "GetTopCuisinesAsync");
        }
    }

    /// <summary>
    /// Works for anonymous callers: customerId is null when the token has no valid user id or the
    /// user is not a customer, and is passed on as it is.
    /// </summary>
    public async Task<ResponseDto<Response<List<PopularFoodsViewModel>>>> GetTopFoodsAsync(Guid? CategoryId, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // A null CategoryId lists active foods from every category; otherwise only active
            // foods of that category.
            Expression<Func<FoodItem, bool>> queryFilter = CategoryId is null
                ? food => food.Status == GlobalEnums.Status.Active
                : food => food.Status == GlobalEnums.Status.Active && food.CategoryId == CategoryId;
            var page = await _customerRepository.GetTopFoodsAsync(customerId, queryFilter, null, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Foods found", "Foods not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<PopularFoodsViewModel>>>(ex, "GetTopFoodsAsync");
        }
    }

    /// <summary>
    /// Same flow as GetTopFoodsAsync, restricted to free-delivery foods.
    /// </summary>
    public async Task<ResponseDto<Response<List<FreeDeliveryFoodsViewModel>>>> GetFreeDeliveryFoodsAsync(Guid? CategoryId, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // Free delivery is required in both branches, with the category added only when one is
            // given.
            Expression<Func<FoodItem, bool>> queryFilter = CategoryId is null
                ? food => food.Status == GlobalEnums.Status.Active && food.Is_FreeDelivery
                : food => food.Status == GlobalEnums.Status.Active && food.Is_FreeDelivery && food.CategoryId == CategoryId;
            var page = await _customerRepository.GetFreeDeliveryFoodsAsync(customerId, queryFilter, null, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Foods found", "Foods not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<FreeDeliveryFoodsViewModel>>>(ex, "GetFreeDeliveryFoodsAsync");
        }
    }

    /// <summary>
    /// Passes only the possibly-null customer id and the page to the repository; no filter or order
    /// is built here.
    /// </summary>
    public async Task<ResponseDto<Response<List<PopularFoodsViewModel>>>> GetTopPicksFoodsBySearchAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            var page = await _customerRepository.GetTopPicksFoodsBySearchAsync(customerId, validFilter, cancellationToken);
            return Paged(page, validFilter, "Foods found", "Foods not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<PopularFoodsViewModel>>>(ex, "GetTopPicksFoodsBySearchAsync");
        }
    }

    public async Task<ResponseDto<Response<List<CustomerPromotionViewModel>>>> GetPromotionsAsync(Guid KithcenId, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<Response<List<CustomerPromotionViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // The repository receives the user id, not a customer id, together with the kitchen
            // id.
            var page = await _customerRepository.GetPromotionsAsync(userId.Value, KithcenId, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Offers found", "Offers not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerPromotionViewModel>>>(ex, "GetPromotionsAsync");
        }
    }

    public async Task<ResponseDto<PromoDetailsViewModel>> GetPromoDetailsAsync(PromoDto promoDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<PromoDetailsViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // CheckPromoCodeAsync returns either a promo or null with a reason, and that reason
            // becomes the 400 message.
            var (promo, message) = await CheckPromoCodeAsync(userId.Value, promoDto.PromoCode, cancellationToken);
            if (promo is null)
                return Answer<PromoDetailsViewModel>(StatusCodes.Status400BadRequest, message);

            // Only the id, percentage flag, discount and minimum basket value of the promo are
            // returned.
            return Answer(StatusCodes.Status200OK, "Promo code applied", new PromoDetailsViewModel
            {
                Id = promo.Id,
                Is_Percentage = promo.Is_Percentage,
                Discount = promo.Discount,
                MinBasketValue = promo.MinBasketValue
            });
        }
        catch (Exception ex)
        {
            return Failed<PromoDetailsViewModel>(ex, "GetPromoDetailsAsync");
        }
    }

    public async Task<ResponseDto<decimal>> GetDeliveryChargesAsync(DeliveryChargesDto deliveryChargesDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<decimal>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // The address is resolved first, so a missing address reports "Address not found!"
            // even when the kitchen is missing too.
            var customerCoordinates = await _customerRepository.GetCustomerAddressCoordinatesAsync(deliveryChargesDto.CustomerAddressId, cancellationToken);
            if (string.IsNullOrEmpty(customerCoordinates))
                return Answer<decimal>(StatusCodes.Status404NotFound, "Address not found!");

            var kitchen = await _customerRepository.GetKitchenCoordinatesWithChargesAsync(deliveryChargesDto.KitchenId, cancellationToken);
            if (kitchen is null || string.IsNullOrEmpty(kitchen.Coordinates))
                return Answer<decimal>(StatusCodes.Status404NotFound, "Kitchen not found!");

            // DeliveryCharge is given the kitchen's coordinates and charge data plus the
            // customer's coordinates; a null result is reported as 400, delivery not available at
            // this distance.
            var charge = DeliveryCharge(kitchen, customerCoordinates);
            if (charge is null)
                return Answer<decimal>(StatusCodes.Status400BadRequest, "Delivery is not available at this distance!");

            return Answer(StatusCodes.Status200OK, "Delivery charges found", charge.Value);
        }
        catch (Exception ex)
        {
            return Failed<decimal>(ex, "GetDeliveryChargesAsync");
        }
    }

    public async Task<ResponseDto<Response<List<CustomerSideKitchenReviewsViewModel>>>> GetKitchenReviewsAsync(Guid KitchenId, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // Anonymous callers are passed Guid.Empty instead of null so reviews are still listed,
            // newest first.
            var page = await _customerRepository.GetKitchenReviewsAsync(customerId ?? Guid.Empty, review => review.KitchenId == KitchenId,
                query => query.OrderByDescending(r => r.CreatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Reviews found", "Reviews not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerSideKitchenReviewsViewModel>>>(ex, "GetKitchenReviewsAsync");
        }
    }

    public async Task<ResponseDto<Response<List<CustomerSideDealsViewModel>>>> KitchenDealsAsync(Guid KitchenId, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // now is read once so both ends of the window use the same instant.
            var now = DateTime.UtcNow;
            // A deal of this kitchen is listed when active and From <= now <= To, inclusive at
            // both ends, with the latest start first.
            var page = await _customerRepository.KitchenDealsAsync(deal => deal.KitchenId == KitchenId && deal.IsActive && deal.From <= now && deal.To >= now,
                query => query.OrderByDescending(d => d.From), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Deals found", "Deals not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerSideDealsViewModel>>>(ex, "KitchenDealsAsync");
        }
    }

    #endregion
}
