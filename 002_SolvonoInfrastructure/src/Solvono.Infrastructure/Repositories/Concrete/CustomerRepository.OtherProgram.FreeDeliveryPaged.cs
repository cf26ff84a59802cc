/*
 * Two paged read queries for customers. One lists a customer's favourite kitchens with one image
 * link each. The other lists active delivery kitchens in two cities, measures each kitchen's
 * distance to the customer, and loads image and menu previews only for kitchens within a
 * configured limit. Both count the filtered set before building items, so the caller receives a
 * total along with the list.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

using StackExchange.Redis;

using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.FoodDelivery;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Kitchen.ViewModels;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Contexts;

using System.Linq.Expressions;
using Solvono.Shared.Extensions.Query;
using Solvono.Shared.Models.Pagination;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Extensions;

using Solvono.Infrastructure.Services.Caching.Abstract;
using Solvono.Infrastructure.Services.Files.Abstract;
using Solvono.DataObject.DTOs.Customer.Request;
using System.Linq;
using Solvono.Infrastructure.Services.Geolocation.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Kitchen.ViewModels;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.DataObject.Dtos.Kitchen.Owner.Response;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    public async Task<(List<FavouriteKitchensViewModel> Items, int TotalCount)> GetFavouriteKitchensPagedResponseAsync(
        PaginationFilter validFilter, bool asNoTracking, Expression<Func<FavouriteKitchen, bool>>? queryFilter = null, CancellationToken cancellationToken = default)
    {
        IQueryable<FavouriteKitchen> query = _context.FavouriteKitchens.Include(fav => fav.Kitchen)
                                                    .ThenInclude(k => k.KitchenImages)
                                                    .AsQueryable()
                                                    .ApplyTracking(asNoTracking);

        // A null filter becomes an always-true predicate, so every favourite row is kept.
        var filteredQuery = query.Where(queryFilter ?? (k => true));

        // The count is taken before paging, so it covers the whole filtered set rather than one
        // page.
        int totalCount = await filteredQuery.CountAsync(cancellationToken);

        // When nothing matches, the method returns at once with an empty list and skips the paged
        // query.
        if (totalCount == 0)
            return (new(), totalCount);

        // Paging is one-based. For page 3 with size 10, it skips 20 rows and takes 10. The image
        // is the first non-empty path, passed through the object storage service. A kitchen with
        // no images gets an empty string.
        var items = await filteredQuery.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize)
            .Select(c => new FavouriteKitchensViewModel()
            {
                Id = c.Id,
                KitchenId = c.Kitchen.Id,
                Name = c.Kitchen.Name,
                Image = c.Kitchen.KitchenImages.Any() ? c.Kitchen.KitchenImages.Where(s => !string.IsNullOrEmpty(s.Path)).Select(s => _objectStorageService.GetObject(s.Path, 30)).FirstOrDefault() : ""
            }).ToListAsync(cancellationToken);

        return (items, totalCount);
    }

    public async Task<(List<FreeDeliveryFoodsViewModel> Items, int TotalCount)> GetFreeDeliveryFoodsPagedResponseAsync(Guid? CustomerId
    , bool asNoTracking, Expression<Func<FoodItem, bool>>? queryFilter = null, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>>? orderBy = null
    , PaginationFilter validFilter = null, CancellationToken cancellationToken = default)
    {
        // Kitchens qualify only if their account is active and their settings enable both location
        // and delivery. Their area must also be in Ankara, or their area's courier area in
        // Istanbul. Each kitchen is projected with its working time as "open - close".
        IQueryable<FreeDeliveryFoodsViewModel> query = _context.Kitchens.Include(s => s.Area)
                                                    .ThenInclude(a => a.Courier)
                                                    .Where(s =>
                                                    s.Status == AccountStatus.Active &&
                                                    s.KitchenSetting.LocationOption &&
                                                    s.KitchenSetting.DeliveryOption &&
                                                    (s.Area.CityId == (int)CitiesType.Ankara ||
                                                    s.Area.Courier.Area.CityId == (int)CitiesType.Istanbul))
                                                    .Select(k => new FreeDeliveryFoodsViewModel
                                                    {
                                                        KitchenId = k.Id,
                                                        KitchenWorkingTime = $"{k.OpenTime} - {k.CloseTime}",
                                                        IsKitchenActive = k.WorkingStatus,
                                                        AreaFee = k.AreaFee,
                                                        MinimumOrderAmount = k.MinimumOrderAmount
                                                    })
                                                    .AsQueryable()
                                                    .ApplyTracking(asNoTracking);


        int totalCount = await query.CountAsync();

        // Distinct ids mean each kitchen's distance is computed only once.
        int[] idArray = query.Select(q => q.KitchenId).Distinct().ToArray();

        (int Index, double Distance)[] result = new (int Index, double Distance)[idArray.Length];
        for (int i = 0; i < idArray.Length; i++)
        {
            // Distances are awaited one kitchen at a time, and each is stored with its index into
            // idArray. CustomerId must have a value here.
            result[i] = (i, await GetMinimumDistanceAsync(_context.Kitchens, _context.Customers, CustomerId.Value, idArray[i], asNoTracking));
        }

        // The threshold comes from the DefaultSettings:MinimumDeliveryDistance setting.
        // double.Parse throws if the setting is missing or not a number.
        double minDistance = double.Parse(_configuration["DefaultSettings:MinimumDeliveryDistance"]);
        // For example, with a threshold of 5 and distances [2.0, 7.5, 4.9], indices 0 and 2 are
        // selected.
        int[] selectedIndexArray = result.Where(s => s.Distance <= minDistance).Select(k => k.Index).ToArray();
        // Every kitchen from the query is returned, but only the selected ones get an image and
        // menus below.
        var items = query.AsNoTracking().ToList();
        for (int i = 0; i < selectedIndexArray.Length; i++)
        {
            // The selected index maps back to a kitchen id, which then finds the matching item.
            var item = items.First(k => k.KitchenId == idArray[selectedIndexArray[i]]);
            item.Image = await GetKitchenImagePathAsync(item.KitchenId);
            item.Menus = await GetKitchenFoodPreviewListAsync(item.KitchenId, cancellationToken);
        }

        int totalKitchenCount = selectedIndexArray.Length;
        int totalFoodCount = items.Sum(item => item.Menus.Count);

        // The total is the number of kitchens in range plus the count of all menu entries. For
        // example, 2 kitchens with 3 and 4 menus give 9.
        totalCount = totalKitchenCount + totalFoodCount;

        return (items, totalCount);
    }
}
