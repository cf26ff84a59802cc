using Google.Cloud.Storage.V1;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Shared.Helpers.CoordinatesHelper;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Dynamic;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<(FoodItem_Image, int)> GetFoodImageAsync(Guid FoodImageId, CancellationToken cancellationToken = default)
    {
        var foodImage = await _context.FoodItem_Images
            .Where(fi => fi.Id == FoodImageId)
            .FirstOrDefaultAsync(cancellationToken);

        int size = foodImage != null ? (int)await GetObjectSizeAsync(foodImage) : 0;

        return (foodImage, size);
    }

#if OTHER_PROGRAM // a repeat of GetKitchenMeAsync; the fuller one, written for this program's kitchen, is in KitchenRepository.Me.cs
    public async Task<KitchenMeViewModel?> GetKitchenMeAsync(Guid userId, CancellationToken cancellationToken)
    {
        var kitchen = await _context.Kitchens.AsNoTracking()
              .Where(k => k.UserId == userId)
              .Select(k => new KitchenMeViewModel
              {
                  Id = k.Id,
                  Name = k.Name,
                  Status = k.Status,
                  TypeOfCuisines = k.KitchenTypeOfCuisines.Select(ktc => ktc.TypeOfCuisine.Id).ToList(),
                  image_db_id = k.UploadImageId ?? Guid.Empty
              }).FirstOrDefaultAsync(cancellationToken);

        return kitchen;
    }
