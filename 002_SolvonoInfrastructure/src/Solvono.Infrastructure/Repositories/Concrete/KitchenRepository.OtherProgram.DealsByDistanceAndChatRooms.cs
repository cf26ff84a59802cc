/*
 * Reads kitchen data for listings and chat screens, sending each request to the database through
 * Entity Framework and, for the deal searches, finishing the work in memory. Both deal methods
 * filter food items in SQL, load the matching rows, and then compute each item's distance from the
 * newest kitchen address. They keep only items within range, sort by distance and page the sorted
 * list. The second deal method also groups the deals by kitchen before paging.
 * HaveLocationBeenChanged supplies a flag to both projections, and the chat methods count their
 * rows before running a second, paged query.
 */
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.QueryParams;
using Solvono.DataObject.Dtos.QueryParams;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums.Kitchen_Kitchen;
using Solvono.Shared.Enums.Main;
using Solvono.Shared.Extensions.LocationExtensions;
using Solvono.Shared.Extensions.SharedExtentions;
using Solvono.Shared.Models;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using LocationTypeResult = Solvono.DataObject.DTOs.Kitchen.LocationTypeResult;

namespace Solvono.Infrastructure.Repositories.Concrete;

/// <summary>
/// Each method here queries through _context across related sets (food items, images, chats,
/// orders) rather than only the Kitchen set.
/// </summary>
public class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    /// <summary>
    /// Returns one page of deals plus the total number of deals in range. The total is counted
    /// before paging, so it does not depend on PageNumber.
    /// </summary>
    public async Task<(List<AllDealsViewModel>, int count)> GetAllFoodDealsAsync(PaginationFilter validFilter, double userLat, double userLon, double maxDistanceInMeters, List<string> mainCategories, List<Priceing> pricingTypes, List<AvailabilityStatus> availabilityStatus, List<int>? kitchenIds, string? searchQuery, bool asNoTracking, Expression<Func<Kitchen, bool>>? queryFilter, CancellationToken cancellationToken)
    {
        // The filtered Include loads only the newest address per kitchen, so later client-side
        // calls to OrderByDescending(...).First() work on that single address. The category,
        // pricing and availability lists must contain values, because an empty list matches no
        // rows.
        IQueryable<FoodItem> baseQuery = _context.FoodItems
            .Include(x => x.Kitchen)
            .Include(x => x.Images)
            .Include(x => x.Kitchen.Attributes)
            .Include(x => x.FoodItemReviews)
            .Include(k => k.Kitchen.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1))
            .Where(e => e.Kitchen!.KitchenAdresses!.Any())
            .Where(f => f.MainCategory != null)
            .Where(x => mainCategories.Contains(x.MainCategory!))
            .Where(p => pricingTypes.Contains(p.Pricing))
            .Where(fi => availabilityStatus.Contains(fi.AvailabilityStatus));

        // A null list skips this filter, but an empty list excludes every item.
        if (kitchenIds != null)
            baseQuery = baseQuery.Where(e => kitchenIds.Contains(e.KitchenId));

        if(queryFilter != null)
        {
            // The Kitchen predicate cannot be applied to FoodItem directly, so it becomes a
            // correlated subquery. A food item stays only if its kitchen id appears among the
            // kitchens that match the predicate.
            var filteredKitchens = _context.Set<Kitchen>().Where(queryFilter);
            baseQuery = baseQuery.Where(f => filteredKitchens.Any(k => k.Id == f.KitchenId));
        }

        // EF translates Contains to a SQL LIKE/CHARINDEX test, so whether case matters depends on
        // the database collation.
        if (!string.IsNullOrWhiteSpace(searchQuery))
            baseQuery = baseQuery.Where(e => e.IngredientsText != null && e.IngredientsText.Contains(searchQuery!));

        // Everything before ToList runs in SQL, and everything after it runs in memory over all
        // matching rows. The distance filter runs after ToList because CalcDistance cannot be
        // translated into SQL.
        var filteredFoods = baseQuery
        .Where(k => k.Kitchen!.KitchenAdresses!
            .OrderByDescending(u => u.CreatedAt)
            .Take(1)
            .Any())
        .ToList() // Continue execution on client from here
        .Select(k => new
        {
            k,
            DistanceV = k.Kitchen!.KitchenAdresses!
            .OrderByDescending(u => u.CreatedAt)
            .Take(1).AsQueryable()
            .Select(x => new
            {
                Lat = x.Lat,
                Lng = x.Lon
            })
            .AsEnumerable() // Continue execution on client from here
            .Select(z => HelpersLocation.CalcDistance(userLat, userLon, (double)z.Lat, (double)z.Lng))
            .First()
        })
        .Where(x => x.DistanceV <= maxDistanceInMeters)
        .Select(k => new AllDealsViewModel
        {
            Id = k.k.Id,
            Title = k.k.Title,
            Description = k.k.Description,
            PricingType = k.k.Pricing,
            Distance = k.DistanceV,
            Price = k.k.ActualPrice,
            FleaMarketPrice = k.k.MarketPrice,
            ImageUrls = k.k.Images.Select(m => m.CloudinaryUrl).ToList(),
            Rating = k.k.FoodItemReviews != null && k.k.FoodItemReviews.Any()
                 ? k.k.FoodItemReviews.Average(r => r.Rating)
                 : 0.0M,
            Review = k.k.FoodItemReviews != null && k.k.FoodItemReviews.Any()
                 ? k.k.FoodItemReviews.Count
                 : 0,
            KitchenImage = k.k.Kitchen!.Logo,
            KitchenName = k.k.Kitchen!.Name,
            Attributes = k.k.Kitchen!.Attributes.Select(m => new Attr() { Name = m.Name, Id = m.Id, Logo = m.Logo }).ToList(),
            AvailabilityStatus = k.k.AvailabilityStatus,
            LocationType = k.k.Kitchen!.LocationType,
            PreOrder = k.k.Kitchen!.PreOrder,
            PreOrderDateAvailable = k.k.Kitchen!.PreOrderDateAvailable,
            PreOrderNoticeDate = k.k.Kitchen!.PreOrderNoticeDate,
            Halal = k.k.Kitchen.Halal,
            Lat = k.k.Kitchen!.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1).First().Lat,
            Lng = k.k.Kitchen!.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1).First().Lon,
            LocationHaveChanged = HaveLocationBeenChanged(k.k.CreatedAfterLocationModified!.HasValue && k.k.CreatedAfterLocationModified.Value,
                k.k.LocationUpdatedAt, k.k.CreatedAt, k.k.CreatedAfterLocationModified)
        })
        .OrderBy(e => e.Distance)
        .AsQueryable();

        // filteredFoods is an in-memory list wrapped with AsQueryable, so Count and Skip/Take here
        // are LINQ-to-Objects and do not query the database again.
        int count = filteredFoods.Count();

        if (count == 0)
            return (new List<AllDealsViewModel>(), 0);

        // Pages are numbered from one. For example, PageNumber 3 with PageSize 10 skips 20 deals
        // and takes the next 10.
        var items = filteredFoods
        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize).ToList();

        return (items, count);
    }
    /// <summary>
    /// Returns the same kind of deals as GetAllFoodDealsAsync, but grouped into one entry per
    /// kitchen location. The count and the paging apply to these groups, not to individual deals.
    /// </summary>
    public async Task<(List<KitchenMarketPlaceDistanceViewModel>, int count)> GetAllFoodDeals2Async(PaginationFilter validFilter, double userLat, double userLon, double maxDistanceInMeters, List<string> mainCategories, List<Priceing> pricingTypes, List<AvailabilityStatus> availabilityStatus, List<RequestType> requestTypes, List<int>? kitchenIds, string? searchQuery, bool asNoTracking, Expression<Func<Kitchen, bool>>? queryFilter, CancellationToken cancellationToken)
    {
        // This starts with the same SQL filters as the previous method. Only the location-type
        // filter below is added.
        IQueryable<FoodItem> baseQuery = _context.FoodItems
            .Include(x => x.Kitchen)
            .Include(x => x.Images)
            .Include(x => x.Kitchen.Attributes)
            .Include(x => x.FoodItemReviews)
            .Include(k => k.Kitchen.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1))
            .Where(e => e.Kitchen!.KitchenAdresses!.Any())
            .Where(f => f.MainCategory != null)
            .Where(x => mainCategories.Contains(x.MainCategory!))
            .Where(p => pricingTypes.Contains(p.Pricing))
            .Where(fi => availabilityStatus.Contains(fi.AvailabilityStatus));

        // If FoodTruck is in the list, only kitchens with a Mobile location type remain. Any other
        // list, including an empty one, keeps only kitchens whose type is not Mobile.
        if(requestTypes.Contains(RequestType.FoodTruck))
        {
            baseQuery = baseQuery.Where(k => k.Kitchen!.LocationType == LocationTypeResult.Mobile);
        }
        else
        {
            baseQuery = baseQuery.Where(k => k.Kitchen!.LocationType != LocationTypeResult.Mobile);
        }

        if (kitchenIds != null)
            baseQuery = baseQuery.Where(e => kitchenIds.Contains(e.KitchenId));

        if (queryFilter != null)
        {
            var filteredKitchens = _context.Set<Kitchen>().Where(queryFilter);
            baseQuery = baseQuery.Where(f => filteredKitchens.Any(k => k.Id == f.KitchenId));
        }

        if (!string.IsNullOrWhiteSpace(searchQuery))
            baseQuery = baseQuery.Where(e => e.IngredientsText != null && e.IngredientsText.Contains(searchQuery!));

        // The result is materialised with ToList at the end, because the GroupBy below runs over
        // these in-memory view models.
        var filteredFoodItems = baseQuery
        .Where(k => k.Kitchen!.KitchenAdresses!
            .OrderByDescending(u => u.CreatedAt)
            .Take(1)
            .Any())
        .ToList() // Continue execution on client from here
        .Select(k => new
        {
            fooditem = k,
            DistanceV = k.Kitchen!.KitchenAdresses!
            .OrderByDescending(u => u.CreatedAt)
            .Take(1).AsQueryable()
            .Select(x => new
            {
                Lat = x.Lat,
                Lng = x.Lon
            })
            .AsEnumerable() // Continue execution on client from here
            .Select(z => HelpersLocation.CalcDistance(userLat, userLon, (double)z.Lat, (double)z.Lng))
            .First()
        })
        .Where(x => x.DistanceV <= maxDistanceInMeters)
        .Select(k => new AllDealsViewModel
        {
            Id = k.fooditem.Id,
            Title = k.fooditem.Title,
            Description = k.fooditem.Description,
            PricingType = k.fooditem.Pricing,
            Distance = k.DistanceV,
            Price = k.fooditem.ActualPrice,
            FleaMarketPrice = k.fooditem.MarketPrice,
            ImageUrls = k.fooditem.Images.Select(m => m.CloudinaryUrl).ToList(),
            Rating = k.fooditem.FoodItemReviews != null && k.fooditem.FoodItemReviews.Any()
                 ? k.fooditem.FoodItemReviews.Average(r => r.Rating)
                 : 0.0M,
            Review = k.fooditem.FoodItemReviews != null && k.fooditem.FoodItemReviews.Any()
                 ? k.fooditem.FoodItemReviews.Count
                 : 0,
            KitchenImage = k.fooditem.Kitchen!.Logo,
            KitchenName = k.fooditem.Kitchen!.Name,
            Attributes = k.fooditem.Kitchen!.Attributes.Select(m => new Attr() { Name = m.Name, Id = m.Id, Logo = m.Logo }).ToList(),
            AvailabilityStatus = k.fooditem.AvailabilityStatus,
            LocationType = k.fooditem.Kitchen!.LocationType,
            PreOrder = k.fooditem.Kitchen!.PreOrder,
            PreOrderDateAvailable = k.fooditem.Kitchen!.PreOrderDateAvailable,
            PreOrderNoticeDate = k.fooditem.Kitchen!.PreOrderNoticeDate,
            Halal = k.fooditem.Kitchen.Halal,
            Lat = k.fooditem.Kitchen!.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1).First().Lat,
            Lng = k.fooditem.Kitchen!.KitchenAdresses!.OrderByDescending(u => u.CreatedAt).Take(1).First().Lon,
            LocationHaveChanged = HaveLocationBeenChanged(k.fooditem.CreatedAfterLocationModified!.HasValue && k.fooditem.CreatedAfterLocationModified.Value, k.fooditem.LocationUpdatedAt, k.fooditem.CreatedAt, k.fooditem.CreatedAfterLocationModified)
        })
        .OrderBy(e => e.Distance)
        .ToList();


        // Deals are grouped by kitchen name and newest coordinates, so two kitchens with the same
        // name at the same point end up in one group. All deals in a group share those
        // coordinates, so Average returns their common distance. Each deal is copied into a new
        // view model, but the new one still points to the same ImageUrls and Attributes lists.
        var kitchenMarketplace = filteredFoodItems
        .GroupBy(x => new { x.KitchenName, x.Lat, x.Lng })
        .Select(g => new KitchenMarketPlaceDistanceViewModel
        {
            Name = g.Key.KitchenName,
            Lat = g.Key.Lat,
            Lng = g.Key.Lng,
            Distance = g.Average(f => f.Distance),
            AllDeals = g.Select(f => new AllDealsViewModel
            {
                Id = f.Id,
                Title = f.Title,
                Description = f.Description,
                PricingType = f.PricingType,
                Distance = f.Distance,
                Price = f.Price,
                FleaMarketPrice = f.FleaMarketPrice,
                ImageUrls = f.ImageUrls,
                Rating = f.Rating,
                Review = f.Review,
                KitchenImage = f.KitchenImage,
                KitchenName = f.KitchenName,
                Attributes = f.Attributes,
                AvailabilityStatus = f.AvailabilityStatus,
                LocationType = f.LocationType,
                PreOrder = f.PreOrder,
                PreOrderDateAvailable = f.PreOrderDateAvailable,
                PreOrderNoticeDate = f.PreOrderNoticeDate,
                Halal = f.Halal,
                Lat = f.Lat,
                Lng = f.Lng,
                LocationHaveChanged = f.LocationHaveChanged
            }).ToList()
        })
        .OrderBy(e => e.Distance)
        .AsQueryable();

        // This counts kitchen groups, not deals. For example, 12 deals spread over 4 kitchens give
        // a count of 4.
        int count = kitchenMarketplace.Count();

        if (count == 0)
            return (new List<KitchenMarketPlaceDistanceViewModel>(), 0);

        var items = kitchenMarketplace
        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize).ToList();

        return (items, count);
    }
    /// <summary>
    /// Finds the food item that owns the given image and returns that image together with how many
    /// images the item has. Three queries run one after another: one looks up the owning item id,
    /// one counts that item's images, and one fetches the image itself.
    /// </summary>
    public async Task<(FoodItem_Image, int)> GetFoodImageAndItsCountAsync(Guid FoodImageId, CancellationToken cancellationToken)
    {
        var FoodItemId = await _context.FoodItem_Images
        .Where(f => f.Id == FoodImageId)
        .Select(f => f.FoodItemId)
        .FirstOrDefaultAsync(cancellationToken);

        var foodImages = _context.FoodItem_Images
            .Where(f => f.FoodItemId == FoodItemId);

        // The count is taken over every image of the owning item, including the requested one.
        var count = await foodImages
            .CountAsync();

        // FirstOrDefaultAsync returns null when no image has this id, and the null-forgiving
        // operator does not change that, so callers may still receive null.
        var foodImage = await foodImages
            .FirstOrDefaultAsync(n => n.Id == FoodImageId, cancellationToken);

        return (foodImage!, count);
    }
    /// <summary>
    /// Decides the LocationHaveChanged flag for a deal and returns it as dynamic, which holds a
    /// boxed bool. A true CreatedAfterLocationModified takes priority and returns true. Otherwise
    /// the result is true only when LocationUpdated is set and LocationUpdatedAt is later than the
    /// item's creation time.
    /// </summary>
    dynamic HaveLocationBeenChanged(bool LocationUpdated, DateTime? LocationUpdatedAt, DateTime FoodItemCreatedAt, bool? CreatedAfterLocationModified)
    {
        if(CreatedAfterLocationModified != null && CreatedAfterLocationModified.Value)
        {
            return true;
        }
        else if(LocationUpdated)
        {
            // For example, with LocationUpdated true, an item created at 09:00 and a location
            // updated at 10:00 on the same day, the result is true. If the update happened at
            // 08:00, the method falls through and returns false.
            if(LocationUpdatedAt != null && LocationUpdatedAt.HasValue && (LocationUpdatedAt.Value > FoodItemCreatedAt))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns one page of chat-history messages, newest first, along with the total count before
    /// paging.
    /// </summary>
    public async Task<(List<ChattingViewModel>, int count)> GetCustomerChattingHistoryAsync(Expression<Func<KitchenCustomerChatHistory, bool>>? queryFilter, PaginationFilter validFilter, bool asNoTracking, CancellationToken cancellationToken)
    {
        var baseQuery = _context.KitchenCustomerChatHistories.AsQueryable();
        // ApplyTracking is given the asNoTracking flag, so how the returned entities are tracked
        // is decided by that extension.
        baseQuery = baseQuery.ApplyTracking(asNoTracking);

        // A null filter becomes a predicate that is always true, so every history row is included.
        baseQuery = baseQuery.Where(queryFilter ?? (k => true));

        // When the count is zero, the method returns early and the paged query below never runs.
        var count = await baseQuery.CountAsync(cancellationToken);

        if (count == 0) return (new List<ChattingViewModel>(), 0);

        // Projecting before ordering means only the four mapped columns are read from the
        // database. The descending CreatedAt order puts the newest messages on page one.
        var chats = await baseQuery.Select(k => new ChattingViewModel
        {
            Id = k.Id,
            Mode = k.Mode,
            Message = k.Message,
            CreatedAt = k.CreatedAt
        })
        .OrderByDescending(u => u.CreatedAt)
        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
        .Take(validFilter.PageSize)
        .ToListAsync(cancellationToken);

        return (chats, count);
    }
    /// <summary>
    /// Returns one page of chat rooms with user details and recent messages, sorted so that rooms
    /// with the most unread messages come first.
    /// </summary>
    public async Task<(List<ChatUsersViewModel>, int count)> GetKitchenCustomerChatRoomListAsync(Expression<Func<KitchenCustomerChat, bool>>? queryFilter, PaginationFilter validFilter, bool asNoTracking, CancellationToken cancellationToken)
    {
        var baseQuery = _context.KitchenCustomerChats.AsQueryable();
        baseQuery = baseQuery.ApplyTracking(asNoTracking);

        baseQuery = baseQuery.Where(queryFilter ?? (k => true));

        // The count is taken over the filtered rooms before paging, and a zero count skips the
        // projection query.
        var count = await baseQuery.CountAsync(cancellationToken);

        if (count == 0) return (new List<ChatUsersViewModel>(), 0);

        //Per User
        var chatUsers = await baseQuery.Select(k => new ChatUsersViewModel
        {
            Id = k.User!.Id,
            KitchenId = k.Kitchen!.Id,
            PhoneNumber = k.User!.PhoneNumber,
            Name = k.User!.Name,
            AvatarBase64Url = k.User!.AvatarBase64Url,
            UnreadCount = k.UnreadCount,
            LastMessage = k.Chats.OrderByDescending(u => u.CreatedAt).Select(chat => new ChatViewModel
            {
                Id = chat.Id,
                UserId = chat.UserId,
                Message = chat.Message,
                IsRead = chat.IsRead,
                CreatedAt = chat.CreatedAt,
                ChatSender = chat.ChatSender,
                OrderStatus = !chat.ChatSender.HasValue || chat.ChatSender == false
                    ? _context.Orders.Where(o => o.Id == chat.OrderId).Select(o => o.OrderStatus).FirstOrDefault()
                    : new OrderStatus(),
                Image = chat.Image,
                OrderId = chat.OrderId,
                PhoneNumber = k.User!.PhoneNumber
            }).FirstOrDefault(),
            Last5Messages = k.Chats.OrderByDescending(u => u.CreatedAt).Select(chat => new ChatViewModel
            {
                Id = chat.Id,
                UserId = chat.UserId,
                Message = chat.Message,
                IsRead = chat.IsRead,
                CreatedAt = chat.CreatedAt,
                ChatSender = chat.ChatSender,
                OrderStatus = !chat.ChatSender.HasValue || chat.ChatSender == false
                    ? _context.Orders.Where(o => o.Id == chat.OrderId).Select(o => o.OrderStatus).FirstOrDefault()
                    : new OrderStatus(),
                Image = chat.Image,
                OrderId = chat.OrderId,
                PhoneNumber = k.User!.PhoneNumber
            }).ToList()
        }).OrderByDescending(u => u.UnreadCount)
        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
        .Take(validFilter.PageSize)
        .ToListAsync(cancellationToken);

        // The count covers every room that matches the filter, while chatUsers holds only the
        // requested page.
        return (chatUsers, count);
    }
}
