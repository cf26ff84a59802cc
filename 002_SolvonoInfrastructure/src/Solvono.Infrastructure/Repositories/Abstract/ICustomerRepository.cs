/*
 * Declares the customer-side data-access contract on top of the generic repository for the
 * Customer entity, covering orders, addresses, favourites, notifications, reviews, promotions,
 * deals and reporting figures. Most reads return an entity, a view model or a bool, with a
 * nullable result where nothing may match. Paged list queries share one shape: an expression
 * filter, an ordering function and a PaginationFilter, returning the page as a list paired with an
 * int. Writes are split between awaitable Add/Delete methods and plain void Update methods. A few
 * methods chain by type, such as the re-order lookups.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Abstract;

/// <summary>
/// Extends the generic repository, so the members below come on top of whatever
/// IGenericRepository&lt;Customer&gt; already provides for the Customer entity.
/// </summary>
public interface ICustomerRepository : IGenericRepository<Customer>
{
    /// <summary>
    /// Returns an ExpandoObject, so the result's members are decided by the implementation at run
    /// time; callers read them through dynamic or through its IDictionary&lt;string, object?&gt;
    /// view.
    /// </summary>
    Task<ExpandoObject> GetDateOrderGraphAsync(Guid customerId, GlobalEnums.TimePeriodFilter timePeriodFilter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The parameter is a kitchen id; a null result means the implementation found nothing to
    /// return for it.
    /// </summary>
    Task<OrderKitchenCoordsAndChargesViewModel?> GetKitchenCoordinatesWithChargesAsync(Guid KitchenId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Coordinates come back as a single string rather than numeric fields, so callers must parse
    /// it in whatever format the implementation writes.
    /// </summary>
    Task<string?> GetCustomerAddressCoordinatesAsync(Guid CustomerAddressId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by UserId, not CustomerId; use GetCustomerIdByUserIdAsync when the other id is needed.
    /// </summary>
    Task<CustomerMeViewModel?> GetCustomerMeAsync(Guid UserId, CancellationToken cancellationToken = default);

    Task<CustomerMeAddressVeiwModel?> GetCustomerDefaultAddressAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike most methods here, asNoTracking has no default, so every caller must choose it
    /// explicitly.
    /// </summary>
    Task<CustomerAddress?> GetDefaultAddressAsync(Guid CustomerId, bool asNoTracking,
        CancellationToken cancellationToken = default);

    Task<Order?> GetOrderAsync(Guid OrderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// queryFilter is an expression tree, so a LINQ provider can translate it, while orderBy is a
    /// delegate applied to the IQueryable to add ordering; validFilter selects the page and the int
    /// is returned alongside the list.
    /// </summary>
    Task<(List<CustomerOrderViewModel>, int)> GetCustomerOrdersAsync(Expression<Func<Order, bool>> queryFilter,
        Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
        PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<(List<CustomerOrderKitchenViewModel>, int)> GetCustomerCompletedCancelledOrdersAsync(
        Expression<Func<Order, bool>> queryFilter,
        Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
        PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Besides the usual filter, order and page arguments, this one also takes a PublicCustomerDto
    /// describing the caller.
    /// </summary>
    Task<(List<KitchenWithOrderCountDto>, int)> GetTopKitchensAsync(PublicCustomerDto publicCustomerDto,
        Expression<Func<Kitchen, bool>> queryFilter,
        Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderBy,
        PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<CustomerKitchenViewModel?> GetKitchenDetailsAsync(Guid CustomerId, PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// CustomerId is nullable here, so the query can be called with no customer at all.
    /// </summary>
    Task<(List<PopularFoodsViewModel>, int)> GetTopFoodsAsync(Guid? CustomerId, Expression<Func<FoodItem, bool>> queryFilter,
        Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter,
        bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other paged queries, it takes only the customer and the page, with no filter,
    /// ordering or tracking flag from the caller.
    /// </summary>
    Task<(List<PopularFoodsViewModel>, int)> GetTopPicksFoodsBySearchAsync(Guid? CustomerId, PaginationFilter validFilter,
      CancellationToken cancellationToken = default);

    Task<(List<FreeDeliveryFoodsViewModel>, int)> GetFreeDeliveryFoodsAsync(Guid? CustomerId, Expression<Func<FoodItem, bool>> queryFilter,
        Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter,
        bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the Customer entity looked up by UserId; asNoTracking defaults to true.
    /// </summary>
    Task<Customer?> GetCustomerAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<CustomerAddress?> GetCustomerAddressAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no customer id is available for the given user id, so callers must check
    /// before use.
    /// </summary>
    Task<Guid?> GetCustomerIdByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Declared on the customer contract but returns a rider id for a user id, null when there is
    /// none.
    /// </summary>
    Task<Guid?> GetRiderIdByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default);


    Task<bool> GetVerifyCustomerAddressAsync(Guid CustomerAddressId, CancellationToken cancellationToken = default);

    Task<bool> GetIsKitchenFavouriteAsync(Guid CustomerId, Guid KitchenId, CancellationToken cancellationToken = default);

    Task<bool> GetIsFoodFavouriteAsync(Guid CustomerId, Guid FoodId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The address is matched by customer plus a combined longitude/latitude string, so the string
    /// must be in the same format the addresses are stored in.
    /// </summary>
    Task<bool> GetCustomerAddressExistsAsync(Guid CustomerId, string LongitudeLatitude, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both dates are nullable, so either end of the range may be left open; the result is a
    /// runtime-shaped ExpandoObject like the date graph.
    /// </summary>
    Task<ExpandoObject> GetCustomerSpendingByIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default);

    Task<bool> GetCustomerHasAddressesAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    Task RemoveIsDefaultFromPreviousAddressesAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no filter and returns an array of kitchen ids, or null.
    /// </summary>
    Task<Guid[]?> GetKitchensContainsFoodsAsync(CancellationToken cancellationToken = default);

    Task<(List<AddressVeiwModel>, int)> GetCustomerAddressesWithCountAsync(Expression<Func<CustomerAddress, bool>> queryFilter,
       Func<IQueryable<CustomerAddress>, IOrderedQueryable<CustomerAddress>> orderBy,
       PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);


    Task<FavouriteKitchensFoodsViewModel?> GetFavouriteKitchensFoodsAsync(Guid UserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other paged queries, orderBy is an already ordered IOrderedQueryable rather than
    /// a function, so the caller builds the ordered query itself and queryFilter is applied
    /// alongside it.
    /// </summary>
    Task<(List<FavouriteKitchensViewModel>, int)> GetFavouriteKitchenAsync(
     Expression<Func<FavouriteKitchen, bool>> queryFilter,
     IOrderedQueryable<FavouriteKitchen> orderBy,
     PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Same shape as the favourite-kitchen query: the caller passes an already ordered
    /// IOrderedQueryable instead of an ordering function.
    /// </summary>
    Task<(List<FavouriteFoodsViewModel>, int)> GetFavouriteFoodAsync(
    Expression<Func<FavouriteFood, bool>> queryFilter,
    IOrderedQueryable<FavouriteFood> orderBy,
    PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Has no Async suffix but still returns Task&lt;bool&gt;, so it must be awaited like the rest.
    /// </summary>
    Task<bool> GetAddressHasOrders(Guid AddressId, CancellationToken cancellationToken = default);

    Task<(List<CustomerViewModel>, int)> GetAllCustomersWithCountAsync(Expression<Func<Customer, bool>> queryFilter,
       Func<IQueryable<Customer>, IOrderedQueryable<Customer>> orderBy,
       PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);


    Task<(List<NotificationViewModel>, int)> GetNotificationsAsync(Expression<Func<AppCustomerNotification, bool>> queryFilter,
     Func<IQueryable<AppCustomerNotification>, IOrderedQueryable<AppCustomerNotification>> orderBy,
     PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overloads the entity-returning GetCustomerAsync: passing a CancellationToken as the second
    /// argument selects this view-model version, passing a bool selects the other, and this one's
    /// parameter is a customer id rather than a user id.
    /// </summary>
    Task<CustomerViewModel?> GetCustomerAsync(Guid customerId, CancellationToken cancellationToken = default);

    Task<Customer?> GetCustomerWithUserAsync(Guid customerId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// A variant price needs all three ids together: kitchen, food and size variant.
    /// </summary>
    Task<VariantDetailsViewModel?> GetVariantPriceAsync(Guid KitchenId, Guid FoodId, Guid SizeVariantId, CancellationToken cancellationToken = default);

    Task<CreateOrderFoodItemSectionViewModel?> GetFoodSectionWithOptionAsync(Guid FoodSectionOptionId, CancellationToken cancellationToken = default);

    Task<KitchenZoneDataViewModel?> GetKitchenServiceFeesAsync(Guid KitchenId, CancellationToken cancellationToken = default);

    Task<KitchenDeliveryTypeWithServiceFeeViewModel?> GetKitchensDeliveryTypeWithServiceFeeAsync(Guid KitchenId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up a promotion by id; the string overload further down looks one up by promo code and
    /// returns a different view model.
    /// </summary>
    Task<OrderPromoViewModel?> GetPromoAsync(Guid PromoId, CancellationToken cancellationToken = default);

    Task<NotififyUsersViewModel?> GetKitchenNotifyDetailsAsync(Guid KitchenId, CancellationToken cancellationToken = default);

    Task<NotififyUsersViewModel?> GetCustomerNotifyDetailsAsync(Guid UserId, CancellationToken cancellationToken = default);

    Task<AppCustomerNotification?> GetNotificationAsync(Guid NotificationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no arguments and returns the previous transaction invoice id as a string, or null when
    /// there is none to return.
    /// </summary>
    Task<string?> GetPreviousTransactionIncoiveId(CancellationToken cancellationToken = default);

    /// <summary>
    /// Same as the transaction variant but for order invoice ids.
    /// </summary>
    Task<string?> GetPreviousOrderIncoiveId(CancellationToken cancellationToken = default);

    Task<Customer?> GetUserWithCustomerAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<CustomerOrderReview?> GetOrderReviewAsync(Guid ReviewId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by UserId and OrderId, whereas the rider-review check takes a CustomerId, so the two
    /// existence checks need different ids.
    /// </summary>
    Task<bool> GetOrderReviewExistsAsync(Guid UserId, Guid OrderId, CancellationToken cancellationToken = default);

    Task<CustomerRiderReview?> GetRiderReviewAsync(Guid ReviewId, CancellationToken cancellationToken = default);

    Task<bool> GetRiderReviewExistsAsync(Guid CustomerId, Guid OrderId, Guid RiderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The result element is a type nested inside CustomerPromotionsDto, which is why it is written
    /// with its containing type.
    /// </summary>
    Task<(List<Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto.CustomerPromotionViewModel>, int)> GetPromotionsAsync(Guid Userid, Guid KithcenId,
       PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overload of GetPromoAsync keyed by promo code instead of id.
    /// </summary>
    Task<AppPromotion_StatusViewModel?> GetPromoAsync(string PromoCode, CancellationToken cancellationToken = default);

    Task<bool> GetPromoAppliedAsync(Guid UserId, Guid PromoId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Despite the name, takes only an id and returns the OrderTimeRequest or null;
    /// AcceptOrderRequestTimeAsync below is the member that takes the entity itself.
    /// </summary>
    Task<OrderTimeRequest?> OrderTimeRequestAcceptAsync(Guid OrderTimeRequestId, CancellationToken cancellationToken = default);

    Task<TimeReqeustAcceptKitchen?> GetOrderKitchenDetails(Guid KitchenId, CancellationToken cancellationToken = default);

    Task<ReviewNotificationViewModel?> GetKitchenDetailsByOrderIdAsync(Guid OrderId, CancellationToken cancellationToken = default);

    Task<ReviewNotificationViewModel?> GetRiderDetailsByOrderIdAsync(Guid OrderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both dates are nullable; this and the pending and cancelled counts below share the same
    /// customer-and-range signature and return a plain int.
    /// </summary>
    Task<int> GetCompletedOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default);

    Task<int> GetPendingOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default);

    Task<int> GetCancelledOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a CustomerId in addition to the review filter, ordering and page.
    /// </summary>
    Task<(List<CustomerSideKitchenReviewsViewModel>, int)> GetKitchenReviewsAsync(Guid CustomerId, Expression<Func<CustomerOrderReview, bool>> queryFilter,
     Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>> orderBy,
     PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<(List<CustomerPendingOrderReviewViewModel>, int)> GetPendingReviewsToOrdersAsync(Expression<Func<Order, bool>> queryFilter,
      Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
      PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<(List<CustomerRiderReviewViewModel>, int)> GetPendingReviewsToRdersAsync(Expression<Func<Order, bool>> queryFilter,
      Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
      PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a list whose element type is exactly the input of GetReOrderFoodsDetailsAsync, so a
    /// re-order is built by passing this result to that method; a null result leaves nothing to
    /// pass on.
    /// </summary>
    Task<List<PreviousOrderSizeVariantsViewModel>?> GetSizeVariantsExistsAsync(Guid OrderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the size-variant list returned by GetSizeVariantsExistsAsync for an earlier order.
    /// </summary>
    Task<ReOrderViewModel?> GetReOrderFoodsDetailsAsync(List<PreviousOrderSizeVariantsViewModel> orderData, CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up a TopPicksLogs entry by keyword; AddTopPicksLogsAsync and UpdateTopPicksLogsAsync
    /// below write these entries.
    /// </summary>
    Task<TopPicksLogs?> GetTopPickAsync(string Keyword, CancellationToken cancellationToken = default);

    Task<Deal?> GetDealAsync(Guid DealId, CancellationToken cancellationToken = default);

    Task<OrderDealWithFoodsViewModel?> GetOrderDealWithFoodsAsync(Guid DealId, CancellationToken cancellationToken = default);

    Task<List<DealVariantDetailsViewModel>?> GetOrderDealFoodsVariantDeatailAsync(Guid DealId, CancellationToken cancellationToken = default);

    Task<DealsViewModel?> GetDealDetailsAsync(Guid DealId, CancellationToken cancellationToken = default);

    Task<(List<CustomerSideDealsViewModel>, int)> KitchenDealsAsync(Expression<Func<Deal, bool>> queryFilter,
    Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy,
    PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the payment transaction for an order, or null; DeletePaymentTransaction below takes
    /// that entity.
    /// </summary>
    Task<PaymentTransaction?> GetOrdersPaymentTransactionAsync(Guid Orderid, CancellationToken cancellationToken = default);

    Task<Customer?> GetCustomerByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The Add methods take a fully built entity and return a Task that must be awaited before the
    /// caller goes on.
    /// </summary>
    Task AddOrderDealAsync(OrderDeal orderDeal, CancellationToken cancellationToken = default);

    Task AddOrderFoodItemAsync(OrderFoodItems orderFoodItems, CancellationToken cancellationToken = default);

    Task AddOrderFoodItemImageAsync(OrderFoodItemImage orderFoodItemImage, CancellationToken cancellationToken = default);

    Task AddOrderFoodItemSectionAsync(OrderFoodItemSection orderFoodItemSection, CancellationToken cancellationToken = default);

    Task AddOrderFoodItemSectionsOptionAsync(OrderFoodItemSectionOption orderFoodItemSectionOption, CancellationToken cancellationToken = default);

    Task AddFavouriteKitchenAsync(FavouriteKitchen favouriteKitchen, CancellationToken cancellationToken = default);

    Task AddFavouriteFoodAsync(FavouriteFood favouriteFood, CancellationToken cancellationToken = default);

    Task CreateOrderTransactionAsync(PaymentTransaction paymentTransaction, CancellationToken cancellationToken = default);

    Task AddKitchenNotificationAsync(AppKitchenNotification appKitchenNotification, CancellationToken cancellationToken = default);

    Task AddCustomerNotificationAsync(AppCustomerNotification appCustomerNotification, CancellationToken cancellationToken = default);

    Task AddOrderReviewAsync(CustomerOrderReview review, CancellationToken cancellationToken = default);

    Task AddRiderReviewAsync(CustomerRiderReview review, CancellationToken cancellationToken = default);

    Task AddKitchenComplaintAsync(KitchenComplaint complaint, CancellationToken cancellationToken = default);

    Task AddRiderComplaintAsync(RiderComplaint complaint, CancellationToken cancellationToken = default);

    Task AddClaimedPromotionsAsync(ClaimedPromotions claimedPromotions, CancellationToken cancellationToken = default);

    Task AddCustomerAddressAsync(CustomerAddress customerAddress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the OrderTimeRequest entity, for example one returned by OrderTimeRequestAcceptAsync.
    /// </summary>
    Task AcceptOrderRequestTimeAsync(OrderTimeRequest orderTimeRequest, CancellationToken cancellationToken = default);

    Task AddInviteFriendAsync(InviteFriend inviteFriend, CancellationToken cancellationToken = default);

    Task AddTopPicksLogsAsync(TopPicksLogs topPicksLogs, CancellationToken cancellationToken = default);

    /// <summary>
    /// Acts on every notification of the given customer, unlike UpdateNotificationAsync which takes
    /// a single entity.
    /// </summary>
    Task UpdateReadAllNotificationsAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns void despite the Async suffix, so it completes synchronously and there is nothing to
    /// await; the same holds for the other Update methods below.
    /// </summary>
    void UpdateNotificationAsync(AppCustomerNotification appCustomerNotification);

    void UpdateOrderReviewAsync(CustomerOrderReview review);

    void UpdateRiderReviewAsync(CustomerRiderReview review);

    void UpdateCustomerAddressAsync(CustomerAddress customerAddress);

    void UpdateTopPicksLogsAsync(TopPicksLogs topPicksLogs);

    /// <summary>
    /// One of several deletes keyed only by CustomerId; each removes one kind of customer data, and
    /// this contract does not order them.
    /// </summary>
    Task DeleteOrderDetails_ReviewDetailsAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    Task DeleteCustomerAddressesAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    Task DeleteFavouriteKitchensAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    Task DeleteFavouriteFoodsAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    Task DeleteCustomerNotificationsAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// cancellationToken has no default here, so callers must pass one.
    /// </summary>
    Task<CustomerColumn?> GetCustomerColumnsAsync(Guid userid, CancellationToken cancellationToken);

    Task CustomerColumnsUpdateAsync(CustomerColumn customerColumn, CancellationToken cancellationToken = default);

    Task DeleteFriendsInvitationsAsync(Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes both the favourite id and the customer id, so the row is identified together with its
    /// owning customer.
    /// </summary>
    Task DeleteFavouriteKitchenAsync(Guid FavouriteKitchenId, Guid CustomerId, CancellationToken cancellationToken = default);

    Task DeleteFavouriteFoodAsync(Guid FavouriteFoodId, Guid CustomerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous void delete taking the PaymentTransaction entity itself.
    /// </summary>
    void DeletePaymentTransaction(PaymentTransaction paymentTransaction);

    Task DeleteUnpaidOrderAsync(Guid OrderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no CancellationToken, so this call cannot be cancelled by the caller; the coordinates
    /// come back as a string.
    /// </summary>
    Task<string?> GetCustomerLatLongByOrderIdAsync(Guid orderId);

    /// <summary>
    /// As with GetCustomerColumnsAsync, the CancellationToken must be supplied.
    /// </summary>
    Task<Customer?> GetCustomerByOrderIdAsync(Guid orderId, CancellationToken cancellationToken);
}
