/*
 * Read queries behind the kitchen dashboard, kitchen chats, the nearby-rider lookup, super-admin
 * kitchen screens and revenue reports, all built on _context with Entity Framework. The paged
 * methods share one shape: apply the filter, count every match, then order, page and project, and
 * return the page together with that total. Location work parses the comma-separated text stored
 * on kitchens and riders through TryParseLocation, then runs distance or polygon tests in memory
 * on rows already loaded. Report methods build on DeliveredOrders and fold amounts into seven
 * weekday buckets with RevenueByDayOfWeek.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete;

// Members of IKitchenRepository for this program's entities
public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    // The deal answers (GetDealAsync, GetDealsAsync) show the deal's own dates and image
    static KitchenRepository()
    {
        // Mapster's generic TypeAdapterConfig writes to its global settings, so these rules apply
        // wherever a Deal is adapted to these models. The static constructor registers them once,
        // before the first KitchenRepository is used. From, To and Image feed StartDateTime,
        // EndDateTime and ImagePath, and other properties still map by matching name.
        TypeAdapterConfig<Deal, DealsViewModel>.NewConfig().Map(d => d.StartDateTime, s => s.From).Map(d => d.EndDateTime, s => s.To).Map(d => d.ImagePath, s => s.Image);
        // The list model gets the same date rules but no image rule.
        TypeAdapterConfig<Deal, AllDealsViewModel>.NewConfig().Map(d => d.StartDateTime, s => s.From).Map(d => d.EndDateTime, s => s.To);
    }

    #region Kitchen dashboard

    public async Task<(List<DashboardNewOrActiveOrdersViewModel>, int)> GetAllNewOrActiveOrdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        // A null filter becomes an always-true predicate, so passing null lists every order.
        var query = _context.Orders.ApplyTracking(asNoTracking).Where(queryFilter ?? (o => true));
        // The count is taken before ordering and paging, so it is the total number of matches, not
        // the page length.
        int count = await query.CountAsync(cancellationToken);
        query = orderBy != null ? orderBy(query) : query.OrderByDescending(o => o.CreatedAt);

        // OrderName is the name of whichever order line the database returns first, since nothing
        // orders that subquery. ItemsCount counts order lines, not their quantities.
        var orders = await query.ApplyPagination(validFilter).Select(o => new DashboardNewOrActiveOrdersViewModel
        {
            Id = o.Id,
            InvoiceNo = o.InvoiceNo,
            OrderStatus = o.Status,
            CustomerName = o.Customer.User.Name,
            OrderName = o.OrderFoodItems.Select(f => f.FoodItemName).FirstOrDefault(),
            ItemsCount = o.OrderFoodItems.Count,
            SubTotal = o.SubTotal,
            GrandTotal = o.GrandTotal,
            CreatedAt = o.CreatedAt
        }).ToListAsync(cancellationToken);

        return (orders, count);
    }

    public async Task<(List<KitchenTopPicksViewModel>, int)> GetKitchensPopularFoodsAsync(KitchenDashboardFilterDto kitchenDashboardFilterDto, Expression<Func<FoodItem, bool>> queryFilter, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var start = kitchenDashboardFilterDto.StartDate;
        var end = kitchenDashboardFilterDto.EndDate;
        // delivered is never run on its own; it is inlined into each subquery below. Only the date
        // parts are compared, so both end days count in full: with EndDate 7 March 09:00, an order
        // delivered at 7 March 23:30 is included.
        var delivered = _context.OrderFoodItems.Where(i => i.Order.Status == OrderStatus.Delivered && i.Order.CreatedAt.Date >= start.Value.Date && i.Order.CreatedAt.Date <= end.Value.Date);
        // A food is listed only if it has at least one delivered line in the window.
        var query = _context.FoodItems.ApplyTracking(asNoTracking).Where(queryFilter ?? (f => true))
            .Where(f => delivered.Any(i => i.FoodItemId == f.Id));
        int count = await query.CountAsync(cancellationToken);
        // The default ranking is total delivered quantity, highest first; lines with quantities 2,
        // 1 and 4 give the food a score of 7.
        query = orderBy != null ? orderBy(query) : query.OrderByDescending(f => delivered.Where(i => i.FoodItemId == f.Id).Sum(i => i.Quantity));

        // Price is the smallest size-variant amount, or the type's default when the food has no
        // variants. Image is the path of the first image row returned.
        var foods = await query.ApplyPagination(validFilter).Select(f => new KitchenTopPicksViewModel
        {
            Id = f.Id,
            Name = f.Name,
            Description = f.Description,
            Ingredients = f.Ingredients,
            Price = f.SizeVariants.OrderBy(s => s.Amount).Select(s => s.Amount).FirstOrDefault(),
            Image = f.FoodItem_Images.Select(i => i.Path).FirstOrDefault(),
            OrderedQuantity = delivered.Where(i => i.FoodItemId == f.Id).Sum(i => i.Quantity)
        }).ToListAsync(cancellationToken);

        // This runs in memory after paging, so storage is only called for foods on this page.
        // Empty paths become "" and are never passed to GetObject.
        foods.ForEach(f => f.Image = string.IsNullOrEmpty(f.Image) ? "" : _objectStorageService.GetObject(f.Image, 30));
        return (foods, count);
    }

    #endregion

    #region Chat

    public async Task<(List<ChatUsersViewModel>, int)> GetKitchenChatCustomers(Expression<Func<KitchenCustomerChat, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        // The filter goes straight to Where with no null fallback, so callers must supply one.
        var query = _context.KitchenCustomerChats.ApplyTracking(asNoTracking).Where(queryFilter);
        int count = await query.CountAsync(cancellationToken);
        // Chats are ordered by when the chat was created, not by their latest message. Id is the
        // customer's id and ChatId the chat's own id. A chat with no history rows gets a null
        // LastMessage and a MessageCount of 0.
        var records = await query.OrderByDescending(c => c.CreatedAt).ApplyPagination(validFilter).Select(c => new ChatUsersViewModel
        {
            Id = c.CustomerId,
            ChatId = c.Id,
            ChatName = c.Customer.Name,
            LastMessage = _context.KitchenCustomerChatHistories.Where(h => h.KitchenCustomerChatId == c.Id).OrderByDescending(h => h.CreatedAt).Select(h => h.Message).FirstOrDefault(),
            MessageCount = _context.KitchenCustomerChatHistories.Count(h => h.KitchenCustomerChatId == c.Id),
            CreatedAt = c.CreatedAt
        }).ToListAsync(cancellationToken);
        return (records, count);
    }

    public async Task<(List<ChatUsersViewModel>, int)> GetKitchenChatRiders(Expression<Func<KitchenRiderChat, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var query = _context.KitchenRiderChats.ApplyTracking(asNoTracking).Where(queryFilter);
        int count = await query.CountAsync(cancellationToken);
        // Same shape as the customer list, but the last message and the count come through the
        // chat's own history collection.
        var records = await query.OrderByDescending(c => c.CreatedAt).ApplyPagination(validFilter).Select(c => new ChatUsersViewModel
        {
            Id = c.RiderId,
            ChatId = c.Id,
            ChatName = c.Rider.Name,
            LastMessage = c.KitchenRiderChatHistories.OrderByDescending(h => h.CreatedAt).Select(h => h.Message).FirstOrDefault(),
            MessageCount = c.KitchenRiderChatHistories.Count,
            CreatedAt = c.CreatedAt
        }).ToListAsync(cancellationToken);
        return (records, count);
    }

    public async Task<(List<ChattingViewModel>, int)> GetKitchenChatCustomerHistory(Expression<Func<KitchenCustomerChatHistory, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var query = _context.KitchenCustomerChatHistories.ApplyTracking(asNoTracking).Where(queryFilter);
        int count = await query.CountAsync(cancellationToken);
        // Newest first, so page 1 holds the most recent messages. Mode is sent as the enum
        // member's name.
        var records = await query.OrderByDescending(h => h.CreatedAt).ApplyPagination(validFilter)
            .Select(h => new ChattingViewModel { Id = h.Id, Message = h.Message, Mode = h.Mode.ToString(), CreatedAt = h.CreatedAt })
            .ToListAsync(cancellationToken);
        return (records, count);
    }

    public async Task<(List<ChattingViewModel>, int)> GetKitchenChatRiderHistory(Expression<Func<KitchenRiderChatHistory, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var query = _context.KitchenRiderChatHistories.ApplyTracking(asNoTracking).Where(queryFilter);
        int count = await query.CountAsync(cancellationToken);
        var records = await query.OrderByDescending(h => h.CreatedAt).ApplyPagination(validFilter)
            .Select(h => new ChattingViewModel { Id = h.Id, Message = h.Message, Mode = h.Mode.ToString(), CreatedAt = h.CreatedAt })
            .ToListAsync(cancellationToken);
        return (records, count);
    }

    #endregion

    #region Riders near by

    public async Task<List<NearRidersViewModel>> GetNearByRiders(KitchenNearRidersDto kitchenNearRidersDto, CancellationToken cancellationToken = default)
    {
        // The kitchen's position is reached through the order. An unknown OrderId yields null,
        // which TryParseLocation rejects, so the method returns an empty list.
        var kitchenLocation = await _context.Orders.Where(o => o.Id == kitchenNearRidersDto.OrderId).Select(o => o.Kitchen.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);
        if (!TryParseLocation(kitchenLocation, out var kitchenLat, out var kitchenLng))
            return new List<NearRidersViewModel>();

        // Only riders who are online, available and have a location are fetched, with just the
        // four fields needed. The rest runs in memory because the text location cannot be measured
        // inside the query.
        var riders = await _context.Riders.AsNoTracking()
            .Where(r => r.Is_Online && r.IsAvailable && r.LongitudeLatitude != null)
            .Select(r => new { r.Id, r.LongitudeLatitude, r.DeviceToken, r.User.Send_Push })
            .ToListAsync(cancellationToken);

        // Riders whose location does not parse are dropped. The others are measured from the
        // kitchen with HaversineDistance, kept within RadiusInKm, and the closest MaxRiders are
        // returned: with radius 5 and MaxRiders 2, riders at 1.2, 3.4, 4.8 and 7.0 give the first
        // two.
        return riders
            .Select(r => new { Rider = r, Ok = TryParseLocation(r.LongitudeLatitude, out var lat, out var lng), Lat = lat, Lng = lng })
            .Where(r => r.Ok)
            .Select(r => new { r.Rider, Distance = ZoneVerifyHelper.HaversineDistance(kitchenLat, kitchenLng, r.Lat, r.Lng) })
            .Where(r => r.Distance <= kitchenNearRidersDto.RadiusInKm)
            .OrderBy(r => r.Distance)
            .Take(kitchenNearRidersDto.MaxRiders)
            .Select(r => new NearRidersViewModel { Id = r.Rider.Id, DeviceToken = r.Rider.DeviceToken, Send_Push = r.Rider.Send_Push })
            .ToList();
    }

    // "latitude,longitude" as kitchens and riders store it
    private static bool TryParseLocation(string location, out double latitude, out double longitude)
    {
        // Both outputs are reset first, so they are 0 whenever parsing fails part-way.
        latitude = longitude = 0;
        // A null location becomes "", which splits into one part and fails the two-part check.
        // Each part is parsed in the current culture.
        var parts = (location ?? "").Trim().Split(',');
        return parts.Length == 2 && double.TryParse(parts[0], out latitude) && double.TryParse(parts[1], out longitude);
    }

    #endregion

    #region Super admin

    // The kitchen list as KitchenRepository.KitchenList.cs pages it
    public async Task<(List<KitchenDetailDto>, int)> GetAllKitchenWithCountAsync(Expression<Func<Kitchen, bool>> queryFilter, Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        // Only reorders the arguments; filtering, ordering and counting happen in
        // GetAllKitchenPaginated.
        return await GetAllKitchenPaginated(validFilter, asNoTracking, queryFilter, orderBy, cancellationToken);
    }

    public async Task<KitchenViewModel> GetKitchenData(Guid kitchenId, CancellationToken cancellationToken = default)
    {
        // Returns null when no kitchen has this id. Owner name, email, number and status come from
        // the linked user, Commission comes from Commisiion, and both CreatedAt and Date hold the
        // creation time.
        return await _context.Kitchens.AsNoTracking().Where(k => k.Id == kitchenId).Select(k => new KitchenViewModel
        {
            Id = k.Id,
            KitchenName = k.Name,
            OwnerName = k.User.Name,
            FirstName = k.FirstName,
            MiddleName = k.MiddleName,
            LastName = k.LastName,
            Email = k.User.Email,
            SolvonoNumber = k.User.SolvonoNumber,
            PhoneNumber = k.PhoneNumber,
            License = k.License,
            Address = k.Address,
            City = k.City,
            State = k.State,
            Country = k.Country,
            LongitudeLatitude = k.LongitudeLatitude,
            Biography = k.Biography,
            Commission = k.Commisiion,
            Status = k.User.Status.ToString(),
            CreatedAt = k.CreatedAt,
            Date = k.CreatedAt
        }).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<List<KitchenDDLDto>> GetKitchenDDL(CancellationToken cancellationToken = default)
    {
        return await _context.Kitchens.AsNoTracking().OrderBy(k => k.Name)
            .Select(k => new KitchenDDLDto { Id = k.Id, Name = k.Name }).ToListAsync(cancellationToken);
    }

    public async Task<List<KitchensWithInGeofenceVM>> GetKitchensWithinGeofence(double minLat, double maxLat, double minLng, double maxLng, CancellationToken cancellationToken)
    {
        // Every kitchen with a location is loaded, because its text coordinates cannot be compared
        // as numbers in the query.
        var kitchens = await _context.Kitchens.AsNoTracking().Where(k => k.LongitudeLatitude != null)
            .Select(k => new KitchensWithInGeofenceVM { Id = k.Id, Name = k.Name, Image = k.Image, LongitudeLatitude = k.LongitudeLatitude, CreatedAt = k.CreatedAt })
            .ToListAsync(cancellationToken);

        // Keeps points inside the rectangle, with every bound inclusive. Locations that do not
        // parse are dropped.
        return kitchens.Where(k => TryParseLocation(k.LongitudeLatitude, out var lat, out var lng)
                                   && lat >= minLat && lat <= maxLat && lng >= minLng && lng <= maxLng).ToList();
    }

    public async Task<List<KitchensWithInGeofenceVM>> GetKitchensWithinGeofenceAsync(Guid geofenceId, CancellationToken cancellationToken)
    {
        // Ordering by Id fixes the vertex order the polygon test depends on. A geofence with no
        // coordinates yields no kitchens.
        var coordinates = await _context.Coordinates.AsNoTracking().Where(c => c.GeofenceId == geofenceId).OrderBy(c => c.Id).ToListAsync(cancellationToken);
        if (coordinates.Count == 0)
            return new List<KitchensWithInGeofenceVM>();

        // The polygon's bounding box is a first cut through GetKitchensWithinGeofence, run before
        // the exact test.
        var kitchens = await GetKitchensWithinGeofence(coordinates.Min(c => c.Lattitude), coordinates.Max(c => c.Lattitude),
            coordinates.Min(c => c.Longitude), coordinates.Max(c => c.Longitude), cancellationToken);

        // Vertices become (latitude, longitude) pairs of double for IsInsidePolygon. Each location
        // is parsed again because the view model keeps only the text.
        var polygon = coordinates.Select(c => ((double)c.Lattitude, (double)c.Longitude)).ToList();
        return kitchens.Where(k => TryParseLocation(k.LongitudeLatitude, out var lat, out var lng) && ZoneVerifyHelper.IsInsidePolygon(polygon, lat, lng)).ToList();
    }

    #endregion

    #region Reports

    public async Task<List<Top5KitchenWithLowestTimeToPrepareMealCountDto>> GetTop5KitchensWithLowestCookingTimeAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Both date bounds are optional and inclusive. The int cast truncates each kitchen's
        // average CookingTime, so 12.7 becomes 12. The five lowest averages are returned, or fewer
        // when fewer kitchens have delivered orders.
        return await _context.Orders.AsNoTracking()
            .Where(o => o.Status == OrderStatus.Delivered
                        && (!startDate.HasValue || o.CreatedAt >= startDate.Value) && (!endDate.HasValue || o.CreatedAt <= endDate.Value))
            .GroupBy(o => new { o.KitchenId, o.Kitchen.Name })
            .Select(g => new Top5KitchenWithLowestTimeToPrepareMealCountDto
            {
                KitchenId = g.Key.KitchenId,
                KitchenName = g.Key.Name,
                AverageCookingTime = (int)g.Average(o => o.CookingTime)
            })
            .OrderBy(k => k.AverageCookingTime).Take(5)
            .ToListAsync(cancellationToken);
    }

    public async Task<ExpandoObject> GetKitchenRevenueGraphAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
    {
        // Six days before today's UTC midnight, so the window covers seven calendar days including
        // today. On a Wednesday it starts at the previous Thursday, 00:00.
        var lastWeekStart = DateTime.UtcNow.Date.AddDays(-6);
        // This reads wallet transactions of every wallet, and the dto range does not apply to it.
        var lastWeek = await _context.WalletTransactions.AsNoTracking().Where(wt => wt.TransactionDate >= lastWeekStart).ToListAsync(cancellationToken);
        var lastWeekRevenueByDay = RevenueByDayOfWeek(lastWeek.Select(wt => (wt.TransactionDate, wt.Amount)));

        // Totals are summed per calendar date within the dto range, oldest first. EndDate is
        // compared with full timestamps, so an EndDate at midnight leaves out the rest of that
        // day.
        var response = await _context.WalletTransactions.AsNoTracking()
            .Where(wt => wt.TransactionDate >= dto.StartDate && wt.TransactionDate <= dto.EndDate)
            .GroupBy(wt => wt.TransactionDate.Date)
            .Select(group => new { Date = group.Key, Progress = group.Sum(wt => wt.Amount) })
            .OrderBy(g => g.Date)
            .ToListAsync(cancellationToken);

        // The ExpandoObject carries two differently shaped results under the keys LastWeekRevenue
        // and RevenueGraph.
        var expando = new ExpandoObject();
        expando.TryAdd("LastWeekRevenue", lastWeekRevenueByDay);
        expando.TryAdd("RevenueGraph", response);
        return expando;
    }

    public async Task<ExpandoObject> GetKitchenRevenueByIdAsync(Guid kitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Only the creation time and GrandTotal are loaded; grouping by weekday happens in memory.
        var orders = await DeliveredOrders(kitchenId, startDate, endDate).Select(o => new { o.CreatedAt, o.GrandTotal }).ToListAsync(cancellationToken);
        var expando = new ExpandoObject();
        expando.TryAdd("Revenue", RevenueByDayOfWeek(orders.Select(o => (o.CreatedAt, o.GrandTotal))));
        return expando;
    }

    public async Task<decimal> GetKitchenRevenueAsync(Guid kitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        return await DeliveredOrders(kitchenId, startDate, endDate).SumAsync(o => o.GrandTotal, cancellationToken);
    }

    public async Task<decimal> GetTotalEarningByKitchenIdAsync(Guid KitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        // Only transactions tied to one of this kitchen's orders and posted to the wallet of the
        // kitchen's own user count, so money moved to other wallets for the same order is left
        // out. Date bounds are optional, inclusive and checked against TransactionDate.
        return await _context.WalletTransactions.AsNoTracking()
            .Where(wt => wt.Order != null && wt.Order.KitchenId == KitchenId && wt.Wallet.UserId == wt.Order.Kitchen.UserId
                         && (!startDate.HasValue || wt.TransactionDate >= startDate.Value) && (!endDate.HasValue || wt.TransactionDate <= endDate.Value))
            .SumAsync(wt => wt.Amount, cancellationToken);
    }

    public async Task<CustomerDetailsByKitchenId> GetCustomerCountByKitchenIdAsync(Guid kitchenId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default)
    {
        // Each customer counts once, however many delivered orders they have in the range.
        var count = await DeliveredOrders(kitchenId, startdate, enddate).Select(o => o.CustomerId).Distinct().CountAsync(cancellationToken);
        return new CustomerDetailsByKitchenId { KitchenId = kitchenId, CustomerCount = count };
    }

    public async Task<CustomerDetailsByKitchenId> GetReturningCustomerCountByKitchenIdAsync(Guid kitchenId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default)
    {
        // Counts customers with more than one delivered order in the range; customers with 3, 1
        // and 2 orders give 2.
        var count = await DeliveredOrders(kitchenId, startdate, enddate).GroupBy(o => o.CustomerId).CountAsync(g => g.Count() > 1, cancellationToken);
        return new CustomerDetailsByKitchenId { KitchenId = kitchenId, CustomerCount = count };
    }

    private IQueryable<Order> DeliveredOrders(Guid kitchenId, DateTime? startDate, DateTime? endDate)
    {
        // Bounds are optional, inclusive and checked against the order's creation time. The query
        // is only composed here, and each caller runs it.
        return _context.Orders.AsNoTracking().Where(o => o.KitchenId == kitchenId && o.Status == OrderStatus.Delivered
            && (!startDate.HasValue || o.CreatedAt >= startDate.Value) && (!endDate.HasValue || o.CreatedAt <= endDate.Value));
    }

    private static List<DashboarRevenue> RevenueByDayOfWeek(IEnumerable<(DateTime Date, decimal Amount)> amounts)
    {
        // All seven days are seeded at 0, Sunday to Saturday as Enum.GetValues returns them, so
        // days with no amounts still appear.
        var byDay = Enum.GetValues<DayOfWeek>().ToDictionary(day => day, day => new DashboarRevenue { DaysOfWeeks = day.ToString(), Progress = 0m });
        // Amounts are bucketed by weekday alone, so different weeks merge: 10 on one Monday and 5
        // on the next give Monday 15.
        foreach (var group in amounts.GroupBy(a => a.Date.DayOfWeek))
            byDay[group.Key].Progress = group.Sum(a => a.Amount);
        return byDay.Values.ToList();
    }

    #endregion
}