#endif
    public async Task<DashboardActiveNewOrdersViewModel> GetDashboardActiveAndNewOrdersAsync(Guid UserId, CancellationToken cancellationToken)
    {
        var kitchen = new DashboardActiveNewOrdersViewModel();
        kitchen.New = await _context.Orders.CountAsync(o => o.Kitchen.UserId == UserId &&
                                    o.Status == OrderStatus.Accepted);
        kitchen.Active = await _context.Orders.CountAsync(o => o.Kitchen.UserId == UserId &&
                                    (o.Status == OrderStatus.InQueue ||
                                     o.Status == OrderStatus.Ready ||
                                     o.Status == OrderStatus.Preparing ||
                                     o.Status == OrderStatus.WaitingForPickup));

        return kitchen;
    }

    public async Task<KitchenZoneDataViewModel> GetZoneDataAsync(Guid UserId, CancellationToken cancellationToken)
    {
        string[] kitchenCoordinate = (await _context.Kitchens.AsNoTracking()
                                    .Where(k => k.UserId == UserId)
                                    .Select(k => k.LongitudeLatitude)
                                    .FirstOrDefaultAsync(cancellationToken))
                                    ?.Trim().Split(',');

        if (kitchenCoordinate == null)
            return new KitchenZoneDataViewModel();

        double kitchenLatitude = double.Parse(kitchenCoordinate[0]);
        double kitchenLongitude = double.Parse(kitchenCoordinate[1]);

        // Step 1: Fetch the matching geofence with coordinates
        var matchedGeofence = (await _context.Geofences
           .Include(k => k.Coordinates.OrderBy(c => c.Id))
           .Where(c => c.Status == Status.Active)
           .ToListAsync(cancellationToken))
           .Where(geofence => ZoneVerifyHelper.IsInsidePolygon(geofence.Coordinates.Select(cc => (cc.Lattitude, cc.Longitude)).ToList(), kitchenLatitude, kitchenLongitude))
           .Select(geofence => {
               var avgLat = geofence.Coordinates.Average(c => c.Lattitude);
               var avgLon = geofence.Coordinates.Average(c => c.Longitude);
               var distance = ZoneVerifyHelper.HaversineDistance(kitchenLatitude, kitchenLongitude, avgLat, avgLon);

               return new
               {
                   Geofence = geofence,
                   Distance = distance
               };
           })
           .OrderBy(x => x.Distance)
           .FirstOrDefault();

        // Step 3: If no matching geofence is found, return an empty result
        if (matchedGeofence == null)
        {
            return new KitchenZoneDataViewModel();
        }

        // Step 4: Prepare the result
        var result = new KitchenZoneDataViewModel
        {
            KitchenCommission = matchedGeofence.Geofence.KitchenCommission,
            ServiceFeeCommission = matchedGeofence.Geofence.ServiceFeeCommission,
            RiderCommission = matchedGeofence.Geofence.RiderCommission
        };

        return result;
    }


    public async Task<List<Top5KitchenCountDto>?> GetTopKitchensWithPercentageAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Step 1: Fetch Delivered Orders
        var filteredOrders = await _context.Orders
            .Where(o => o.Status == OrderStatus.Delivered &&
                        (!startDate.HasValue || o.CreatedAt >= startDate.Value) &&
                        (!endDate.HasValue || o.CreatedAt <= endDate.Value))
            .ToListAsync(cancellationToken);

        // If no orders found, return an empty list
        if (!filteredOrders.Any())
        {
            return new List<Top5KitchenCountDto>();
        }

        // Step 3: Extract order IDs
        var orderIds = filteredOrders.Select(o => o.Id).ToHashSet();

        // Step 4: Fetch wallet transactions related to these orders
        var walletTransactions = await _context.WalletTransactions
            .Where(wt => orderIds.Contains((Guid)wt.OrderId))
            .ToListAsync(cancellationToken);

        // Step 5: Get total orders count
        var totalOrders = filteredOrders.Count;

        // Step 6: Group by KitchenId and calculate order count, total revenue, and total commission
        var kitchenStats = filteredOrders
            .GroupBy(o => o.KitchenId)
            .Select(group =>
            {
                var kitchenOrders = group.ToList(); // Orders for the current kitchen

                // Find wallet transactions for the kitchen's orders
                var kitchenWalletTransactions = walletTransactions
                    .Where(wt => kitchenOrders.Any(o => o.Id == wt.OrderId))
                    .ToList();

                // Total revenue is the sum of the wallet transaction amounts for the kitchen
                var totalRevenue = kitchenWalletTransactions.Sum(wt => wt.Amount);

                // Calculate total commission based on `wt.Amount` and `kitchenPer` (KitchenFeePercentage)
                var totalCommission = kitchenOrders.Sum(o =>
                {
                    // Find the corresponding wallet transaction for the order
                    var transaction = kitchenWalletTransactions.FirstOrDefault(wt => wt.OrderId == o.Id);

                    // Calculate commission for this order as: (KitchenFeePercentage / 100) * Amount
                    return (o.KitchenFeePercentage / 100m) * (transaction?.Amount ?? 0m);
                });

                return new
                {
                    KitchenId = group.Key,
                    OrderCount = kitchenOrders.Count, // Order count from actual fetched orders
                    TotalRevenue = totalRevenue, // Sum of wallet transaction amounts
                    TotalCommission = totalCommission // Sum of calculated commission
                };
            })
            .OrderByDescending(k => k.OrderCount) // Sort by order count
            .Take(5) // Top 5 kitchens
            .ToList();

        // Step 7: Fetch kitchen names only for required kitchens
        var kitchenIds = kitchenStats.Select(k => k.KitchenId).ToList();
        var kitchens = await _context.Kitchens
            .Where(k => kitchenIds.Contains(k.Id))
            .ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

        // Step 8: Calculate total revenue & commission (to calculate percentages)
        var totalRevenueAllKitchens = walletTransactions.Sum(wt => wt.Amount);

        // Calculate total commission for all kitchens
        var totalCommissionAllKitchens = filteredOrders.Sum(o =>
        {
            // Find the corresponding wallet transaction for the order
            var transaction = walletTransactions.FirstOrDefault(wt => wt.OrderId == o.Id);

            // Calculate commission for this order as: (KitchenFeePercentage / 100) * Amount
            var commission = (o.KitchenFeePercentage / 100m) * (transaction?.Amount ?? 0m);

            return commission;
        });

        // Step 9: Return final result with totalRevenue and totalCommission
        return kitchenStats.Select(group => new Top5KitchenCountDto
        {
            KitchenId = group.KitchenId,
            KitchenName = kitchens.ContainsKey(group.KitchenId) ? kitchens[group.KitchenId] : "Unknown",
            OrderCount = group.OrderCount,
            OrderPercentage = totalOrders > 0 ? (group.OrderCount * 100.0) / totalOrders : 0,
            Revenue = (double)group.TotalRevenue, // Store actual revenue amount
            RevenuePercentage = totalRevenueAllKitchens > 0 ? (double)group.TotalRevenue * 100.0 / (double)totalRevenueAllKitchens : 0,
            Commission = (double)group.TotalCommission, // Store actual commission amount
            CommissionPercentage = totalCommissionAllKitchens > 0 ? (double)group.TotalCommission * 100.0 / (double)totalCommissionAllKitchens : 0
        }).ToList();
    }

