/*
 * Declares the business-layer contract for customer operations, grouped into regions by HTTP verb:
 * reads, creates, updates, deletes and a column-settings pair. Every member is asynchronous and
 * returns its payload wrapped in ResponseDto. List queries also take a PaginationFilter and nest
 * the page inside a Response<List<T>>, so callers unwrap two layers to reach the items.
 * GetMeAsync, the favourites queries and the address query take no customer identifier, so their
 * arguments do not say whose data comes back. The interface holds no state and requires no call
 * order.
 */
using System.Dynamic;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.SuperAdmin.Customer;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Abstract;
/// <summary>
/// Most members default their CancellationToken so callers may leave it out.
/// UpdateCustomerStatusAsync, BlockCustomer, ReadNotificationAsync, UpdateCustomerNameAsync and
/// UpdateCustomerColumnAsync have no default, so every caller of those five must pass a token
/// explicitly.
/// </summary>
public interface ICustomerService
{
    #region Get Api's

    /// <summary>
    /// The payload is an ExpandoObject, so its properties are set at run time. The compiler cannot
    /// check which fields a caller reads, and renaming a property in an implementation breaks
    /// consumers silently.
    /// </summary>
    Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This member returns a bare ExpandoObject, not one wrapped in ResponseDto. Callers get no
    /// ResponseDto envelope here and handle the dynamic object directly.
    /// </summary>
    Task<ExpandoObject> GetDateOrderGraphAsync(GlobalEnums.TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The order list is filtered by one OrderStatus value and paged by the filter. Changing the
    /// enum changes which statuses a caller can request.
    /// </summary>
    Task<ResponseDto<Response<List<CustomerOrderViewModel>>>> GetCustomerOrdersAsync(GlobalEnums.OrderStatus status, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This also takes an OrderStatus, but its items use the kitchen-oriented order view model
    /// rather than CustomerOrderViewModel.
    /// </summary>
    Task<ResponseDto<Response<List<CustomerOrderKitchenViewModel>>>> GetCustomerCompletedCancelledOrdersAsync(GlobalEnums.OrderStatus status, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The location arrives as one string, LongitudeLatitude. The signature fixes no format or
    /// separator, so every caller must match whatever the implementation parses.
    /// </summary>
    Task<ResponseDto<Response<List<DataObject.DTOs.Kitchen.KitchenWithOrderCountDto>>>> GetAllKitchensForCustomerAsync(string LongitudeLatitude, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<CustomerKitchenViewModel>> GetKitchenDetailsAsync(PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto,CancellationToken cancellationToken = default(CancellationToken));
    
    Task<ResponseDto<Response<List<DataObject.DTOs.Category.CategoriesViewModel>>>> GetTopCuisinesAsync(PaginationFilter filter ,CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// CategoryId is nullable, so the category filter may be omitted. What a null means is decided
    /// by the implementation.
    /// </summary>
    Task<ResponseDto<Response<List<DataObject.DTOs.Food.PopularFoodsViewModel>>>> GetTopFoodsAsync(Guid? CategoryId,PaginationFilter filter,CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This takes the same nullable-category-plus-paging shape as GetTopFoodsAsync but returns the
    /// free-delivery view model.
    /// </summary>
    Task<ResponseDto<Response<List<DataObject.DTOs.Food.FreeDeliveryFoodsViewModel>>>> GetFreeDeliveryFoodsAsync(Guid? CategoryId,PaginationFilter filter,CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This takes only a PaginationFilter, so any search criteria must travel inside that filter.
    /// </summary>
    Task<ResponseDto<Response<List<DataObject.DTOs.Food.PopularFoodsViewModel>>>> GetTopPicksFoodsBySearchAsync(PaginationFilter filter,CancellationToken cancellationToken = default(CancellationToken)); 
    Task<ResponseDto<FavouriteKitchensFoodsViewModel>> GetFavouriteKitchensFoodsAsync(CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<FavouriteKitchensViewModel>>>> GetFavouriteKitchensAsync(PaginationFilter paginationFilter,CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<FavouriteFoodsViewModel>>>> GetFavouriteFoodsAsync(PaginationFilter paginationFilter,CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<AddressVeiwModel>>>> GetCustomerAddressAsync(PaginationFilter paginationFilter,CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<DataObject.DTOs.PaymentMethod.PaymentMethodViewModel>>>> GetPaymentMethodsAsync(PaginationFilter filter ,CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The admin listing combines a UserStatus with three free strings: key, search and sorting.
    /// Their allowed values are not typed, so an unrecognised sorting or key string is the
    /// implementation's to handle.
    /// </summary>
    Task<ResponseDto<Response<List<CustomerViewModel>>>> GetAllCustomersAsync(PaginationFilter filter, GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Both dates are nullable, so a customer can be requested with neither, one or both bounds of
    /// the date range.
    /// </summary>
    Task<ResponseDto<CustomerGetByIdViewModel>> GetCustomerAsync(Guid customerId,DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<DataObject.DTOs.Notifcation.NotificationViewModel>>>> GetNotificationsAsync(DataObject.DTOs.Notifcation.NotificationDto notificationDto, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This is scoped by a single kitchen Guid plus paging.
    /// </summary>
    Task<ResponseDto<Response<List<CustomerPromotionViewModel>>>> GetPromotionsAsync(Guid KithcenId, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto.PromoDetailsViewModel>> GetPromoDetailsAsync(PromoDto promoDto, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The charge comes back as a decimal inside ResponseDto, with no currency or breakdown in the
    /// type.
    /// </summary>
    Task<ResponseDto<decimal>> GetDeliveryChargesAsync(DeliveryChargesDto deliveryChargesDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<CustomerSideKitchenReviewsViewModel>>>> GetKitchenReviewsAsync(Guid KitchenId,PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<CustomerPendingOrderReviewViewModel>>>> GetPendingReviewsToOrdersAsync(PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// GetPendingReviewsToRdersAsync is the rider-review counterpart of
    /// GetPendingReviewsToOrdersAsync and pages the same way.
    /// </summary>
    Task<ResponseDto<Response<List<CustomerRiderReviewViewModel>>>> GetPendingReviewsToRdersAsync(PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// This takes just the past order's Guid and returns a ReOrderViewModel rather than placing a
    /// new order.
    /// </summary>
    Task<ResponseDto<ReOrderViewModel>> GetOrderAgainDetailsAsync(Guid OrderId,CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Response<List<DataObject.DTOs.Kitchen.CustomerSideDealsViewModel>>>> KitchenDealsAsync(Guid KitchenId, PaginationFilter filter, CancellationToken cancellationToken = default(CancellationToken));
    #endregion

    #region Post Api's
    Task<ResponseDto<string>> InviteFriendAsync(InviteFriendDto inviteFriendDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> AddFavouriteKitchenAsync(Guid KitchenId, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The favourite food is identified by one Guid argument only.
    /// </summary>
    Task<ResponseDto<string>> AddFavouriteFoodAsync(Guid KitchenId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<UpdateCustomerProfileViewModel>> UpdateCustomerAsync(UpdateCustomerProfileDto updateUserProfileDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> AddCustomerAddressAsync(AddressDto addressDto, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Both order-placing members return a Stripe payment-sheet model instead of a string
    /// acknowledgement. The caller receives payment data as the result of creating the order.
    /// </summary>
    Task<ResponseDto<Solvono.DataObject.DTOs.Stripe.PaymentSheetViewModel>> OrderdealAsync(OrderDeaDto orderDeaDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Solvono.DataObject.DTOs.Stripe.PaymentSheetViewModel>> CreateOrderAsync(CreateOrder createOrder, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Adding a payment method echoes back a PaymentMethodViewModel, whereas
    /// UpdatePaymentMethodAsync returns only a string.
    /// </summary>
    Task<ResponseDto<DataObject.DTOs.PaymentMethod.PaymentMethodViewModel>> AddPaymentMethodAsync(DataObject.DTOs.PaymentMethod.PaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> AddOrderReviewAsync(CustomerOrderReviewDto review, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> AddRiderReviewAsync(CustomerRiderReviewDto review, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> AddComplaintAsync(ComplaintDto complaintDto, CancellationToken cancellationToken = default(CancellationToken));
    #endregion
    #region PUT api's
    /// <summary>
    /// The cancellation details travel in CancelOrderDto, and only a string result comes back.
    /// </summary>
    Task<ResponseDto<string>> CancelOrderAsync(CancelOrderDto cancelOrderDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> UpdatePaymentMethodAsync(DataObject.DTOs.PaymentMethod.UpdatePaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Both status changes return an UpdateCustomerStatusDto. This one sets a UserStatus directly,
    /// while BlockCustomer carries its details in BlockCustomerDto.
    /// </summary>
    Task<ResponseDto<DataObject.DTOs.SuperAdmin.Customer.UpdateCustomerStatusDto>> UpdateCustomerStatusAsync(Guid customerId, GlobalEnums.UserStatus status,CancellationToken cancellationToken);
    Task<ResponseDto<Solvono.DataObject.DTOs.SuperAdmin.Customer.UpdateCustomerStatusDto>> BlockCustomer( Guid customerId,BlockCustomerDto dto, CancellationToken cancellationToken);
    /// <summary>
    /// This takes the Guid of a single notification record, not a customer.
    /// </summary>
    Task<ResponseDto<string>> ReadNotificationAsync(Guid CustomerNotificatoinId, CancellationToken cancellationToken);
    Task<ResponseDto<DataObject.DTOs.Customer.UpdateAddressDto>> UpdateCustomerAddressAsync(DataObject.DTOs.Customer.UpdateAddressDto addressDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> MarkAsDefaultAddressAsync(Guid AddressId, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Accepting is keyed by the order-time-request Guid alone. No order or customer identifier is
    /// passed.
    /// </summary>
    Task<ResponseDto<string>> OrderTimeRequestAcceptAsync(Guid OrderTimeRequestId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<UpdateReviewDto>> UpdateOrderReviewAsync(UpdateReviewDto review, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<UpdateReviewDto>> UpdateRiderReviewAsync(UpdateReviewDto review, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Like GetMeAsync, the result is a run-time-shaped ExpandoObject.
    /// </summary>
    Task<ResponseDto<ExpandoObject>> UpdateCustomerNameAsync(UpdateCustomerNameDto updateCustomerNameDto, CancellationToken cancellationToken);
    #endregion
    #region Delete Api's
    /// <summary>
    /// DeleteUnpaidOrderAsync takes only the order Guid. The implementation decides whether the
    /// order is actually unpaid.
    /// </summary>
    Task<ResponseDto<string>> DeleteUnpaidOrderAsync(Guid OrderId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteFavouriteKitchenAsync(Guid FavouriteKitchenId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteFavouriteFoodAsync(Guid FavouriteFoodId, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The address to remove is given by one Guid argument.
    /// </summary>
    Task<ResponseDto<string>> DeleteCustomerAddressAsync(Guid CustomerId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeletePaymentMethodAsync(Guid PaymentMethodId, CancellationToken cancellationToken = default(CancellationToken));
    #endregion
    #region Columns
    /// <summary>
    /// No user identifier is passed, so the customer whose column settings are read is not chosen
    /// by the arguments.
    /// </summary>
    Task<ResponseDto<GetCustomerColumnDto>> GetCustomerColumnByUserIdAsync(CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// The update sends and returns a CustomerColumnDto, while the read returns a
    /// GetCustomerColumnDto.
    /// </summary>
    Task<ResponseDto<CustomerColumnDto>> UpdateCustomerColumnAsync(CustomerColumnDto CustomerColumn,CancellationToken cancellationToken);
    #endregion
}
