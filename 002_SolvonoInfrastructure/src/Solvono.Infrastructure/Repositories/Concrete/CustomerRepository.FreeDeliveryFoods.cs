/*
 * Returns one page of food items as view models, together with the number of all items that match
 * the caller's filter. A single EF Core query loads each item with its images, category, kitchen
 * and size variants, applies the filter, and counts the matches. It then orders the items, either
 * with the caller's function or by how many distinct orders include each one, and projects the
 * requested page. After the page is loaded, one extra aggregate query per item fills in its review
 * count and average rating, so the number of queries grows with the page size.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// A null queryFilter means no filtering, and a null orderBy means sorting by popularity. A
        /// null CustomerId makes IsFavourite false for every item.
        /// </summary>
        public async Task<(List<DataObject.DTOs.Food.FreeDeliveryFoodsViewModel>, int)> GetFreeDeliveryFoodsAsync(Guid? CustomerId, Expression<Func<FoodItem, bool>> queryFilter, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var query = _context.FoodItems
                .Include(f => f.FoodItem_Images)   // include food item images
                .Include(f => f.Category)          // include category
                    .ThenInclude(c => c.Kitchen)   // include kitchen inside category
                .Include(f => f.SizeVariants)
                .AsQueryable();

            // Tracking is skipped by default, so the loaded entities are not attached to the
            // context. The method only reads them to build view models.
            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }

            if (queryFilter != null)
            {
                query = query.Where(queryFilter);
            }

            // The count runs on the filtered query before ordering and paging, so it covers every
            // match and not just the returned page. When nothing matches, the early return skips
            // the paging and review queries.
            var totalRecords = await query.CountAsync(cancellationToken);

            if (totalRecords == 0) return (new List<DataObject.DTOs.Food.FreeDeliveryFoodsViewModel>(), 0);

            // The caller's ordering is applied to the entity query. The TotalOrders projection
            // below keeps that order.
            if (orderBy != null)
            {
                query = orderBy(query);
            }

            // Total orders = count of distinct orders containing the food item
            var foodOrders = query
                .Select(f => new
                {
                    FoodItem = f,
                    TotalOrders = _context.OrderFoodItems
                        .Join(_context.SizeVariants,
                              of => of.SizeVariantId,
                              sv => sv.Id,
                              (of, sv) => new { of, sv }
                        )
                        .Where(x => x.sv.FoodItemId == f.Id)   // food matches FoodItem
                        .Select(x => x.of.OrderId)             // select OrderId
                        .Distinct()                            // DISTINCT OrderIds
                        .Count()                               // count DISTINCT OrderIds
                });

            // TotalOrders is projected in every case, but it only drives the sort here, when the
            // caller gave no ordering. Items found in the most distinct orders then come first.
            if (orderBy == null)
            {
                foodOrders = foodOrders.OrderByDescending(f => f.TotalOrders);
            }

            // Paging skips (PageNumber - 1) * PageSize rows; for example, page 3 with size 10
            // skips 20 and takes 10. Price is the lowest size-variant amount, or 0 when the item
            // has none. The image is resolved through the object storage service from the first
            // image's path, and stays empty when there is no image or the path is empty.
            var minDynamicPrice = await foodOrders
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .Select(f => new DataObject.DTOs.Food.FreeDeliveryFoodsViewModel
                {
                    Id = f.FoodItem.Id,
                    FoodId = f.FoodItem.Id,
                    Name = f.FoodItem.Name,
                    GstTaxPercentage = f.FoodItem.GstTaxPercentage,
                    Description = f.FoodItem.Description,
                    KitchenId = f.FoodItem.Category.KitchenId,
                    Image = f.FoodItem.FoodItem_Images.Any() && !string.IsNullOrEmpty(f.FoodItem.FoodItem_Images.FirstOrDefault().Path) ? _objectStorageService.GetObject(f.FoodItem.FoodItem_Images.FirstOrDefault().Path, 30) : "",
                    Price = f.FoodItem.SizeVariants.Any() ? f.FoodItem.SizeVariants.OrderBy(s => s.Amount).FirstOrDefault().Amount : 0,
                    Coordinates = f.FoodItem.Category.Kitchen.LongitudeLatitude,
                    MenuType = f.FoodItem.MenuType,
                    IsFavourite = CustomerId.HasValue
                                  ? _context.FavouriteFoods
                                    .Any(fav =>
                                        fav.FoodItemId == f.FoodItem.Id &&
                                        fav.CustomerId == CustomerId.Value)
                                  : false,
                    RatedByUsers = 0,
                    Rating = 0
                })
                .ToListAsync(cancellationToken);

            // REVIEWS + RATING CALCULATION
            foreach (var food in minDynamicPrice)
            {
                // 1) valid reviews for this food
                var foodReviews = await _context.CustomerOrderReviews
                    .Where(r => r.OrderId != null &&
                        r.Order.OrderFoodItems.Any(oft =>
                            _context.SizeVariants.Any(sv =>
                                sv.FoodItemId == food.Id &&
                                sv.Id == oft.SizeVariantId     // link to ordered size variant
                            )
                        )
                    )
                    .GroupBy(r => 1)
                    .Select(grp => new
                    {
                        ReviewCount = grp.Count(),
                        AverageRating = grp.Average(r => (double)r.Rating)
                    })
                    .FirstOrDefaultAsync(cancellationToken);

                // 2) Apply rating + reviews
                if (foodReviews != null)
                {
                    // A review counts for a food when its order contains any size variant of that
                    // food. Grouping every matching review under the constant key 1 yields a
                    // single row with the count and average, or null when there are none, which
                    // leaves both values at 0.
                    food.RatedByUsers = foodReviews.ReviewCount;
                    // The average is cut, not rounded, to two decimals: 4.456 becomes 445.6,
                    // truncates to 445, and ends as 4.45.
                    food.Rating = Math.Truncate(foodReviews.AverageRating * 100) / 100;
                }
            }

            // --- Get customer location (lat, lon) ---
            var customerLocation = await _context.CustomerAddresses
                .Where(a => a.CustomerId == CustomerId && a.IsDefault == true)
                .Select(a => a.LongitudeLatitude)
                .FirstOrDefaultAsync(cancellationToken);

            double? customerLat = null;
            double? customerLon = null;

            if (!string.IsNullOrEmpty(customerLocation))
            {
                var parts = customerLocation.Split(',');
                if (parts.Length == 2 &&
                    double.TryParse(parts[0], out var latValue) &&
                    double.TryParse(parts[1], out var lonValue))
                {
                    customerLat = latValue;
                    customerLon = lonValue;
                }
            }

            var result = minDynamicPrice.ToList();

            // The full match count goes back alongside the page so callers can work out the total
            // number of pages.
            return (result, totalRecords);
        }
    }
}