#if OTHER_PROGRAM // another program's order items with preparation durations; this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<List<Top5KitchenWithLowestTimeToPrepareMealCountDto>?> GetTop5KitchensWithLowestCookingTimeAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Step 1: Fetch delivered orders
        var filteredOrders = await _context.Orders
            .Where(o => o.Status == OrderStatus.Delivered)
            .Include(o => o.OrderItems)
            .ThenInclude(oi => oi.Food) // Include Food to get PreparationDuration from FoodItem
            .Select(o => new
            {
                o.KitchenId,
                o.OrderItems, // Take OrderItems for each order
                o.CreatedAt
            })
            .ToListAsync(cancellationToken);

        // Step 2: Group by KitchenId and calculate average cooking time per kitchen
        var kitchenStats = filteredOrders
            .GroupBy(o => o.KitchenId)
            .Where(group => group.Any()) // Ensure there are orders for the kitchen
            .Select(group =>
            {
                // For each group (kitchen), calculate the average cooking time by averaging individual order times
                var orders = group.ToList();

                // Calculate the total cooking time for all orders in the group
                var totalCookingTime = orders.Sum(o =>
                    o.OrderItems.Sum(oi => oi.PreparationDuration) // Sum PreparationDuration for all items in the order
                );

                // Calculate the average cooking time for the group (kitchen) by dividing the total cooking time by the number of orders
                var averageCookingTime = totalCookingTime / orders.Count; // Compute the average time per order

                return new Top5KitchenWithLowestTimeToPrepareMealCountDto
                {
                    KitchenId = group.Key,
                    AverageCookingTime = (int)averageCookingTime // Limit the average cooking time to an integer
                };
            })
            .OrderBy(k => k.AverageCookingTime) // Sort by lowest average cooking time
            .Take(5) // Top 5 kitchens
            .ToList();

        // Step 3: Fetch kitchen names only for required kitchens
        var kitchenIds = kitchenStats.Select(k => k.KitchenId).ToList();
        var kitchens = await _context.Kitchens
            .Where(k => kitchenIds.Contains(k.Id))
            .ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

        // Step 4: Map to the resulting DTO with kitchen names
        return kitchenStats.Select(kitchen => new Top5KitchenWithLowestTimeToPrepareMealCountDto
        {
            KitchenId = kitchen.KitchenId,
            KitchenName = kitchens.ContainsKey(kitchen.KitchenId) ? kitchens[kitchen.KitchenId] : "Unknown",  // If no kitchen found, provide "Unknown"
            AverageCookingTime = kitchen.AverageCookingTime
        }).ToList();
    }
