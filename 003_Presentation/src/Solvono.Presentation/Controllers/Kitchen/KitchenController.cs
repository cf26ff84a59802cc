/*
 * Exposes the kitchen-side HTTP API under the "kitchen" route prefix. Each action binds its inputs
 * from the query string, form fields or JSON body and passes them, with the request's cancellation
 * token, to IKitchenService. The service's ResponseDto comes back unchanged. The controller keeps
 * no state beyond the injected service and does no validation or mapping itself, so any change in
 * behaviour belongs in the service. Paged reads take a PaginationFilter and return a
 * Response<List<T>> nested inside the ResponseDto.
 */
using System.Dynamic;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Deal;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.Kitchen;

/// <summary>
/// The policy covers every action below, so a request that fails it is rejected before any action
/// runs. [ApiController] returns 400 automatically when model binding fails. It also infers binding
/// sources: a complex parameter with no attribute comes from the JSON body, and a simple one (Guid,
/// bool, string, enum) comes from the query string.
/// </summary>
[Authorize(Policy = "KitchenPolicy")]
[Route("kitchen")]
[ApiController]
public class KitchenController : ControllerBase
{
    /// <summary>
    /// This is the only dependency. It is set once by constructor injection and used by every
    /// action on this controller instance.
    /// </summary>
    private readonly IKitchenService _kitchenService;

    public KitchenController(IKitchenService kitchenService)
    {
        _kitchenService = kitchenService;
    }

    /// <summary>
    /// ExpandoObject's properties are decided at runtime by the service, so this signature gives
    /// clients no fixed response schema. The same holds for the profile, address and document
    /// updates further down.
    /// </summary>
    [HttpGet("me")]
     public Task<ResponseDto<ExpandoObject>> Me(CancellationToken cancellationToken)
    {
        return _kitchenService.GetMeAsync(cancellationToken);
    }
    
    [HttpGet("zone-data")]
    public Task<ResponseDto<KitchenZoneDataViewModel>> ZoneData(CancellationToken cancellationToken)
    {
        return _kitchenService.GetZoneDataAsync(cancellationToken);
    }

    [HttpGet("images")]
    public Task<ResponseDto<List<KitchenImagesViewModel>>> GetKitchenImages(CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchenImagesAsync(cancellationToken);
    }

    /// <summary>
    /// The paging values come from query parameters, and the service decides which page of wallet
    /// transactions the returned Response holds.
    /// </summary>
    [HttpGet("wallet-history")]
    public Task<ResponseDto<Response<List<WalletTransactionViewModel>>>> WalletHistory(
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetWalletHistoryAsync(filter, cancellationToken);
    }
    
    /// <summary>
    /// This returns only counts; the matching order rows are fetched separately by the next action.
    /// </summary>
    [HttpGet("dashboard-new-and-active-orders-counts")]
    public Task<ResponseDto<DashboardActiveNewOrdersViewModel>> DashboardActiveAndNewOrders(CancellationToken cancellationToken)
    {
        return _kitchenService.GetDashboardActiveAndNewOrdersAsync(cancellationToken);
    }
    
    /// <summary>
    /// The enum is bound from the query string, and a value that cannot be parsed into OrderStatus
    /// yields an automatic 400 before the service is called.
    /// </summary>
    [HttpGet("dashboard-all-new-or-active-orders")]
    public Task<ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>> GetAllNewOrActiveOrders(
        [FromQuery] GlobalEnums.OrderStatus orderStatus,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetAllNewOrActiveOrdersAsync(orderStatus, filter, cancellationToken);
    }

    /// <summary>
    /// KitchenDashboardFilterDto is a complex type, but [FromQuery] makes its properties bind from
    /// individual query parameters rather than from a body.
    /// </summary>
    [HttpGet("dashboard")]
    public Task<ResponseDto<KitchenDashboardViewModel>> Dashboard(
        [FromQuery] KitchenDashboardFilterDto dashboardFilterDto,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchenDashboardAsync(dashboardFilterDto, cancellationToken);
    }

