/*
 * Ranks food items by popularity and returns one page of them along with a total count. A
 * food-item query is built from the optional filter and ordering, then projected in the database
 * to per-item figures. It is limited to items that have been ordered, counted, and then sorted,
 * paged and loaded. Only after loading is each row mapped to a view model, where image paths go
 * through the object storage service and ratings are truncated.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<(List<KitchenTopPicksViewModel> dataList, int recordsTotal)> GetKitchenTopPicks(
        PaginationFilter validFilter,
        Expression<Func<FoodItem, bool>>? queryFilter = null,
        Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>>? orderBy = null,
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<FoodItem> query = _context.FoodItems.AsQueryable();

        if (asNoTracking)
            query = query.AsNoTracking();

        if (queryFilter != null)
            query = query.Where(queryFilter);

        if (orderBy != null)
            query = orderBy(query);

        // Price is the lowest size-variant amount. TotalOrders counts distinct orders that contain
        // any size variant of the item, so an order with two sizes of it counts once. Review count
        // and average rating come from the orders of the item's kitchen, so all items of one
        // kitchen share them; with no reviews the average is 0.
        var preQuery = query.Select(f => new
        {
            f.Id,
            f.Name,
            f.Ingredients,
            f.Description,
            f.GstTaxPercentage,
            FoodImagePath = f.FoodItem_Images
                .Where(img => !string.IsNullOrEmpty(img.Path))
                .Select(img => img.Path)
                .FirstOrDefault(),
            Price = f.SizeVariants.OrderBy(sv => sv.Amount).Select(sv => sv.Amount).FirstOrDefault(),
            TotalOrders = _context.OrderFoodItems
                .Join(
                    _context.SizeVariants,
                    of => of.SizeVariantId,
                    sv => sv.Id,
                    (of, sv) => new { of, sv })
                .Where(joined => joined.sv.FoodItemId == f.Id)
                .Select(joined => joined.of.OrderId)
                .Distinct()
                .Count(),
            ReviewCount = f.Category.Kitchen.Orders.Count(o => o.CustomerOrderReview != null),
            AverageRating = f.Category.Kitchen.Orders.Where(o => o.CustomerOrderReview != null)
                .Average(o => (double?)o.CustomerOrderReview.Rating) ?? 0
        });

        preQuery = preQuery.Where(f => f.TotalOrders > 0);

        // This count is taken after the ordered-items filter but before paging, so it covers all
        // pages.
        var recordsTotal = await preQuery.CountAsync(cancellationToken);

        if (recordsTotal == 0)
            return ([], 0);

        // Page 3 with a page size of 10 skips 20 rows and takes 10. The rating is truncated, not
        // rounded: 4.5678 becomes 4.56.
        var response = (await preQuery
                .OrderByDescending(f => f.TotalOrders)
                .ThenByDescending(f => f.ReviewCount)
                .ThenByDescending(f => f.AverageRating)
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken))
            .Select(f => new KitchenTopPicksViewModel
            {
                Id = f.Id,
                Name = f.Name,
                GstTaxPercentage = f.GstTaxPercentage,
                Ingredients = f.Ingredients,
                Description = f.Description,
                Image = !string.IsNullOrEmpty(f.FoodImagePath) ? _objectStorageService.GetObject(f.FoodImagePath, 30) : "",
                Price = f.Price,
                RatedByUsers = f.ReviewCount,
                Rating = Math.Truncate((decimal)f.AverageRating * (decimal)100) / 100
            }).ToList();

        return (response, recordsTotal);
    }
}