#endif

    public async Task<List<DayWiseAverageRatingDto>?> GetAverageRatingsByKitchenAndDayAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        try
        {
            // Fetch the data and handle potential null cases explicitly
            var data = await _context.CustomerOrderReviews
                .Include(c => c.Kitchen)
                .Include(c => c.Order)
                    .ThenInclude(o => o.Kitchen)
                .Where(c => (!startDate.HasValue || c.CreatedAt >= startDate.Value) &&
                            (!endDate.HasValue || c.CreatedAt <= endDate.Value))
                .ToListAsync(cancellationToken);

            return data
                .Where(c => (c.Kitchen != null ? c.Kitchen.Name : c.Order.Kitchen.Name) != null) // Exclude unmatched cases
                .GroupBy(c => new
                {
                    KitchenName = c.Kitchen != null ? c.Kitchen.Name : c.Order.Kitchen.Name // Safely access Kitchen.Name
                })
                .Select(g => new DayWiseAverageRatingDto
                {
                    KitchenName = g.Key.KitchenName,
                    Rating = g.Average(c => (decimal?)c.Rating) ?? default // Calculate average rating
                })
                .OrderByDescending(g => g.Rating) // Sort by rating in descending order
                .ToList();
        }
        catch (Exception ex)
        {
            throw new Exception("Error fetching average ratings.", ex);
        }
    }



    public async Task<ExpandoObject> GetAverageRatingsByKitchenAndDayAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
    {
        // Calculate the average rating across all reviews
        var averageRating = await _context.CustomerOrderReviews
            .AverageAsync(c => (double?)c.Rating) ?? 0;

        // Return the result with only the average rating
        dynamic result = new ExpandoObject();
        result.AverageRating = (decimal)averageRating;
        return result;
    }

    public async Task<AverageRatingDto> GetAverageRatingsByKitchenIdAndDayAsync(Guid id, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Calculate the average rating of the kitchen's reviews
        var averageRating = await _context.CustomerOrderReviews
            .Where(c => (c.KitchenId != null ? c.KitchenId == id : c.Order.KitchenId == id) &&
                        (!startDate.HasValue || c.CreatedAt >= startDate.Value) &&
                        (!endDate.HasValue || c.CreatedAt <= endDate.Value))
            .AverageAsync(c => (double?)c.Rating, cancellationToken);

        return new AverageRatingDto
        {
            AverageRating = (decimal)(averageRating ?? 0)
        };
    }

    public async Task<List<Top5KitchenWithComplaintPercentageDto>?> GetTop5KitchensWithMostComplaintsAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Step 1: Fetch complaints linked to a kitchen
        var filteredComplaints = await _context.KitchenComplaints
            .Where(c => c.KitchenId != null)
            .ToListAsync(cancellationToken);

        // Step 2: Handle the case where there are no complaints
        if (!filteredComplaints.Any())
        {
            // Return an empty list if no complaints are found
            return new List<Top5KitchenWithComplaintPercentageDto>();
        }

        // Step 3: Group by KitchenId and calculate complaint counts
        var kitchenStats = filteredComplaints
            .GroupBy(c => c.KitchenId)
            .Select(group => new
            {
                KitchenId = group.Key,
                ComplaintCount = group.Count()
            })
            .OrderByDescending(k => k.ComplaintCount) // Sort by complaint count
            .Take(5) // Limit to top 5 kitchens
            .ToList();

        // Step 4: Fetch kitchen names only for required kitchens
        var kitchenIds = kitchenStats.Select(k => k.KitchenId).ToList();
        var kitchens = await _context.Kitchens
            .Where(k => kitchenIds.Contains(k.Id))
            .ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

        // Step 5: Calculate total complaint count
        var totalComplaints = filteredComplaints.Count;

        // Step 6: Return the result with percentages
        return kitchenStats.Select(group => new Top5KitchenWithComplaintPercentageDto
        {
            KitchenId = group.KitchenId,
            KitchenName = kitchens.ContainsKey(group.KitchenId) ? kitchens[group.KitchenId] : "Unknown",
            ComplaintPercentage = totalComplaints > 0 ? (group.ComplaintCount * 100.0) / totalComplaints : 0
        }).ToList();
    }

    public async Task<int> GetTotalOrdersByKitchenIdAsync(Guid KitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        if (startDate.HasValue && endDate.HasValue)
        {
            return await _context.Orders.CountAsync(o =>
                o.KitchenId == KitchenId &&
                o.Status == OrderStatus.Delivered &&
                o.CreatedAt >= startDate.Value &&
                o.CreatedAt <= endDate.Value,
                cancellationToken);
        }

        return await _context.Orders.CountAsync(o => o.KitchenId == KitchenId &&
        o.Status == OrderStatus.Delivered, cancellationToken);
    }

    public async Task<List<NegetiveCommitsByKitchenId>> GetKitchensNegativeCommentByIdAsync(
     Guid kitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        try
        {
            return await _context.CustomerOrderReviews
                .AsNoTracking()
                .Where(r => (r.KitchenId != null ? r.KitchenId == kitchenId : r.Order.KitchenId == kitchenId) &&
                    r.Rating <= 3 &&
                    (!startDate.HasValue || r.CreatedAt >= startDate.Value) &&
                    (!endDate.HasValue || r.CreatedAt <= endDate.Value))
                .Select(r => new NegetiveCommitsByKitchenId
                {
                    Name = r.Customer.User.Name,
                    ComplaintType = "Negative Review",
                    Comments = r.Comment,
                    Date = DateOnly.FromDateTime(r.CreatedAt)
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            throw new Exception("Error fetching negative reviews.", ex);
        }
    }


    public async Task<KitchenDataViewModel?> GetKitchenDataAsync(Guid userId, CancellationToken cancellationToken)
    {
        return await _context.Kitchens.AsNoTracking()
            .Where(k => k.UserId == userId)
            .Select(k => new KitchenDataViewModel
            {
                Id = k.Id,
                Name = k.Name,
                FirstName = k.FirstName,
                MiddleName = k.MiddleName,
                LastName = k.LastName,
                Biography = k.Biography,
                PhoneNumber = k.PhoneNumber,
                FoodHandlersPermit = k.FoodHandlersPermit,
                SocialSecurityNumber = k.SocialSecurityNumber,
                Image = k.Image,
                IsAvailable = k.IsAvailable,
                DeliveryType = k.DeliveryType.ToString(),
                Status = (int)k.User.Status,
                ImgUrl = k.Image ?? string.Empty,
                License = k.License,
                WalletBalance = k.User.Wallet != null ? k.User.Wallet.Balance : 0,
                totalRatingCount = k.CustomerOrderReviews.Count(),
                AverageRating = k.CustomerOrderReviews.Any() ? k.CustomerOrderReviews.Average(r => r.Rating) : 0,
                Reviews = k.CustomerOrderReviews.GroupBy(r => r.Rating).Select(g => new RatingCountViewModel { Rating = (Rating)g.Key, Count = g.Count() }).ToList()
            }).FirstOrDefaultAsync(cancellationToken);
    }
    public async Task<OrderNotificationDetailsViewModel?> GetOrderDetails(Guid OrderId, CancellationToken cancellationToken)
    {
        var query = _context.Orders.AsNoTracking()
            .Where(o => o.Id == OrderId)
            .Select(o => new OrderNotificationDetailsViewModel
            {
                OrderId = o.Id,
                OrderNumber = o.InvoiceNo,
                OrderAmount = o.GrandTotal,
                OrderDate = o.CreatedAt,
                Id = o.Id,
                GrandTotal = o.GrandTotal,
                DeliveryFee = o.DeliveryFee,
                Kitchen = new OrderNotificationKitchenViewModel
                {
                    Id = o.Kitchen.Id,
                    Name = o.Kitchen.Name,
                    Image = o.Kitchen.Image,
                    Geolocation = o.Kitchen.LongitudeLatitude,
                    Address = o.Kitchen.Address,
                    Rating = new OrderKitchenRatingViewModel { TotalRatings = o.Kitchen.CustomerOrderReviews.Sum(r => r.Rating), RatedByUsers = o.Kitchen.CustomerOrderReviews.Count() }
                },
                Customer = new OrderNotificationDropToViewModel
                {
                    Id = o.CustomerId,
                    Address = o.CustomerAddress.Address,
                    Geolocation = o.CustomerAddress.LongitudeLatitude
                }
            });
        return await query.FirstOrDefaultAsync(cancellationToken);
    }

    private async Task<long> GetObjectSizeAsync<T>(T obj)
    {
        using var memoryStream = new MemoryStream();
        await JsonSerializer.SerializeAsync(memoryStream, obj);
        return memoryStream.Length;
    }

    public async Task<RiderOrderNotificationDetailsViewModel?> GetOrderDetailsWithFoodAsync(Guid OrderId, CancellationToken cancellationToken)
    {
        var query = _context.Orders.AsNoTracking()
            .Where(o => o.Id == OrderId)
            .Select(o => new RiderOrderNotificationDetailsViewModel
            {
                OrderId = o.Id,
                RiderId = o.RiderId,
                KitchenId = o.KitchenId,
                RiderFee = o.DeliveryFee,
                OrderNumber = o.InvoiceNo,
                OrderAmount = o.GrandTotal,
                DeliveryAddress = o.CustomerAddress.Address,
                OrderDate = o.CreatedAt,
                KitchenName = o.Kitchen.Name,
                KitchenPhoneNo = o.Kitchen.PhoneNumber,
                KitchenAddress = o.Kitchen.Address,
                MapUrl = o.Kitchen.LongitudeLatitude == null ? "" : "https://www.google.com/maps/dir/" + o.Kitchen.LongitudeLatitude.Replace(" ", "") + "/" + o.CustomerAddress.LongitudeLatitude.Replace(" ", ""),
                Latitute = o.Kitchen.LongitudeLatitude ?? "",
                Longitute = o.CustomerAddress.LongitudeLatitude ?? "",
                foods = o.OrderFoodItems.Select(o => o.FoodItemId).ToHashSet(),
                OrderStatus = o.Status,
                shift = o.Rider != null ? o.Rider.Shift : default,
                // the members the rider's accept and out-for-delivery notifications read
                Id = o.Id,
                InvoiceNo = o.InvoiceNo,
                DeliveryFee = o.DeliveryFee,
                OrderFoods = o.OrderFoodItems.Select(f => f.FoodItemId).ToList(),
                Kitchen = new OrderNotificationKitchenViewModel { Id = o.Kitchen.Id, Name = o.Kitchen.Name, Image = o.Kitchen.Image, Geolocation = o.Kitchen.LongitudeLatitude, Address = o.Kitchen.Address, Rating = new OrderKitchenRatingViewModel(), DeviceToken = o.Kitchen.DeviceToken, Send_Push = o.Kitchen.User.Send_Push },
                Customer = new OrderNotificationDropToViewModel { Id = o.CustomerId, Address = o.CustomerAddress.Address, Geolocation = o.CustomerAddress.LongitudeLatitude, DeviceToken = o.Customer.DeviceToken, Send_Push = o.Customer.User.Send_Push },
                Rider = o.RiderId == null ? null : new OrderNotificationDropToViewModel { Id = o.Rider.Id, DeviceToken = o.Rider.DeviceToken, Send_Push = o.Rider.User.Send_Push }
            });
        return (await query.FirstOrDefaultAsync(cancellationToken));
    }

}
