/*
 * Serves the customer-facing HTTP API under the "customer" route: browsing kitchens, foods,
 * categories and offers, managing favourites, addresses, saved cards and notifications, placing,
 * cancelling and reviewing orders, and editing the profile. Every action is a thin pass-through to
 * ICustomerService. It binds query, body or form input, adds the request's CancellationToken and
 * returns what the service produces, mostly wrapped in ResponseDto, with paged lists as
 * Response<List<T>>. No action passes a customer identifier, so working out who the caller is, and
 * any ownership check on orders, addresses, cards or favourites, can only happen inside the
 * service.
 */
using System.Dynamic;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.Customer;

/// <summary>
/// This policy applies to every action below, and none of them overrides it. Unlike the category
/// controller, this one derives directly from ControllerBase.
/// </summary>
[Authorize(Policy = "CustomerPolicy")]
[Route("customer")]
[ApiController]
public class CustomerController : ControllerBase
{
    /// <summary>
    /// Every action delegates to this service, and the controller keeps no data of its own between
    /// calls.
    /// </summary>
    private readonly ICustomerService _customerService;
    private readonly IPaymentService _paymentService;

    public CustomerController(ICustomerService customerService, IPaymentService paymentService)
    {
        _customerService = customerService;
        _paymentService = paymentService;
    }

    /// <summary>
    /// Unlike the other actions, this returns the service's ExpandoObject directly rather than
    /// inside a ResponseDto. Its dynamic members are therefore serialized at the top level of the
    /// JSON.
    /// </summary>
    [HttpGet("graph")]
    public Task<ExpandoObject> GetDateOrderGraph(
        [FromQuery] GlobalEnums.TimePeriodFilter timePeriodFilter,
        CancellationToken cancellationToken
    )
    {
        return _customerService.GetDateOrderGraphAsync(timePeriodFilter, cancellationToken);
    }

    /// <summary>
    /// The payload is a dynamic ExpandoObject wrapped in ResponseDto, so its shape is set by the
    /// service rather than by a declared type.
    /// </summary>
    [HttpGet("me")]
    public Task<ResponseDto<ExpandoObject>> Me(CancellationToken cancellationToken) =>
        _customerService.GetMeAsync(cancellationToken);

