/*
 * Declares the asynchronous contract for kitchen operations: profile and settings, orders, deals,
 * promotions, chat, wallet, reviews, riders, and admin actions on kitchens. Every member except
 * SearchRiderAgainJobAsync wraps its result in ResponseDto. Every query that returns
 * Response<List<T>> also takes a PaginationFilter, while methods returning a plain List take none.
 * Only a few admin-style members take a kitchenId, and the remaining kitchen operations receive no
 * kitchen identifier as a parameter. The interface holds no state and imposes no call order.
 */
using Google.Apis.Util;
using Solvono.DataObject.DTOs.User;
using System.Dynamic;
using Solvono.DataObject.DTOs.Banner;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Faq;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Rider;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Deal;
using Solvono.DataObject.DTOs.Stripe;
using Microsoft.AspNetCore.Mvc;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;

namespace Solvono.Business.Abstract;

public interface IKitchenService
{
    /// <summary>
    /// Unlike every other member it returns a bare Task, so callers see only completion or a thrown
    /// exception, and it takes no order or kitchen argument.
    /// </summary>
    Task SearchRiderAgainJobAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The payload is an ExpandoObject, so its members are set at run time rather than fixed by a
    /// view model type; the profile, address and document update methods return the same wrapper.
    /// </summary>
    Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken = default);

    Task<ResponseDto<KitchenZoneDataViewModel>> GetZoneDataAsync(
        CancellationToken cancellationToken = default);

    Task<ResponseDto<DashboardActiveNewOrdersViewModel>> GetDashboardActiveAndNewOrdersAsync(
        CancellationToken cancellationToken = default);

    Task<ResponseDto<KitchenDashboardReviews>> GetKitchenDashboardRatingsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// GetAlOrdersOfStatusAsync returns the same AllOrdersViewModel page type, so a consumer can
    /// render both results with one item type.
    /// </summary>
    Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetDashboardOrdersAsync(DashboardOrdersDto dashboardOrdersDto,
        PaginationFilter filter, CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<AllOrdersViewModel>>>> GetAlOrdersOfStatusAsync(
        OrdersByStatusDto ordersByStatusDto, PaginationFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// The status arrives as a GlobalEnums.OrderStatus value rather than a DTO, and pages hold
    /// DashboardNewOrActiveOrdersViewModel instead of AllOrdersViewModel.
    /// </summary>
    Task<ResponseDto<Response<List<DashboardNewOrActiveOrdersViewModel>>>> GetAllNewOrActiveOrdersAsync(
        GlobalEnums.OrderStatus orderStatus, PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<WalletTransactionViewModel>>>>
        GetWalletHistoryAsync(PaginationFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// CategoryId is a nullable Guid, so null is an accepted argument.
    /// </summary>
    Task<ResponseDto<Response<List<PopularFoodsViewModel>>>> GetTopFoodsAsync(Guid? CategoryId,
      PaginationFilter filter,
      CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<FoodsForDealViewModel>>>> FoodsForDealAsync(string Name,
        PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<KitchenTopPicksViewModel>>>> GetKitchensPopularFoodsAsync(
        GlobalEnums.DateRangeFilter dateRangeFilter,
        PaginationFilter filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Like GetNearByRiders, GetKitchenColumnByUserIdAsync and GetKitchenDDL, this returns a plain
    /// List with no PaginationFilter, so the whole set comes back in one response.
    /// </summary>
    Task<ResponseDto<List<KitchenImagesViewModel>>> GetKitchenImagesAsync(CancellationToken cancellationToken = default);

    Task<ResponseDto<List<NearRidersViewModel>>> GetNearByRiders(KitchenNearRidersDto kitchenNearRidersDto,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<KitchenDashboardViewModel>> GetKitchenDashboardAsync(
        KitchenDashboardFilterDto dashboardFilterDto,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<KitchenReviewViewModel>>>> GetKitchensAllReviewsAsync(PaginationFilter filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// status reuses GlobalEnums.UserStatus, the enum UpdateKitchenStatusAsync writes, while key,
    /// search and sorting are free-form strings whose format the signature does not fix.
    /// </summary>
    Task<ResponseDto<Response<List<KitchenDetailDto>>>> GetAllKitchenAsync(PaginationFilter filter,
        GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<AllDealsViewModel>>>> GetDealsAsync(GlobalEnums.DealStatusType dealStatusType,
        PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<List<GetKitchenColumnDto>>> GetKitchenColumnByUserIdAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages contain IGrouping entries keyed by DateTime rather than flat rows, so a consumer reads
    /// each group's Key and then its members; GetKitchenChatHistoryAsync pages ChattingViewModel
    /// the same way.
    /// </summary>
    Task<ResponseDto<Response<List<IGrouping<DateTime, ChatUsersViewModel>>>>> GetKitchenChatUsersAsync(
    ChatUsersDto chatUsersDto, PaginationFilter filter, CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<IGrouping<DateTime,ChattingViewModel>>>>> GetKitchenChatHistoryAsync(KitchenChatHistoryDto kitchenChatHistoryDto,PaginationFilter filter, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>>PingRidersForDeliveryAsync(KitchenRidersDto ridersDto,CancellationToken cancellationToken= default);

    /// <summary>
    /// kitchenId is required, while startdate and enddate are nullable, so a call may omit either
    /// date by passing null.
    /// </summary>
    Task<ResponseDto<KitchecnDetailsDataById>> GetKitchenData(Guid kitchenId,DateTime? startdate,DateTime? enddate, CancellationToken cancellationToken = default);

    Task<ResponseDto<List<KitchenDDLDto>>> GetKitchenDDL(CancellationToken cancellationToken = default);

    Task<ResponseDto<PromotionViewModel>> GetPromotionByIdAsync(Guid id, CancellationToken cancellationToken = default);
    
    Task<ResponseDto<Response<List<AppPromotionViewModel>>>> GetAllPromotionsAsync(PaginationFilter filter,
        CancellationToken cancellationToken = default);
      
    /// <summary>
    /// Returns a single count in ResponseDto&lt;int&gt; rather than a list.
    /// </summary>
    Task<ResponseDto<int>> GetPendingKitchenCountAsync(CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<KitchenNotificationsViewModel>>>> GetNotificationsAsync(
       NotificationDto notificationDto, PaginationFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// AddDealAsync and UpdateDealAsync both return DealsViewModel, so created and edited deals
    /// come back in the same shape.
    /// </summary>
    Task<ResponseDto<DealsViewModel>> AddDealAsync(AddDealDto dealdto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> AddChatUserAsync(AddChatUserDto addChatUserDto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> AddChatHistoryAsync(KitchenUserChattingDto kitchenUserChattingDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creation returns AddedPromotionViewModel, while UpdatePromotionAsync and
    /// UpdatePromotionStatusAsync return only a string and GetPromotionByIdAsync returns a
    /// PromotionViewModel.
    /// </summary>
    Task<ResponseDto<AddedPromotionViewModel>> AddPromotionAsync(AddAppPromotionDto promotionDto,
        CancellationToken cancellationToken = default);
    
    Task<ResponseDto<string>> CreateOrderTimeRequestAsync(
        CreateOrderTimeRequestDto createOrderTimeRequestDto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The payload is a nullable bool, so a response can carry true, false or null; DineInAsync has
    /// the same shape.
    /// </summary>
    Task<ResponseDto<bool?>> UpdateAvailabilityStatusAsync(bool Status,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<bool?>> DineInAsync(bool Status,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdateOrderStatusAsync(UpdateOrderStatusDto updateOrderStatus,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<UpdateKitchenViewModel>> UpdatekitchenAsync(UpdateKitchenDto updateKitchenDto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes and returns a list of UpdateKitchenTimingsDto, so all timing entries travel in one
    /// call and the same type comes back.
    /// </summary>
    Task<ResponseDto<List<UpdateKitchenTimingsDto>>> UpdateKtchenTimingsAsync(
        List<UpdateKitchenTimingsDto> kitchenTimingDto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdateLocationAsync(LocationDto locationDto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is an UpdateKitchenStatusDto, and status uses the same UserStatus enum that
    /// GetAllKitchenAsync filters on.
    /// </summary>
    Task<ResponseDto<UpdateKitchenStatusDto>> UpdateKitchenStatusAsync(Guid kitchenId,
        GlobalEnums.UserStatus status, CancellationToken cancellationToken = default);

    Task<ResponseDto<List<KitchenColumnDto>>> UpdateKitchenColumnAsync(KitchenColumnDto kitchenColumn,
     CancellationToken cancellationToken = default);

    /// <summary>
    /// ApproveOrRejectKitchenRequestAsync, BlockKitchen and VerifiedOrUnVerified each take a
    /// kitchenId plus the same KitchenRequestDto, so one request body type serves all three admin
    /// actions.
    /// </summary>
    Task<ResponseDto<string>> ApproveOrRejectKitchenRequestAsync(Guid kitchenId,
        KitchenRequestDto dto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> BlockKitchen(Guid kitchenId, KitchenRequestDto dto, 
        CancellationToken cancellationToken = default);
    
    Task<ResponseDto<string>> UpdateDeliveryTypeAsync(GlobalEnums.DeliveryType deliveryType, 
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdateFreeDeliveryAsync(bool FreeDelivery, 
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdateOrderDeliverTypeAsync(OrderDeliverByDto orderDeliverByDto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdateLanguageAsync(string language,
        CancellationToken cancellationToken = default);
    
    Task<ResponseDto<string>> UpdateAddressAsync(string language,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// amount is a decimal, whereas IPaymentService.WithdrawFromSolvonoWalletAsync takes a long
    /// count of cents, so any code passing a value between the two must convert units.
    /// </summary>
    Task<ResponseDto<string>> WalletWithDrawAsync(decimal amount, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdatePromotionAsync(UpdateAppPromotionDto promotionDto,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> UpdatePromotionStatusAsync(UpdateAppPromotionStatsDto updatePromotionDto,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> CancelOrderRiderSearchAsync(Guid OrderId,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<DealsViewModel>> UpdateDealAsync(UpdateDealDto dealdto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// These three update methods are the only members whose CancellationToken has no default, so
    /// every caller must pass one explicitly.
    /// </summary>
    Task<ResponseDto<ExpandoObject>> UpdateKitchenProfileAsync(KitchenProfileUpdateDto kitchenProfileUpdateDto,
        CancellationToken cancellationToken);

    Task<ResponseDto<ExpandoObject>> UpdateKitchenAddressAsync(KitchenLocationUpdateDto kitchenProfileUpdateDto,
        CancellationToken cancellationToken);

    Task<ResponseDto<ExpandoObject>> UpdateKitchenDocumentAsync(KitchenDocumentUpdateDto kitchenDocumentUpdateDto,
        CancellationToken cancellationToken);

    /// <summary>
    /// Deals are deleted by Id alone, while the two chat deletions below take DTOs.
    /// </summary>
    Task<ResponseDto<string>> DeleteDealAsync(Guid Id,
        CancellationToken cancellationToken = default);

        /// <summary>
        /// Chat users and chat messages are deleted through separate calls, each taking its own
        /// DTO.
        /// </summary>
        Task<ResponseDto<string>> DeleteChatUserAsync(DeleteChatUserDto deleteChatUserDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeleteChatMessagesAsync(DeleteChatMessagesDto deleteChatMessagesDto, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> DeletePromotionAsync(Guid id,
         CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike ApproveOrRejectKitchenRequestAsync and BlockKitchen, deletion takes only the
    /// kitchenId with no request body.
    /// </summary>
    Task<ResponseDto<string>> DeleteKitchenByIdAsync(Guid kitchenId, CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> VerifiedOrUnVerified(Guid kitchenId, KitchenRequestDto dto,
        CancellationToken cancellationToken = default);
}
