/*
 * Returns one page of food items, most-ordered first, plus the total number of items that match
 * the filter. The base query loads images, category with kitchen, and size variants, then applies
 * optional tracking, filter and ordering. The total is counted before paging, so it covers every
 * match. Each item becomes a view model with its order count, lowest price, image link, kitchen
 * review count and rating, and the customer's favourite flag.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{

    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<(List<PopularFoodsViewModel>, int)> GetTopFoodsAsync(Guid? CustomerId, Expression<Func<FoodItem, bool>> queryFilter, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var foodItemsQuery = _context.FoodItems
                .Include(f => f.FoodItem_Images)
                .Include(f => f.Category)
                .ThenInclude(c => c.Kitchen)
                .Include(f => f.SizeVariants)
                .AsQueryable();

            if (asNoTracking)
            {
                foodItemsQuery = foodItemsQuery.AsNoTracking();
            }

            // A null filter leaves every food item in scope for both the count and the page.
            if (queryFilter is not null)
            {
                foodItemsQuery = foodItemsQuery.Where(queryFilter);
            }

            // Counted before ordering and paging so callers get the full match total. A zero total
            // returns at once and never runs the heavier projection.
            int count = await foodItemsQuery.CountAsync(cancellationToken);
            if (count == 0)
            {
                return (new List<PopularFoodsViewModel>(), 0);
            }

            if (orderBy is not null)
            {
                foodItemsQuery = orderBy(foodItemsQuery);
            }

            // TotalOrders counts distinct order ids among order lines whose size variant belongs
            // to this item. An order holding two sizes of the same food therefore counts once.
            var popularFoods = foodItemsQuery
                .Select(f => new
                {
                    FoodItem = f,
                    TotalOrders = _context.OrderFoodItems
                                             .Where(of => _context.SizeVariants
                                                                      .Where(sv => sv.Id == of.SizeVariantId && sv.FoodItemId == f.Id)
                                                                      .Any())
                                             .Select(of => of.OrderId)
                                             .Distinct()
                                             .Count()
                })
                .OrderByDescending(o => o.TotalOrders)
                .Select(f => new PopularFoodsViewModel
                {
                    Id = f.FoodItem.Id,
                    Name = f.FoodItem.Name,
                    GstTaxPercentage = f.FoodItem.GstTaxPercentage,
                    Description = f.FoodItem.Description,
                    Image = f.FoodItem.FoodItem_Images.Any() && !string.IsNullOrEmpty(f.FoodItem.FoodItem_Images.FirstOrDefault().Path) ? _objectStorageService.GetObject(f.FoodItem.FoodItem_Images.FirstOrDefault().Path, 30) : "",
                    Price = f.FoodItem.SizeVariants.Any() ? f.FoodItem.SizeVariants.OrderBy(s => s.Amount).FirstOrDefault().Amount : 0,
                    Coordinates = f.FoodItem.Category.Kitchen.LongitudeLatitude,
                    RatedByUsers = _context.CustomerOrderReviews
                                  .Where(r => (r.OrderId != null && r.Order.KitchenId == f.FoodItem.Category.KitchenId) || (r.KitchenId != null && r.KitchenId == (Guid?)f.FoodItem.Category.KitchenId))
                                  .Count(),
                    Rating = (Math.Truncate(
        (_context.CustomerOrderReviews
            .Where(r => (r.OrderId != null && r.Order.KitchenId == f.FoodItem.Category.KitchenId) || (r.KitchenId != null && r.KitchenId == f.FoodItem.Category.KitchenId))
            .Select(r => (double?)r.Rating)
            .Average() ?? 0.0) * 100
    ) / 100),
                    MenuType = f.FoodItem.MenuType,
                    IsFavourite = CustomerId.HasValue ?
               _context.FavouriteFoods
                   .Any(fav => fav.FoodItemId == f.FoodItem.Id && fav.CustomerId == CustomerId.Value) : false,
                }).Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize).ToListAsync(cancellationToken);
            // Paging is one-based: page 3 with size 10 skips 20 rows and takes 10. The list task
            // started above is awaited only here.
            return (await popularFoods, count);


        }
    }
}
