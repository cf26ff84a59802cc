/*
 * Read-only queries that give a rider a view of customer orders assigned to them. GetCurrentOrder
 * looks up one order that is in delivery and assigned to the given rider, and projects it with
 * customer contact details, the store's main location, the delivery locations and the items with
 * their modifiers. GetDeliveredOrders runs one lookup per requested identifier. For each order it
 * finds, it counts that order's reviews for the given store and attaches a rating band built from
 * their average. Both methods use no-tracking queries and share the injected _dbContext,
 * _appConfig and _requestContext: the country and currency codes come from configuration, and
 * every date is converted from UTC into the timezone of the current request.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Store;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.DataObject.Models;
using Solvono.DataObject.QueryObject;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Contexts;
using Solvono.Shared.Contexts.Abstract;
using Solvono.Shared.Helpers;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
{
    /// <summary>
    /// Returns the rider's current delivery as one projected view model, or null when the order
    /// does not exist, is not in the InDelivery state, or is assigned to a different rider.
    /// </summary>
    public async Task<RiderCurrentOrderViewModel?> GetCurrentOrder(Guid customerOrderIdentifier, Guid riderIdentifier)
    {
        // All three filter conditions must hold together, so an order that has moved past
        // InDelivery or has been reassigned yields null. DeliveryCharge uses the order's own
        // setting when the rider is neither a self-delivery nor an external-delivery rider, and
        // uses the rider's charge otherwise. OrderTotalAmount is the sum of the item totals only,
        // so the delivery charge is not included. SelfPickedUpAt and OrderConclusionDateTime are
        // both read from the same conclusion timestamp. StoreLocation takes the first active,
        // non-deleted main location with no ordering, so it is null when the store has none.
        return await _dbContext.CustomerOrders.AsNoTracking()
            .Where(customerOrder => (customerOrder.CustomerOrderIdentifier == customerOrderIdentifier) && (customerOrder.OrderStatusType == OrderStatusType.InDelivery) && customerOrder.Rider!.RiderIdentifier == riderIdentifier)
            .Select(customerOrder => new RiderCurrentOrderViewModel
            {
                CountryCode = _appConfig.CountryConfigModel.CountryCode,
                CurrencyCode = _appConfig.CountryConfigModel.CurrencyCode,
                CustomerOrderIdentifier = customerOrder.CustomerOrderIdentifier,
                OrderStatusType = customerOrder.OrderStatus!.OrderStatusType,
                OrderType = customerOrder.OrderType!,
                OrderNumber = customerOrder.OrderNumber,
                OrderDateTime = customerOrder.OrderDateTime.ConvertDateTimeFromUTC(_requestContext.TimezoneId),
                ExpectedDeliveryTime = customerOrder.ExpectedDeliveryTime,
                DeliveryCharge = !customerOrder.Rider!.IsSelfDelivery && !customerOrder.Rider!.IsExternalDelivery ? customerOrder.Setting!.DeliveryCharge : customerOrder.Rider!.DeliveryCharge,
                IsSelfPickedUp = customerOrder.OrderType!.OrderTypeIdentifier == AppCodes.Default.Order.OrderTypeSelPickUp,
                SelfPickedUpAt = customerOrder.OrderConclusionDateTime.ConvertDateTimeFromUTC(_requestContext.TimezoneId),
                OrderConclusionDateTime = customerOrder.OrderConclusionDateTime.ConvertDateTimeFromUTC(_requestContext.TimezoneId),
                ReasonForArrear = customerOrder.ReasonForArrear,
                OrderTotalAmount = customerOrder.CustomerOrderItems!.Sum(customerOrderItem => customerOrderItem.ItemTotalPrice),
                IsAssignedToRider = customerOrder.Rider != null,
                RiderName = customerOrder.Rider!.RiderUserAccount!.User!.FullName,
                IsSelfDelivery = customerOrder.Rider!.IsSelfDelivery,
                IsExternalDelivery = customerOrder.Rider!.IsExternalDelivery,
                Customer = new CustomerOrderCustomerViewModel
                {
                    CustomerOrderCustomerIdentifier = customerOrder.Customer!.CustomerIdentifier,
                    FullName = customerOrder.Customer!.User!.FullName ?? "",
                    EmailAddress = customerOrder.Setting!.EmailAddress,
                    Mobile = customerOrder.Setting.Mobile ?? "",
                    WhatsApp = customerOrder.Setting.WhatsApp ?? ""
                },
                Store = new CustomerOrderStoreViewModel
                {
                    StoreIdentifier = customerOrder.Store!.StoreIdentifier,
                    StoreName = customerOrder.Store.StoreName,
                    SlugName = customerOrder.Store.SlugName,
                    Mobile = customerOrder.Store.Mobile,
                    WhatsApp = customerOrder.Store.Whatsapp!,
                },
                StoreLocation = customerOrder.Store!.StoreLocations!
                    .Where(storeLocation => storeLocation.IsMainLocation && storeLocation.IsActive && !storeLocation.IsDeleted)
                    .Select(storeLocation => new CustomerOrderStoreLocationViewModel
                    {
                        StoreLocationIdentifier = storeLocation.StoreLocationIdentifier,
                        CountryRegion = storeLocation.CountryRegion!.Name,
                        StateRegion = storeLocation.StateRegion!.Name,
                        PostalCode = storeLocation.PostalCode,
                        City = storeLocation.City!.Name,
                        StreetAddressLine1 = storeLocation.StreetAddressLine1,
                        StreetAddressLine2 = storeLocation.StreetAddressLine2,
                        Latitude = storeLocation.Latitude,
                        Longitude = storeLocation.Longitude,
                    })
                    .FirstOrDefault(),
                CustomerOrderLocation = customerOrder.CustomerOrderLocation!.Select(customerOrderLocation => new CustomerOrderLocationViewModel
                {
                    CustomerOrderLocationIdentifier = customerOrderLocation.CustomerOrderLocationIdentifier,
                    CountryRegion = customerOrderLocation.CountryRegion!.Name,
                    StateRegion = customerOrderLocation.StateRegion!.Name,
                    PostalCode = customerOrderLocation.PostalCode,
                    City = customerOrderLocation.City!.Name,
                    StreetAddressLine1 = customerOrderLocation.StreetAddressLine1,
                    StreetAddressLine2 = customerOrderLocation.StreetAddressLine2,
                    Latitude = customerOrderLocation.Latitude,
                    Longitude = customerOrderLocation.Longitude,
                    Note = customerOrderLocation.Note,
                    OrderLocationType = customerOrderLocation.CustomerOrderLocationType!,
                    IsDefault = customerOrderLocation.IsDefault,
                    IsActive = customerOrderLocation.IsActive
                }).ToList(),
                CustomerOrderItems = customerOrder.CustomerOrderItems!.Select(customerOrderItem => new CustomerOrderItemViewModel
                {
                    CustomerOrderItemIdentifier = customerOrderItem.CustomerOrderItemIdentifier,
                    ProductType = customerOrderItem.ProductType!,
                    Product = customerOrderItem.Product!.Title,
                    UnitQuantity = customerOrderItem.UnitQuantity,
                    UnitPrice = customerOrderItem.UnitPrice,
                    TotalPrice = customerOrderItem.ItemTotalPrice,
                    CustomerOrderItemModifier = customerOrderItem.CustomerOrderItemModifiers!.Select(customerOrderItemModifier =>
                        new CustomerOrderItemModifierViewModel
                        {
                            CustomerOrderItemModifierIdentifier = customerOrderItemModifier.CustomerOrderItemModifierIdentifier,
                            ModifierCategory = customerOrderItemModifier.ModifierCategory!.Title,
                            ModifierCategoryType = customerOrderItemModifier.ModifierCategoryType,
                            Modifier = customerOrderItemModifier.Modifier!.Title,
                        }).ToList()
                }).ToList()
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Builds tracking views for the listed orders that belong to the rider. The query does not
    /// filter on order status, so any order assigned to the rider is returned, whatever its state.
    /// Results keep the order of orderIdentifiers, and a duplicated identifier produces a
    /// duplicated entry. Identifiers that match nothing are dropped, and an empty list returns an
    /// empty result.
    /// </summary>
    public async Task<List<TrackOrdersViewModel>> GetDeliveredOrders(Guid storeIdentifier, Guid riderIdentifier, List<Guid> orderIdentifiers, CancellationToken cancellationToken = default)
    {
        // Reassigned on every pass of the loop. Only a non-null value is added to the result list.
        TrackOrdersViewModel? trackOrdersViewModel;
        // Accumulates one entry per found order and is the method's return value.
        List<TrackOrdersViewModel> myOrders = new List<TrackOrdersViewModel>();

        // Replaced for each found order, so a rating never carries over from an earlier order in
        // the loop.
        OrderKitchenRatingViewModel? orderKitchenRatingViewModel = null;

        // Holds an unexecuted query. Each Count, Any or Average call below sends its own SQL
        // statement built on this shared filter.
        IQueryable<CustomerOrderReview>? orderReviewCount = null;
        // Count of the current order's unreported reviews. It becomes TotalReviews in the rating.
        int orderResponseCount = 0;
        // Count of the current order's reported reviews.
        int orderReportCount = 0;
        // Average rating over the unreported reviews. It stays 0 when the order has none.
        decimal orderResponseAverageRatings = 0;

        // Each identifier costs one order query plus up to four review queries, so the number of
        // database round trips grows linearly with the list.
        foreach (var orderIdentifier in orderIdentifiers)
        {
            // The filter matches the order identifier and the rider, so an order assigned to
            // another rider comes back null. Unlike GetCurrentOrder, DeliveryCharge here always
            // comes from the order's setting. IsSelfPickedUp checks the order status key rather
            // than the order type. OrderHoldCount counts only holds that have not been released.
            // IsStoreRated is true when any review is marked as a store rating, with no check on
            // IsActive or IsDeleted.
            trackOrdersViewModel = await _dbContext.CustomerOrders.AsNoTracking()
            .Where(customerOrder => (customerOrder.CustomerOrderIdentifier == orderIdentifier) && customerOrder.Rider!.RiderIdentifier == riderIdentifier)
            .Select(customerOrder => new TrackOrdersViewModel
            {
                CountryCode = _appConfig.CountryConfigModel.CountryCode,
                CurrencyCode = _appConfig.CountryConfigModel.CurrencyCode,
                CustomerOrderIdentifier = customerOrder.CustomerOrderIdentifier,
                OrderStatusType = customerOrder.OrderStatus!.OrderStatusType,
                OrderType = customerOrder.OrderType!,
                OrderNumber = customerOrder.OrderNumber,
                OrderDateTime = customerOrder.OrderDateTime.ConvertDateTimeFromUTC(_requestContext.TimezoneId!),
                ExpectedDeliveryTime = GetExpectedDeliveryTime(customerOrder),
                ExpectedCompletionTime = GetExpectedCompletionTime(customerOrder),
                DeliveryCharge = customerOrder.Setting!.DeliveryCharge!,
                IsSelfPickedUp = customerOrder.OrderStatus!.OrderStatusKeyIdentifier == AppCodes.Default.OrderStatus.OrderStatusSelPicked,
                IsOrderConcluded = customerOrder.IsOrderConcluded,
                OrderConcludedAt = customerOrder.OrderConclusionDateTime.ConvertDateTimeFromUTC(_requestContext.TimezoneId!),
                OrderHoldCount = customerOrder.OrderHolds!.Where(orderHold => (!orderHold.IsOrderUnHold)).Count(),
                IsStoreRated = customerOrder.CustomerOrderReviews!.Any(customerOrderReview => customerOrderReview.IsRatingForStore),
                Customer = new CustomerOrderCustomerViewModel
                {
                    CustomerOrderCustomerIdentifier = customerOrder.Customer!.CustomerIdentifier,
                    FullName = customerOrder.Customer!.User!.FullName!,
                },
                Store = new CustomerOrderStoreViewModel
                {
                    StoreIdentifier = customerOrder.Store!.StoreIdentifier,
                    StoreName = customerOrder.Store.StoreName,
                    Mobile = customerOrder.Store.Mobile,
                    WhatsApp = customerOrder.Store.Whatsapp!,
                },
                Rider = new TrackOrderRiderViewModel
                {
                    RiderName = customerOrder.Rider!.RiderUserAccount!.User!.FullName,
                    Mobile = customerOrder.Rider!.RiderUserAccount!.User!.Mobile,
                    EmailAddress = customerOrder.Rider!.RiderUserAccount!.User!.EmailAddress,
                    CurrentLatitude = customerOrder.Rider!.CurrentLatitude,
                    CurrentLongitude = customerOrder.Rider!.CurrentLongitude,
                    RiderZoneName = customerOrder.Rider!.Zone!.ZoneName,
                    RiderZoneDescription = customerOrder.Rider!.Zone!.ZoneDescription,
                },
                StoreLocation = customerOrder.Store!.StoreLocations!
                    .Where(storeLocation => storeLocation.IsMainLocation && storeLocation.IsActive && !storeLocation.IsDeleted)
                    .Select(storeLocation => new CustomerOrderStoreLocationViewModel
                    {
                        StoreLocationIdentifier = storeLocation.StoreLocationIdentifier,
                        CountryRegion = storeLocation.CountryRegion!.Name,
                        StateRegion = storeLocation.StateRegion!.Name,
                        PostalCode = storeLocation.PostalCode,
                        City = storeLocation.City!.Name,
                        StreetAddressLine1 = storeLocation.StreetAddressLine1,
                        StreetAddressLine2 = storeLocation.StreetAddressLine2,
                        WhatsApp = storeLocation.Whatsapp
                    })
                    .FirstOrDefault(),
                CustomerOrderLocation = customerOrder.CustomerOrderLocation!.Select(customerOrderLocation => new CustomerOrderLocationViewModel
                {
                    CustomerOrderLocationIdentifier = customerOrderLocation.CustomerOrderLocationIdentifier,
                    CountryRegion = customerOrderLocation.CountryRegion!.Name,
                    StateRegion = customerOrderLocation.StateRegion!.Name,
                    PostalCode = customerOrderLocation.PostalCode,
                    City = customerOrderLocation.City!.Name,
                    StreetAddressLine1 = customerOrderLocation.StreetAddressLine1,
                    StreetAddressLine2 = customerOrderLocation.StreetAddressLine2,
                    Latitude = customerOrderLocation.Latitude,
                    Longitude = customerOrderLocation.Longitude,
                    Note = customerOrderLocation.Note,
                    OrderLocationType = customerOrderLocation.CustomerOrderLocationType!,
                    IsDefault = customerOrderLocation.IsDefault,
                    IsActive = customerOrderLocation.IsActive
                }).ToList(),
                CustomerOrderItems = customerOrder.CustomerOrderItems!.Select(customerOrderItem => new CustomerOrderItemViewModel
                {
                    CustomerOrderItemIdentifier = customerOrderItem.CustomerOrderItemIdentifier,
                    ProductType = customerOrderItem.ProductType!,
                    Product = customerOrderItem.Product!.Title,
                    UnitQuantity = customerOrderItem.UnitQuantity,
                    UnitPrice = customerOrderItem.UnitPrice,
                    TotalPrice = customerOrderItem.ItemTotalPrice,
                    CustomerOrderItemModifier = customerOrderItem.CustomerOrderItemModifiers!.Select(customerOrderItemModifier =>
                        new CustomerOrderItemModifierViewModel
                        {
                            CustomerOrderItemModifierIdentifier = customerOrderItemModifier.CustomerOrderItemModifierIdentifier,
                            ModifierCategory = customerOrderItemModifier.ModifierCategory!.Title,
                            ModifierCategoryType = customerOrderItemModifier.ModifierCategoryType,
                            Modifier = customerOrderItemModifier.Modifier!.Title,
                        }).ToList()
                }).ToList()
            }).FirstOrDefaultAsync(cancellationToken);

            // Null means the identifier was unknown or not assigned to this rider. Such orders are
            // skipped, so the result can be shorter than the input list.
            if(trackOrdersViewModel != null)
            {
                // Reviews count only when the order belongs to storeIdentifier and the review is
                // active and not deleted. For an order from a different store, every count is 0
                // and the rating falls into the lowest band.
                orderReviewCount = _dbContext.CustomerOrderReviews.AsNoTracking()  
                .Where(customerOrderReview => (customerOrderReview.CustomerOrder!.CustomerOrderIdentifier == orderIdentifier) &&
                                              (customerOrderReview.CustomerOrder.Store!.StoreIdentifier == storeIdentifier) &&
                                              (customerOrderReview.IsActive && !customerOrderReview.IsDeleted));
            
                // Reported reviews are left out of both the review count and the average.
                orderResponseCount = await orderReviewCount.Where(customerOrderReview => !customerOrderReview.IsReported).CountAsync();
                // The reported count is kept apart from the unreported count and does not affect
                // the rating band.
                orderReportCount = await orderReviewCount.Where(customerOrderReview => customerOrderReview.IsReported).CountAsync();
                // AnyAsync runs first because averaging an empty set of non-nullable values throws
                // in LINQ. Without that check, an order with only reported reviews, or no reviews
                // at all, would fail instead of getting 0.
                orderResponseAverageRatings = await orderReviewCount.Where(customerOrderReview => !customerOrderReview.IsReported).AnyAsync() ? await orderReviewCount.Where(customerOrderReview => !customerOrderReview.IsReported).AverageAsync(customerOrderReview => customerOrderReview.CustomerRating) : 0;
            
                // The bands are checked from the top down: 3.5 and above, 2.5 and above, 1.5 and
                // above, 0.5 and above, and everything lower. For example, unreported ratings of
                // 4, 3 and 3 average about 3.33, which gives "Good" with TotalReviews 3. An
                // average of 0 gives "Unavailable". Each band sets its own KeyFactors string
                // together with the average and the count.
                orderKitchenRatingViewModel = orderResponseAverageRatings >= 3.5m ? new OrderKitchenRatingViewModel
                {
                    KeyFactors = "\ud83d\ude0d",
                    Message = "Great",
                    StarRating = orderResponseAverageRatings,
                    TotalReviews = orderResponseCount
                } : orderResponseAverageRatings >= 2.5m ? new OrderKitchenRatingViewModel
                {
                    KeyFactors = "\ud83d\ude42",
                    Message = "Good",
                    StarRating = orderResponseAverageRatings,
                    TotalReviews = orderResponseCount
                } : orderResponseAverageRatings >= 1.5m
                ?
                new OrderKitchenRatingViewModel
                {
                    KeyFactors = "\ud83d\ude10",
                    Message = "Fair",
                    StarRating = orderResponseAverageRatings,
                    TotalReviews = orderResponseCount
                }
                :
                orderResponseAverageRatings >= 0.5m ? new OrderKitchenRatingViewModel
                {
                    KeyFactors = "\ud83d\ude15",
                    Message = "Poor",
                    StarRating = orderResponseAverageRatings,
                    TotalReviews = orderResponseCount
                } :
                new OrderKitchenRatingViewModel
                {
                    KeyFactors = "\ud83d\ude1e",
                    Message = "Unavailable",
                    StarRating = orderResponseAverageRatings,
                    TotalReviews = orderResponseCount
                };
            
                // The rating is attached only after the projection has run, because it comes from
                // separate review queries rather than from the order query.
                trackOrdersViewModel.OrderKitchenRating = orderKitchenRatingViewModel;
            
                // Added in loop order, which keeps the output in the same sequence as the input
                // identifiers.
                myOrders.Add(trackOrdersViewModel);
            }
        }

        // Holds only the orders that were found, each carrying its rating.
        return myOrders;
    }
}
