/*
 * Builds customer-facing view data from EF Core queries: today's discounted food items grouped
 * with their kitchens, and paged lists of favourite foods and favourite kitchens. The deals method
 * loads matching food items with their category, kitchen, kitchen resources and images in one
 * query. It then shapes them in memory into three lists, with kitchens listed without duplicates.
 * Both favourites methods follow the same pattern: count the filtered rows, return early when
 * there are none, otherwise fetch and project a single page.
 */
using AutoMapper;

using Microsoft.EntityFrameworkCore;

using System.Linq.Expressions;

using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.DataObject.Extensions;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.ExtensionMethods;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    public async Task<DealsViewModel> GetTodayDealsAsync(Expression<Func<FoodItem, bool>>? predicate = null, CancellationToken cancellationToken = default)
    {
        // Keeps items that have at least one active discount promotion whose start and end dates
        // enclose the current UTC time, and that are available with quantity at least their order
        // limit. A null predicate adds a pass-all filter.
        var query = _context.FoodItems
            .Include(fi => fi.Category).ThenInclude(c => c.Kitchen).ThenInclude(k => k.Resources)
            .Include(fi => fi.FoodItem_Images)
            .Where(fi => fi.FoodItemPromotions.Any(fip =>
                fip.Promotion.Type == PromotionType.DISCOUNT
                && fip.Promotion.StartDate <= DateTime.UtcNow
                && fip.Promotion.EndDate >= DateTime.UtcNow
                && fip.Promotion.IsActive == true))
            .Where(fi => fi.IsAvailable && fi.Quantity >= fi.OrderLimit)
            .Where(predicate ?? (k => true));

        var today = DateTime.UtcNow;

        // Picks the matching promotion per item again with the same conditions. The Where clause
        // above already required one, so Promo is expected to be set, and the later promo! relies
        // on that.
        var grouped = await query
            .Select(fi => new
            {
                FoodItem = fi,
                Promo = fi.FoodItemPromotions
                           .Select(fip => fip.Promotion)
                           .FirstOrDefault(p =>
                               p.Type == PromotionType.DISCOUNT &&
                               p.StartDate <= today &&
                               p.EndDate >= today &&
                               p.IsActive == true)
            })
            .ToListAsync(cancellationToken);

        var viewModel = new DealsViewModel();
        foreach (var g in grouped)
        {
            var kitchen = g.FoodItem.Category.Kitchen;
            var food = g.FoodItem;
            var promo = g.Promo;

            // The Any check adds each kitchen only once, even when several of its items are on
            // deal. Every item still adds one entry to HotDeals and one to MustTryItems.
            if (!viewModel.Kitchens.Any(k => k.Id == kitchen.Id))
            viewModel.Kitchens.Add(new KitchenBasicInfoViewModel
            {
                Id = kitchen.Id,
                Name = kitchen.Name,
                Type = kitchen.Type,
                Description = kitchen.Description,
                CuisineTypes = [],
                Rating = kitchen.RatingCount > 0
                    ? (double)kitchen.RatingSum / kitchen.RatingCount : 0,
                RatingCount = kitchen.RatingCount,
                OpenStatus = kitchen.OpenStatus,
                OfferType = kitchen.DeliveryFees == 0
                    ? "FREE DELIVERY" : "DELIVERY",
                Logo = kitchen.Resources.FirstOrDefault(r => r.Type == ResourceType.LOGO)?.Url ?? "",
                CoverImage = kitchen.Resources.FirstOrDefault(r => r.Type == ResourceType.COVER)?.Url ?? "",
                DeliveryTime = $"{kitchen.AverageDeliveryTime - 10} - {kitchen.AverageDeliveryTime + 10} min"
            });

            // Pairs the item's regular price with the promotion's FinalPrice. The image link is
            // built from the first image's path and is null when the item has no images.
            viewModel.HotDeals.Add(new HotDealsViewModel
            {
                Id = food.Id,
                Name = food.Name,
                Image = food.FoodItem_Images.Any()
                    ? _objectStorageService.GetObject(food.FoodItem_Images.First().Path, 30)
                    : null,
                OriginalPrice = food.Price,
                DiscountedPrice = promo!.FinalPrice,
                KitchenName = kitchen.Name,
                MaxPerUser = food.OrderLimit,
            });

            // Receives the same items as HotDeals but carries only the regular price.
            viewModel.MustTryItems.Add(new MustTryItemsViewModel
            {
                Id = food.Id,
                Name = food.Name,
                Image = food.FoodItem_Images.Any()
                    ? _objectStorageService.GetObject(food.FoodItem_Images.First().Path, 30)
                    : null,
                Price = food.Price,
                KitchenName = kitchen.Name
            });
        }

        return viewModel;
    }

    public async Task<(List<FavouriteFoodsViewModel> list, int totalRecords)> GetFavouriteFoodsAsync(
        bool asNoTracking,
        Expression<Func<FavouriteFood, bool>>? queryFilter,
        CancellationToken cancellationToken,
        PaginationFilter validFilter)
    {
        var query = _context.FavouriteFoods
            .Include(fav => fav.FoodItem).ThenInclude(k => k.FoodItem_Images)
            .AsQueryable()
            .ApplyTracking(asNoTracking)
            .Where(queryFilter ?? (k => true));

        // The count runs on the filtered query before paging, so totalRecords covers every match
        // rather than just the page. A zero count returns an empty list without running the page
        // query.
        var totalRecords = await query.CountAsync(cancellationToken);

        if (totalRecords == 0)
            return ([], totalRecords);

        // The page offset assumes 1-based page numbers: PageNumber 3 with PageSize 10 skips 20
        // rows and takes 10. Image links are built per row from the food item's first image.
        var list = await query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
           .Take(validFilter.PageSize)
           .Select(c => new FavouriteFoodsViewModel
           {
               Id = c.Id,
               KitchenId = c.FoodItem.Category.KitchenId,
               FoodId = c.FoodItem.Id,
               Name = c.FoodItem.Name,
               Image = c.FoodItem.FoodItem_Images.Any() ?
                    _objectStorageService.GetObject(c.FoodItem.FoodItem_Images.FirstOrDefault()!.Path, 30)
                    : null,
           }).ToListAsync(cancellationToken);

        return (list, totalRecords);
    }

    public async Task<(List<FavouriteKitchensViewModel> list, int totalRecords)> GetFavouriteKitchensAsync(bool asNoTracking, Expression<Func<FavouriteKitchen, bool>>? queryFilter, CancellationToken cancellationToken, PaginationFilter validFilter)
    {
        // Uses the same count-then-page flow as the favourite foods query, projecting only the
        // kitchen id and name.
        var Query = _context.FavouriteKitchens
             .Include(fav => fav.Kitchen)
             .AsQueryable()
             .ApplyTracking(asNoTracking)
             .Where(queryFilter ?? (k => true));

        var totalRecords = await Query.CountAsync(cancellationToken);

        if (totalRecords == 0)
            return ([], totalRecords);

        var list = await Query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
           .Take(validFilter.PageSize)
           .Select(c => new FavouriteKitchensViewModel
           {
               Id = c.Id,
               KitchenId = c.KitchenId,
               Name = c.Kitchen.Name,
           }).ToListAsync(cancellationToken);

        return (list, totalRecords);

    }
}