    /// <summary>
    /// Status and paging both come from the query string, and PaginationFilter's properties are
    /// bound individually as query keys.
    /// </summary>
    [HttpGet("orders-foods")]
    public Task<
        ResponseDto<Response<List<CustomerOrderViewModel>>>
    > CustomerOrdersAsync(
        [FromQuery] GlobalEnums.OrderStatus status,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetCustomerOrdersAsync(status, filter, cancellationToken);

    /// <summary>
    /// Takes the same query inputs as orders-foods but forwards them to
    /// GetCustomerCompletedCancelledOrdersAsync and returns CustomerOrderKitchenViewModel items.
    /// </summary>
    [HttpGet("orders-kitchens")]
    public Task<
        ResponseDto<Response<List<CustomerOrderKitchenViewModel>>>
    > GetCustomerCompletedCancelledOrdersAsync(
        [FromQuery] GlobalEnums.OrderStatus status,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) =>
        _customerService.GetCustomerCompletedCancelledOrdersAsync(
            status,
            filter,
            cancellationToken
        );

    /// <summary>
    /// LongitudeLatitude arrives as one unparsed string, so splitting and validating the
    /// coordinates is left to the service.
    /// </summary>
    [HttpGet("kitchens")]
    public Task<
        ResponseDto<Response<List<KitchenWithOrderCountDto>>>
    > AllKitchensForCustomerAsync(
        [FromQuery] string LongitudeLatitude,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetAllKitchensForCustomerAsync(LongitudeLatitude, filter, cancellationToken);

    /// <summary>
    /// A GET carries no body, so the whole PublicCustomerKitchenVisitDto is bound from query keys
    /// that match its property names.
    /// </summary>
    [HttpGet("kitchen/details")]
    public Task<
        ResponseDto<CustomerKitchenViewModel>
    > KitchenDetailsAsync(
        [FromQuery] PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto,
        CancellationToken cancellationToken
    ) => _customerService.GetKitchenDetailsAsync(publicCustomerKitchenVisitDto, cancellationToken);

    [HttpGet("top-cuisines")]
    public Task<
        ResponseDto<Response<List<CategoriesViewModel>>>
    > TopCuisinesAsync([FromQuery] PaginationFilter filter, CancellationToken cancellationToken) =>
        _customerService.GetTopCuisinesAsync(filter, cancellationToken);

    /// <summary>
    /// CategoryId has no attribute, so as a nullable simple type it is read from the query string
    /// and is null when absent. AllFoodsAsync forwards to GetTopFoodsAsync.
    /// </summary>
    [HttpGet("foods-by-category")]
    public Task<
        ResponseDto<Response<List<PopularFoodsViewModel>>>
    > AllFoodsAsync(
        Guid? CategoryId,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetTopFoodsAsync(CategoryId, filter, cancellationToken);

    [HttpGet("free-delivery-foods")]
    public Task<
        ResponseDto<Response<List<FreeDeliveryFoodsViewModel>>>
    > FreeDeliveryFoodsAsync(
        Guid? CategoryId,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetFreeDeliveryFoodsAsync(CategoryId, filter, cancellationToken);

    [HttpGet("top-picks")]
    public Task<
        ResponseDto<Response<List<PopularFoodsViewModel>>>
    > GetTopPicksFoodsBySearchAsync(
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetTopPicksFoodsBySearchAsync(filter, cancellationToken);

    /// <summary>
    /// Returns one unpaged combined view, while the favourite-kitchen and favourite-foods routes
    /// below return paged lists.
    /// </summary>
    [HttpGet("favourite-kitchens-foods")]
    public Task<
        ResponseDto<FavouriteKitchensFoodsViewModel>
    > FavouriteKitchensFoods(CancellationToken cancellationToken) =>
        _customerService.GetFavouriteKitchensFoodsAsync(cancellationToken);

    [HttpGet("favourite-kitchen")]
    public Task<
        ResponseDto<Response<List<FavouriteKitchensViewModel>>>
    > FavouriteKitchens([FromQuery] PaginationFilter paginationFilter, CancellationToken cancellationToken) =>
        _customerService.GetFavouriteKitchensAsync(paginationFilter, cancellationToken);

    [HttpGet("favourite-foods")]
    public Task<
        ResponseDto<Response<List<FavouriteFoodsViewModel>>>
    > FavouriteFoods([FromQuery] PaginationFilter paginationFilter, CancellationToken cancellationToken) =>
        _customerService.GetFavouriteFoodsAsync(paginationFilter, cancellationToken);

    /// <summary>
    /// GET, POST, PUT and DELETE all share the customer-address path and are told apart only by
    /// HTTP verb; the card path works the same way.
    /// </summary>
    [HttpGet("customer-address")]
    public Task<
        ResponseDto<Response<List<AddressVeiwModel>>>
    > CustomerAddress([FromQuery] PaginationFilter paginationFilter, CancellationToken cancellationToken) =>
        _customerService.GetCustomerAddressAsync(paginationFilter, cancellationToken);

    [HttpGet("card")]
    public Task<
        ResponseDto<Response<List<PaymentMethodViewModel>>>
    > PaymentMethodsAsync([FromQuery] PaginationFilter filter, CancellationToken cancellationToken) =>
        _customerService.GetPaymentMethodsAsync(filter, cancellationToken);

    /// <summary>
    /// NotificationDto and PaginationFilter are both bound from the same query string by property
    /// name.
    /// </summary>
    [HttpGet("notificatons")]
    public Task<
        ResponseDto<Response<List<NotificationViewModel>>>
    > NotificationsAsync(
        [FromQuery] NotificationDto notificationDto,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetNotificationsAsync(notificationDto, filter, cancellationToken);

    /// <summary>
    /// KitchenId is a non-nullable Guid here, unlike the optional CategoryId on the food routes.
    /// </summary>
    [HttpGet("offers")]
    public Task<
        ResponseDto<Response<List<CustomerPromotionViewModel>>>
    > AllPromotions(
        [FromQuery] Guid KitchenId,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetPromotionsAsync(KitchenId, filter, cancellationToken);

    [HttpGet("promo-details")]
    public Task<ResponseDto<PromoDetailsViewModel>> PromoDetails(
        [FromQuery] PromoDto promoDto,
        CancellationToken cancellationToken
    ) => _customerService.GetPromoDetailsAsync(promoDto, cancellationToken);

    /// <summary>
    /// Returns a bare decimal amount inside the ResponseDto; how that charge is worked out from
    /// DeliveryChargesDto is left entirely to the service.
    /// </summary>
    [HttpGet("deliverycharges")]
    public Task<ResponseDto<decimal>> DeliveryCharges(
        [FromQuery] DeliveryChargesDto deliveryChargesDto,
        CancellationToken cancellationToken
    ) => _customerService.GetDeliveryChargesAsync(deliveryChargesDto, cancellationToken);

    [HttpGet("kitchen-reviews")]
    public Task<
        ResponseDto<Response<List<CustomerSideKitchenReviewsViewModel>>>
    > KitchenReviews(
        [FromQuery] Guid KitchenId,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.GetKitchenReviewsAsync(KitchenId, filter, cancellationToken);

    [HttpGet("pending-reviews-to-orders")]
    public Task<
        ResponseDto<Response<List<CustomerPendingOrderReviewViewModel>>>
    > PendingReviewsToOrders([FromQuery] PaginationFilter filter, CancellationToken cancellationToken) =>
        _customerService.GetPendingReviewsToOrdersAsync(filter, cancellationToken);

    [HttpGet("pending-reviews-to-rider")]
    public Task<
        ResponseDto<Response<List<CustomerRiderReviewViewModel>>>
    > PendingReviewsToRders([FromQuery] PaginationFilter filter, CancellationToken cancellationToken) =>
        _customerService.GetPendingReviewsToRdersAsync(filter, cancellationToken);

    /// <summary>
    /// OrderId has no binding attribute and is taken from the query string by [ApiController]
    /// inference.
    /// </summary>
    [HttpGet("order-again")]
    public Task<ResponseDto<ReOrderViewModel>> OrderAgainDetailsAsync(
        Guid OrderId,
        CancellationToken cancellationToken
    ) => _customerService.GetOrderAgainDetailsAsync(OrderId, cancellationToken);

    [HttpGet("kitchen-deals")]
    public Task<
        ResponseDto<Response<List<CustomerSideDealsViewModel>>>
    > KitchenDeals(
        [FromQuery] Guid KitchenId,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _customerService.KitchenDealsAsync(KitchenId, filter, cancellationToken);

    /// <summary>
    /// [FromBody] is explicit here, matching what [ApiController] would infer for a complex
    /// parameter, so the JSON body becomes InviteFriendDto.
    /// </summary>
    [HttpPost("invite-friend")]
    public Task<ResponseDto<string>> InviteFriend(
        [FromBody] InviteFriendDto inviteFriendDto,
        CancellationToken cancellationToken
    ) => _customerService.InviteFriendAsync(inviteFriendDto, cancellationToken);

    /// <summary>
    /// The favourite is keyed by a query-string id rather than a body, so the POST needs no request
    /// body.
    /// </summary>
    [HttpPost("add-favourite-kitchen")]
    public Task<ResponseDto<string>> AddFavouriteKitchen(
        [FromQuery] Guid KitchenId,
        CancellationToken cancellationToken
    ) => _customerService.AddFavouriteKitchenAsync(KitchenId, cancellationToken);

    [HttpPost("add-favourite-food")]
    public Task<ResponseDto<string>> AddFavouriteFood(
        [FromQuery] Guid FoodId,
        CancellationToken cancellationToken
    ) => _customerService.AddFavouriteFoodAsync(FoodId, cancellationToken);

    [HttpPost("customer-address")]
    public Task<ResponseDto<string>> AddCustomerAddress(
        [FromBody] AddressDto addressDto,
        CancellationToken cancellationToken
    ) => _customerService.AddCustomerAddressAsync(addressDto, cancellationToken);

    /// <summary>
    /// Orderdeal and CreateOrder await the service inside async methods, while the other actions
    /// return the service task directly; MVC awaits either form before writing the response. Both
    /// return the PaymentSheetViewModel that the service builds from the order input.
    /// </summary>
    [HttpPost("order-deal")]
    public async Task<ResponseDto<PaymentSheetViewModel>> Orderdeal(
        [FromBody] OrderDeaDto orderDeaDto,
        CancellationToken cancellationToken
    ) => await _customerService.OrderdealAsync(orderDeaDto, cancellationToken);

    [HttpPost("create-order")]
    public async Task<ResponseDto<PaymentSheetViewModel>> CreateOrder(
        [FromBody] CreateOrder createOrder,
        CancellationToken cancellationToken
    ) => await _customerService.CreateOrderAsync(createOrder, cancellationToken);

    /// <summary>
    /// Saves a card from the JSON body and returns the resulting PaymentMethodViewModel rather than
    /// a plain status string.
    /// </summary>
    [HttpPost("card")]
    public Task<ResponseDto<PaymentMethodViewModel>> AddPaymentMethod(
        [FromBody] PaymentMethodDto paymentMethodDto,
        CancellationToken cancellationToken
    ) => _customerService.AddPaymentMethodAsync(paymentMethodDto, cancellationToken);

    [HttpPost("add-order-review")]
    public Task<ResponseDto<string>> AddOrderReview(
        [FromBody] CustomerOrderReviewDto review,
        CancellationToken cancellationToken
    ) => _customerService.AddOrderReviewAsync(review, cancellationToken);

    [HttpPost("add-rider-review")]
    public Task<ResponseDto<string>> AddRiderReview(
        [FromBody] CustomerRiderReviewDto review,
        CancellationToken cancellationToken
    ) => _customerService.AddRiderReviewAsync(review, cancellationToken);

    [HttpPost("add-complaint")]
    public Task<ResponseDto<string>> AddComplaint(
        [FromBody] ComplaintDto complaint,
        CancellationToken cancellationToken
    ) => _customerService.AddComplaintAsync(complaint, cancellationToken);

    /// <summary>
    /// This is a PUT with only a query-string id, and marking the notification read is done
    /// entirely in the service.
    /// </summary>
    [HttpPut("read-notification")]
    public Task<ResponseDto<string>> ReadNotification(
        [FromQuery] Guid CustomerNotificationId,
        CancellationToken cancellationToken
    ) => _customerService.ReadNotificationAsync(CustomerNotificationId, cancellationToken);

    /// <summary>
    /// Binds CancelOrderDto from the JSON body and forwards it to CancelOrderAsync; clients call it
    /// as PUT customer/cancel-order.
    /// </summary>
    [HttpPut("cancel-order")]
    public Task<ResponseDto<string>> UpdateOrderStatusAsync(
        [FromBody] CancelOrderDto cancelOrderDto,
        CancellationToken cancellationToken
    ) => _customerService.CancelOrderAsync(cancelOrderDto, cancellationToken);

    /// <summary>
    /// With no route template, this is PUT on the bare customer route. [FromForm] reads the profile
    /// from form fields (urlencoded or multipart), so a JSON body will not bind.
    /// </summary>
    [HttpPut]
    public Task<ResponseDto<UpdateCustomerProfileViewModel>> UpdateCustomer(
        [FromForm] UpdateCustomerProfileDto updateUserProfileDto,
        CancellationToken cancellationToken
    ) => _customerService.UpdateCustomerAsync(updateUserProfileDto, cancellationToken);

    [HttpPut("card")]
    public Task<ResponseDto<string>> UpdatePaymentMethod(
        [FromBody] UpdatePaymentMethodDto paymentMethodDto,
        CancellationToken cancellationToken
    ) => _customerService.UpdatePaymentMethodAsync(paymentMethodDto, cancellationToken);

    /// <summary>
    /// Both review updates take the same UpdateReviewDto and return that type; they differ only in
    /// which service method handles them.
    /// </summary>
    [HttpPut("update-order-review")]
    public Task<ResponseDto<UpdateReviewDto>> UpdateOrderReview(
        [FromBody] UpdateReviewDto review,
        CancellationToken cancellationToken
    ) => _customerService.UpdateOrderReviewAsync(review, cancellationToken);

    [HttpPut("update-rider-review")]
    public Task<ResponseDto<UpdateReviewDto>> UpdateRiderReview(
        [FromBody] UpdateReviewDto review,
        CancellationToken cancellationToken
    ) => _customerService.UpdateRiderReviewAsync(review, cancellationToken);

    [HttpPut("customer-address")]
    public Task<ResponseDto<UpdateAddressDto>> UpdateCustomerAddress(
        [FromBody] UpdateAddressDto addressDto,
        CancellationToken cancellationToken
    ) => _customerService.UpdateCustomerAddressAsync(addressDto, cancellationToken);

    /// <summary>
    /// Also bound from form fields, and returns an ExpandoObject in the same way as Me.
    /// </summary>
    [HttpPut("customer-name")]
    public Task<ResponseDto<ExpandoObject>> UpdateCustomername(
        [FromForm] UpdateCustomerNameDto updateCustomerNameDto,
        CancellationToken cancellationToken
    ) => _customerService.UpdateCustomerNameAsync(updateCustomerNameDto, cancellationToken);

    /// <summary>
    /// AddressId is inferred from the query string, and which address ends up as default is settled
    /// by the service.
    /// </summary>
    [HttpPut("customer-address-mark-default")]
    public Task<ResponseDto<string>> MarkAsDefaultAddress(
        Guid AddressId,
        CancellationToken cancellationToken
    ) => _customerService.MarkAsDefaultAddressAsync(AddressId, cancellationToken);

    /// <summary>
    /// OrderTimeRequestId is another query-string value, passed to the service with nothing else.
    /// </summary>
    [HttpPut("order-time-request-accept")]
    public Task<ResponseDto<string>> OrderTimeRequestAccept(
        Guid OrderTimeRequestId,
        CancellationToken cancellationToken
    ) => _customerService.OrderTimeRequestAcceptAsync(OrderTimeRequestId, cancellationToken);

    /// <summary>
    /// The controller checks no order state itself and passes only OrderId to the service.
    /// </summary>
    [HttpDelete("unpaid-order")]
    public Task<ResponseDto<string>> DeleteUnpaidOrder(
        [FromQuery] Guid OrderId,
        CancellationToken cancellationToken
    ) => _customerService.DeleteUnpaidOrderAsync(OrderId, cancellationToken);

    /// <summary>
    /// Takes the favourite record's own id (FavouriteKitchenId), not the KitchenId that
    /// add-favourite-kitchen accepts; the same split holds for favourite foods.
    /// </summary>
    [HttpDelete("favourite-kitchen")]
    public Task<ResponseDto<string>> DeleteFavouriteKitchen(
        [FromQuery] Guid FavouriteKitchenId,
        CancellationToken cancellationToken
    ) => _customerService.DeleteFavouriteKitchenAsync(FavouriteKitchenId, cancellationToken);

    [HttpDelete("favourite-food")]
    public Task<ResponseDto<string>> DeleteFavouriteFood(
        [FromQuery] Guid FavouriteFoodId,
        CancellationToken cancellationToken
    ) => _customerService.DeleteFavouriteFoodAsync(FavouriteFoodId, cancellationToken);

    [HttpDelete("customer-address")]
    public Task<ResponseDto<string>> DeleteCustomerAddress(
        [FromQuery] Guid AddressId,
        CancellationToken cancellationToken
    ) => _customerService.DeleteCustomerAddressAsync(AddressId, cancellationToken);

    /// <summary>
    /// This DELETE is picked out from the other card routes by its verb, with PaymentMethodId read
    /// from the query string.
    /// </summary>
    [HttpDelete("card")]
    public Task<ResponseDto<string>> DeletePaymentMethod(
        [FromQuery] Guid PaymentMethodId,
        CancellationToken cancellationToken
    ) => _customerService.DeletePaymentMethodAsync(PaymentMethodId, cancellationToken);
}
