/*
 * Repeats the rider search for orders that still lack a rider and sends push notifications to
 * nearby riders. The constructor stores the repositories and services this partial class uses and
 * passes the shared ones to BaseService. SearchRiderAgainJobAsync takes orders from the kitchen
 * repository, looks up riders around each one using that order's radius and limits, and loads the
 * order details once per order. It builds one notification body and data payload per order and
 * sends it to every eligible rider. Errors are logged rather than thrown, so callers only see a
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Common.Abstract;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Constants;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Serilog;

namespace Solvono.Business.Concrete;

public partial class KitchenService : BaseService, IKitchenService
{
    private readonly IKitchenRepository _kitchenRepository;
    private readonly IFoodRepository _foodRepository;
    private readonly IUserRepository _userRepository;
    private readonly IOrderRepository _orderRepository;
    private readonly IGenericRepository<Deal> _dealRepository;
    private readonly IGenericRepository<KitchenColumn> _kitchenColumnRepository;
    private readonly IPromotionRepository _promotionRepository;
    /// <summary>
    /// Built with the library's default constructor rather than taken from the container, so each
    /// service instance holds its own factory.
    /// </summary>
    private readonly GeometryFactory _geometryFactory = new GeometryFactory();

    private readonly ICommonService _commonService;
    private readonly IStripeService _stripeService;
    private readonly IPaginationHelper _paginationHelper;
    private readonly IObjectStorageService _objectStorageService;
    private readonly IConfiguration _config;
    private readonly IFirebaseNotificationService _firebaseNotificationService;
    private readonly IServiceScopeFactory _scopeFactory;

    /// <summary>
    /// The unit of work, JWT helper, mapper, time zone helper and logger go to BaseService. The
    /// _jwtToken and _logger members used across this partial class come from there.
    /// </summary>
    public KitchenService(IKitchenRepository kitchenRepository, IFoodRepository foodRepository, IUserRepository userRepository, IOrderRepository orderRepository, IGenericRepository<Deal> dealRepository, IGenericRepository<KitchenColumn> kitchenColumnRepository, IPromotionRepository promotionRepository, IStripeService stripeService, ICommonService commonService, IObjectStorageService objectStorageService, IConfiguration config, IFirebaseNotificationService firebaseNotificationService, IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken, IPaginationHelper paginationHelper, ILogger logger, IServiceScopeFactory scopeFactory) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _kitchenRepository = kitchenRepository;
        _foodRepository = foodRepository;
        _userRepository = userRepository;
        _orderRepository = orderRepository;
        _dealRepository = dealRepository;
        _kitchenColumnRepository = kitchenColumnRepository;
        _promotionRepository = promotionRepository;
        _stripeService = stripeService;
        _commonService = commonService;
        _objectStorageService = objectStorageService;
        _config = config;
        _firebaseNotificationService = firebaseNotificationService;
        _paginationHelper = paginationHelper;
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// Returns nothing and never rethrows. A caller cannot tell from the result whether any
    /// notification was sent; failures show up only in the log.
    /// </summary>
    public async Task SearchRiderAgainJobAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Each returned order supplies its id, demand level, radius in kilometres and rider
            // limit. These are copied into the search DTO so every order is searched with its own
            // settings.
            var orders = await _kitchenRepository.GeTOrdersNeedRidersAsync(cancellationToken);
            if (orders.Any())
                foreach (var order in orders)
                {
                    var dto = new KitchenNearRidersDto
                    {
                        OrderId = order.OrderId,
                        DemandLevel = order.DemandLevel,
                        RadiusInKm = order.RadiusInKm,
                        MaxRiders = order.MaxRiders
                    };
                    // If no riders come back, the order is skipped. Its details are not loaded and
                    // nothing is sent for it in this run.
                    var riders = await _kitchenRepository.GetNearByRiders(dto, cancellationToken);
                    if (riders.Any())
                    {
                        // Get order details
                        var orderDetails =
                            await _kitchenRepository.GetOrderDetails(dto.OrderId, cancellationToken);

                        // Send firebase notification
                        var body =
                            $"You have a new order worth ${orderDetails.GrandTotal}. Please check your app for details.";

                        // Data
                        var data = new Dictionary<string, object>
                        {
                            ["Order"] = new
                            {
                                orderDetails.Id,
                                Kitchen = new
                                {
                                    orderDetails.Kitchen.Id,
                                    orderDetails.Kitchen.Name,
                                    orderDetails.Kitchen.Image,
                                    orderDetails.Kitchen.Geolocation,
                                    orderDetails.Kitchen.Distance,
                                    orderDetails.Kitchen.Address,
                                    Rating = new
                                    {
                                        orderDetails.Kitchen.Rating.TotalRatings,
                                        orderDetails.Kitchen.Rating.RatedByUsers
                                    }
                                },
                                Customer = new
                                {
                                    orderDetails.Customer.Address,
                                    orderDetails.Customer.Geolocation
                                },
                                orderDetails.DeliveryFee
                            },
                            ["type"] = NotificationConstants.OrderFirebaseNotification.DeliveryRequest.Type
                        };

                        // Firebase data payloads carry string values, so each entry is
                        // JSON-serialized. The anonymous "Order" object becomes a JSON object
                        // string. The "type" constant becomes a quoted JSON string, so a value T
                        // is sent as "\"T\"".
                        var newData = new Dictionary<string, string>();

                        if (data != null)
                            foreach (var item in data)
                            {
                                var propertyName = item.Key;
                                var propertyValue = JsonConvert.SerializeObject(item.Value);

                                // Add the property name and value to the new dictionary.
                                newData.Add(propertyName, propertyValue);
                            }


                        // A rider is notified only if push is enabled and the device token is
                        // longer than 10 characters. For example, a 10-character token is skipped
                        // without being logged.
                        foreach (var rider in riders)
                            if (rider.Send_Push && !string.IsNullOrEmpty(rider.DeviceToken) &&
                                rider.DeviceToken.Length > 10)
                                try
                                {
                                    // Every eligible rider for the order gets the same title, body
                                    // and payload. Sends are awaited one after another.
                                    await _firebaseNotificationService.SendNotificationAsync(rider.DeviceToken,
                                        NotificationConstants.OrderFirebaseNotification.NewOrder.Title, body, newData,
                                        cancellationToken);
                                }
                                catch (Exception exc)
                                {
                                    // Catching per rider means one failed send does not stop the
                                    // remaining riders or orders.
                                    _logger.Error(exc,
                                        $"SearchRiderAgainJobAsync: rider sending notification failed. OrderId: {orderDetails.Id}; RiderId: {rider.Id}; DeviceToken: {rider.DeviceToken}");
                                }
                    }
                }
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the whole run, and orders not yet reached are left for a later
            // call. Likewise, any exception outside the per-rider try, such as a failure in
            // GetOrderDetails, stops processing of all remaining orders.
            _logger.Error("Operation was canceled during kitchen SearchRiderAgainJobAsync.");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during kitchen SearchRiderAgainJobAsync.");
        }
    }
}