    /// <summary>
    /// Both DTOs bind from the same query string, so a parameter name shared by the two classes is
    /// applied to each of them.
    /// </summary>
    [HttpGet("dashboard-orders")]
    public Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetDashboardOrders(
        [FromQuery] DashboardOrdersDto dashboardOrdersDto,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetDashboardOrdersAsync(dashboardOrdersDto, filter, cancellationToken);
    }

    [HttpGet("dashboard-ratings")]
    public Task<ResponseDto<KitchenDashboardReviews>> KitchenDashboardRatings(CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchenDashboardRatingsAsync(cancellationToken);
    }

    [HttpGet("kitchen-reviews")]
    public Task<ResponseDto<Response<List<KitchenReviewViewModel>>>> KitchensAllReviews(
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchensAllReviewsAsync(filter, cancellationToken);
    }

    /// <summary>
    /// The action name says GetOrders but the service method is GetAlOrdersOfStatusAsync; the
    /// status selection lives inside OrdersByStatusDto.
    /// </summary>
    [HttpGet("orders")]
    public Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetOrders(
        [FromQuery] OrdersByStatusDto ordersByStatusDto,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetAlOrdersOfStatusAsync(ordersByStatusDto, filter, cancellationToken);
    }

    /// <summary>
    /// CategoryId has no attribute but is inferred from the query as a simple type. When it is
    /// omitted the service receives null. The call goes to GetTopFoodsAsync even though the action
    /// is named AllFoods.
    /// </summary>
    [HttpGet("foods")]
    public Task<ResponseDto<Response<List<PopularFoodsViewModel>>>> AllFoods(Guid? CategoryId, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
    {
        return _kitchenService.GetTopFoodsAsync(CategoryId, filter, cancellationToken);
    }
    
    /// <summary>
    /// Name is an optional query value; omitting it passes null to FoodsForDealAsync.
    /// </summary>
    [HttpGet("deal-foods")]
    public Task<ResponseDto<Response<List<FoodsForDealViewModel>>>> FoodsForDeal(string? Name, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
    {
        return _kitchenService.FoodsForDealAsync(Name, filter, cancellationToken);
    }
    

    /// <summary>
    /// The enum selects the period used to rank popular foods. It binds from the query the same way
    /// as the order status above.
    /// </summary>
    [HttpGet("popular-food-items")]
    public Task<ResponseDto<Response<List<KitchenTopPicksViewModel>>>> PopularFoodItems(
        [FromQuery] GlobalEnums.DateRangeFilter dateRangeFilter,
        [FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchensPopularFoodsAsync(dateRangeFilter, filter, cancellationToken);
    }

    /// <summary>
    /// The service method has no Async suffix but still returns a Task, which the framework awaits
    /// like the others.
    /// </summary>
    [HttpGet("nearby-riders")]
    public Task<ResponseDto<List<NearRidersViewModel>>> NearByRiders([FromQuery] KitchenNearRidersDto kitchenNearRidersDto,CancellationToken cancellationToken)
    {
        return _kitchenService.GetNearByRiders(kitchenNearRidersDto, cancellationToken);
    }
    
    /// <summary>
    /// The deal status enum and the paging values both come from the query string.
    /// </summary>
    [HttpGet("all-deals")]
    public Task<ResponseDto<Response<List<AllDealsViewModel>>>> Deals([FromQuery] GlobalEnums.DealStatusType dealStatusType, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
    {
        return _kitchenService.GetDealsAsync(dealStatusType, filter, cancellationToken);
    }

    /// <summary>
    /// Each page item is a grouping keyed by DateTime, built by the service; the controller passes
    /// the groupings through without regrouping.
    /// </summary>
    [HttpGet("kitchen-chat-users")]
    public Task<ResponseDto<Response<List<IGrouping<DateTime,ChatUsersViewModel>>>>> KitchenChatUsers([FromQuery] ChatUsersDto chatUsersDto, [FromQuery]PaginationFilter filter,CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchenChatUsersAsync(chatUsersDto, filter,cancellationToken);
    }
    
    /// <summary>
    /// This works like the chat-users listing, with each page of messages grouped under a DateTime
    /// key.
    /// </summary>
    [HttpGet("kitchen-chat-history")]
    public Task<ResponseDto<Response<List<IGrouping<DateTime,ChattingViewModel>>>>> KitchenChatHistory([FromQuery] KitchenChatHistoryDto kitchenChatHistoryDto, [FromQuery]PaginationFilter filter,CancellationToken cancellationToken)
    {
        return _kitchenService.GetKitchenChatHistoryAsync(kitchenChatHistoryDto, filter,cancellationToken);
    }
    
    /// <summary>
    /// The rider selection arrives as a JSON body; the string result is whatever message the
    /// service reports.
    /// </summary>
    [HttpPost("ping-riders-for-delivery")]
    public Task<ResponseDto<string>> PingRidersForDelivery([FromBody] KitchenRidersDto ridersDto, CancellationToken cancellationToken)
    {
        return _kitchenService.PingRidersForDeliveryAsync(ridersDto, cancellationToken);
    }

    /// <summary>
    /// This is the only action that awaits instead of returning the service task directly; the
    /// client receives the same ResponseDto either way.
    /// </summary>
    [HttpGet("promotion-by-id")]  
    public async Task<ResponseDto<PromotionViewModel>> PromotionById([FromQuery]Guid Id,CancellationToken cancellationToken)
    {
        var result = await _kitchenService.GetPromotionByIdAsync(Id, cancellationToken);
        return result;
    }
    
    [HttpGet("promotions")]
    public Task<ResponseDto<Response<List<AppPromotionViewModel>>>> AllPromotions([FromQuery] PaginationFilter filter,CancellationToken cancellationToken)
    {
        return _kitchenService.GetAllPromotionsAsync(filter,cancellationToken);
    }

    /// <summary>
    /// The route template is matched literally as "notificatons", so clients must request that
    /// exact path.
    /// </summary>
    [HttpGet("notificatons")]
    public Task<ResponseDto<Response<List<KitchenNotificationsViewModel>>>> NotificationsAsync( [FromQuery] NotificationDto notificationDto, [FromQuery] PaginationFilter filter,CancellationToken cancellationToken)
    {
        return _kitchenService.GetNotificationsAsync(notificationDto, filter, cancellationToken);
    }
    
    /// <summary>
    /// [FromForm] binds from form fields, url-encoded or multipart, so a JSON body sent here is not
    /// read into AddDealDto.
    /// </summary>
    [HttpPost("add-deal")]
    public Task<ResponseDto<DealsViewModel>> AddDeal([FromForm] AddDealDto deal , CancellationToken cancellationToken)
    {
        return _kitchenService.AddDealAsync(deal, cancellationToken);
    }

    /// <summary>
    /// With no attribute, AddChatUserDto is inferred as a JSON body parameter.
    /// </summary>
    [HttpPost("add-chat-user")] 
    public Task<ResponseDto<string>> AddChatUser(AddChatUserDto addChatUserDto, CancellationToken cancellationToken)
    {
        return _kitchenService.AddChatUserAsync(addChatUserDto, cancellationToken);
    }
    
    /// <summary>
    /// KitchenUserChattingDto is likewise bound from the JSON body.
    /// </summary>
    [HttpPost("add-chat-history")] 
    public Task<ResponseDto<string>> AddChatHistory(KitchenUserChattingDto kitchenUserChattingDto, CancellationToken cancellationToken)
    {
        return _kitchenService.AddChatHistoryAsync(kitchenUserChattingDto, cancellationToken);
    }

    [HttpPost("add-promotion")]
    public Task<ResponseDto<AddedPromotionViewModel>> AddPromotion([FromBody] AddAppPromotionDto promotionDto,CancellationToken cancellationToken)
    {
        return _kitchenService.AddPromotionAsync(promotionDto, cancellationToken);
    }
    
    [HttpPost("create-order-time-request")]
    public Task<ResponseDto<string>> CreateOrderTimeRequest([FromBody] CreateOrderTimeRequestDto createOrderTimeRequestDto, CancellationToken cancellationToken)
    {
        return _kitchenService.CreateOrderTimeRequestAsync(createOrderTimeRequestDto, cancellationToken);
    }






    /// <summary>
    /// The order status update is read from form fields, not JSON, unlike most other PUT actions
    /// here.
    /// </summary>
    [HttpPut("update-order-status")]
    public Task<ResponseDto<string>> UpdateOrderStatus([FromForm] UpdateOrderStatusDto updateOrderStatus,
        CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateOrderStatusAsync(updateOrderStatus, cancellationToken);
    }

    /// <summary>
    /// Status is a required-shaped bool taken from the query as "true" or "false". The nullable
    /// bool echoed back comes from the service.
    /// </summary>
    [HttpPut("availability-status")]
    public Task<ResponseDto<bool?>> AvailabilityStatus([FromQuery] bool Status, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateAvailabilityStatusAsync(Status, cancellationToken);
    }

    /// <summary>
    /// This follows the same pattern as availability-status, with the flag routed to DineInAsync
    /// instead.
    /// </summary>
    [HttpPut("dine-in")]
    public Task<ResponseDto<bool?>> DineIn([FromQuery] bool Status, CancellationToken cancellationToken)
    {
        return _kitchenService.DineInAsync(Status, cancellationToken);
    }

    /// <summary>
    /// The empty template maps this to PUT /kitchen itself. Input is form-bound like the other
    /// profile-style updates.
    /// </summary>
    [HttpPut]
    public Task<ResponseDto<UpdateKitchenViewModel>> Updatekitchen([FromForm] UpdateKitchenDto updateKitchenDto,
        CancellationToken cancellationToken)
    {
        return _kitchenService.UpdatekitchenAsync(updateKitchenDto, cancellationToken);
    }

    /// <summary>
    /// The list is bound from a JSON array in the body. An empty array is passed to the service as
    /// an empty list.
    /// </summary>
    [HttpPut("update-kitchen-timings")]
    public Task<ResponseDto<List<UpdateKitchenTimingsDto>>> UpdatektchenTimings(
        List<UpdateKitchenTimingsDto> kitchenTimingsDto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateKtchenTimingsAsync(kitchenTimingsDto, cancellationToken);
    }

    [HttpPut("update-kitchen-profile")]
    public Task<ResponseDto<ExpandoObject>> Updatektchenprofile(
        [FromForm] KitchenProfileUpdateDto kitchenProfileUpdateDto,
        CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateKitchenProfileAsync(kitchenProfileUpdateDto, cancellationToken);
    }

    /// <summary>
    /// Unlike the profile and document updates, the address DTO has no attribute and is therefore
    /// read from a JSON body.
    /// </summary>
    [HttpPut("update-kitchen-addresses")]
    public Task<ResponseDto<ExpandoObject>> UpdatektchenAddresses(
        KitchenLocationUpdateDto kitchenLocationUpdateDto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateKitchenAddressAsync(kitchenLocationUpdateDto, cancellationToken);
    }

    [HttpPut("update-kitchen-documents")]
    public Task<ResponseDto<ExpandoObject>> UpdatektchenDocumentss(
        [FromForm] KitchenDocumentUpdateDto kitchenDocumentUpdateDto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateKitchenDocumentAsync(kitchenDocumentUpdateDto, cancellationToken);
    }

    /// <summary>
    /// language is a simple string, so it is inferred from the query string rather than the body.
    /// </summary>
    [HttpPut("update-language")]
    public Task<ResponseDto<string>> UpdateLanguage(string language, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateLanguageAsync(language, cancellationToken);
    }

   
    /// <summary>
    /// The delivery type enum is inferred from the query string.
    /// </summary>
    [HttpPut("update-delivery-type")]
    public Task<ResponseDto<string>> UpdateDeliveryType(GlobalEnums.DeliveryType deliveryType, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateDeliveryTypeAsync(deliveryType, cancellationToken);
    }

    /// <summary>
    /// The route is "item-delivery" while the action and service names refer to free delivery.
    /// FreeDelivery is a bool taken from the query.
    /// </summary>
    [HttpPut("item-delivery")] 
    public Task<ResponseDto<string>> UpdateFreeDeliveryAsync( bool FreeDelivery,CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateFreeDeliveryAsync(FreeDelivery, cancellationToken);
    }
    
    /// <summary>
    /// OrderDeliverByDto is a complex type and is bound from the JSON body.
    /// </summary>
    [HttpPut("order-delivery-type")]
    public Task<ResponseDto<string>> UpdateOrderDeliverTypeAsync(OrderDeliverByDto orderDeliverByDto,  CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateOrderDeliverTypeAsync(orderDeliverByDto, cancellationToken);
    }
    
    /// <summary>
    /// LocationDto is read from the JSON body, while update-address below takes a plain query
    /// string.
    /// </summary>
    [HttpPut("update-location")]
    public Task<ResponseDto<string>> UpdateLocation(LocationDto locationDto,CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateLocationAsync(locationDto, cancellationToken);
    }
    
    [HttpPut("update-address")]
    public Task<ResponseDto<string>> UpdateAddress(string address,CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateAddressAsync(address, cancellationToken);
    }
    
    /// <summary>
    /// The full promotion update and the status-only update are separate routes with separate DTOs,
    /// both read from JSON bodies.
    /// </summary>
    [HttpPut("update-promotion")] 
    public Task<ResponseDto<string>> UpdatePromotion([FromBody] UpdateAppPromotionDto promotionDto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdatePromotionAsync(promotionDto, cancellationToken);
    }
    
    [HttpPut("update-promotion-status")]
    public Task<ResponseDto<string>> UpdatePromotionStatus([FromBody] UpdateAppPromotionStatsDto updatePromotionDto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdatePromotionStatusAsync(updatePromotionDto, cancellationToken);
    }

    /// <summary>
    /// The deal update is form-bound, matching add-deal.
    /// </summary>
    [HttpPut("update-deal")]
    public Task<ResponseDto<DealsViewModel>> UpdateDeal([FromForm] UpdateDealDto dealdto, CancellationToken cancellationToken)
    {
        return _kitchenService.UpdateDealAsync(dealdto, cancellationToken);
    }




    /// <summary>
    /// The order to stop searching riders for is identified by a query value, not a body.
    /// </summary>
    [HttpDelete("cancel-order-riders-search")]
    public Task<ResponseDto<string>> CancelOrderRiderSearch([FromQuery]Guid OrderId,CancellationToken cancellationToken)
    {
        return _kitchenService.CancelOrderRiderSearchAsync(OrderId, cancellationToken);
    }
    
    /// <summary>
    /// Id has no attribute and, being a Guid, is inferred from the query string.
    /// </summary>
    [HttpDelete("delete-deal")] 
    public Task<ResponseDto<string>> DeleteDeal(Guid Id, CancellationToken cancellationToken)
    {
        return _kitchenService.DeleteDealAsync(Id, cancellationToken);
    }
    
    /// <summary>
    /// Because DeleteChatUserDto is a complex type with no attribute, it is inferred as [FromBody],
    /// so clients must send a JSON body with this DELETE request.
    /// </summary>
    [HttpDelete("delete-chat-user")] 
    public Task<ResponseDto<string>> DeleteChatUser(DeleteChatUserDto deleteChatUserDto, CancellationToken cancellationToken)
    {
        return _kitchenService.DeleteChatUserAsync(deleteChatUserDto, cancellationToken);
    }
    
    /// <summary>
    /// Like delete-chat-user, this DELETE expects a JSON body carrying DeleteChatMessagesDto.
    /// </summary>
    [HttpDelete("delete-chat-messages")] 
    public Task<ResponseDto<string>> DeleteChatMessages(DeleteChatMessagesDto deleteChatMessagesDto, CancellationToken cancellationToken)
    {
        return _kitchenService.DeleteChatMessagesAsync(deleteChatMessagesDto, cancellationToken);
    }

    /// <summary>
    /// Here id is explicitly bound from the query string, unlike the body-bound chat deletes above.
    /// </summary>
    [HttpDelete("delete-promotion")]  
    public Task<ResponseDto<string>> DeletePromotion([FromQuery]Guid id,CancellationToken cancellationToken)
    {
        return _kitchenService.DeletePromotionAsync(id, cancellationToken);
    }
    
}
