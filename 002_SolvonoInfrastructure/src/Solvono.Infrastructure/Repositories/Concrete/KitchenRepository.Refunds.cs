using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
#if OTHER_PROGRAM // another program's sub-account and offer food items; this program's version is in KitchenRepository.GeofencesAndDealCleanup.cs
    public async Task<string[]> DeleteFoodDeletedDealsAsync(Guid KitchenId, CancellationToken cancellationToken)
    {
        var deletedFoods = await _context.SubAccountFoodItems
            .Where(s => s.IsDeleted == true)
            .Select(s => s.FoodItemId)
            .Distinct()
            .ToListAsync(cancellationToken);

        var deletedImages = new List<string>();
        if (deletedFoods.Count > 0)
        {

            var deletedFood = await _context.FoodItems
                .Where(f => deletedFoods.Contains(f.Id))
                .ToListAsync(cancellationToken);

            deletedImages = deletedFood
                .Where(f => !String.IsNullOrEmpty(f.Image))
                .Select(f => f.Image)
                .ToList();

            _context.FoodItems.RemoveRange(deletedFood);
            await _context.SaveChangesAsync(cancellationToken);
        }
        var itemsToDelete = _context.OfferFoodItems.Where(o => o.IsDeleted == true).ToList();
        _context.OfferFoodItems.RemoveRange(itemsToDelete);
        await _context.SaveChangesAsync(cancellationToken);

        return deletedImages.ToArray();
    }
#endif
#if OTHER_PROGRAM // another program's nullable discount; called by nothing
    private static decimal CalculatePrice(FoodItem foodItem)
    {
        var percentage = 100;
        var amount = foodItem.SizeVariants.OrderBy(sv => sv.Amount).Select(sv => sv.Amount).FirstOrDefault();
        if (foodItem.DiscountType == DiscountType.Percentage)
        {
            return amount - amount * (foodItem.Discount / percentage ?? 0);
        }
        else
        {
            return amount - (foodItem.Discount ?? 0);
        }
    }
#endif
    public async Task<Refund?> GetRefundByKitchenIdAsync(Guid kitchenid, CancellationToken cancellationToken)
    {
        return await _context.Refunds.Where(k => k.KitchenId == kitchenid).FirstOrDefaultAsync(cancellationToken);

    }
    public async Task<GetRefundDto?> GetRefundByIdAsync(Guid Id, CancellationToken cancellationToken)
    {
        return await _context.Refunds.Where(k => k.Id == Id)
                                            .Select(k => new GetRefundDto
                                            {
                                                Id = k.Id,
                                                KitchenId = k.KitchenId,
                                                Name = k.Kitchen.Name,
                                                ActiveOrders = k.ActiveOrders,
                                                PendingOrder = k.PendingOrder,
                                            }).FirstOrDefaultAsync(cancellationToken);

    }
    public async Task<List<GetRefundDto>?> GetAllRefundByIdAsync(CancellationToken cancellationToken)
    {
        return await _context.Refunds.Select(k => new GetRefundDto
        {
            Id = k.Id,
            KitchenId = k.KitchenId,
            Name = k.Kitchen.Name,
            ActiveOrders = k.ActiveOrders,
            PendingOrder = k.PendingOrder,
        }).ToListAsync(cancellationToken);
    }
    public async Task<(List<GetRefundDto>, int)> GetAllRefundsWithCountAsync(
        Expression<Func<Refund, bool>>? queryFilter,
        Func<IQueryable<Refund>, IOrderedQueryable<Refund>>? orderBy,
        PaginationFilter? validFilter,
        bool asNoTracking,
        CancellationToken cancellationToken)
    {
        var query = _context.Refunds.AsQueryable();
        if (asNoTracking)
        {
            query = query.AsNoTracking();
        }

        if (queryFilter is not null)
        {
            query = query.Where(queryFilter);
        }
        var totalCount = await query.CountAsync(cancellationToken);
        List<GetRefundDto> items;
        if (orderBy is not null)
        {
            query = orderBy(query);
        }
        if (validFilter is not null && validFilter.PageSize > 0 && validFilter.PageNumber > 0)
        {
            query = query
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
        }
        {
            items = await query.Select(k => new GetRefundDto
            {
                Id = k.Id,
                KitchenId = k.KitchenId,
                Name = k.Kitchen.Name,
                ActiveOrders = k.ActiveOrders,
                PendingOrder = k.PendingOrder,
            }).ToListAsync(cancellationToken);
            foreach (var item in items)
            {
                item.KitchenProfile = await _context.Kitchens
                        .Where(k => k.Id == item.KitchenId)
                        .Select(k => k.Image)
                        .FirstOrDefaultAsync(cancellationToken) is { } kitchenImage &&
                        !string.IsNullOrEmpty(kitchenImage)
                            ? _objectStorageService.GetObject(kitchenImage, 30)
                            : null;

            }
            return (items, totalCount);
        }
    }
#if OTHER_PROGRAM // another program's restaurant map (shop hours, colour codes); this program's version is in KitchenRepository.GeofencesAndDealCleanup.cs
    public async Task<AllGeofencesViewModel?> GetAllGeofences(CancellationToken cancellationToken)
    {
        var geofences = await _context.Geofences.AsQueryable().ToListAsync(cancellationToken);
        var geofenceswithCenterPoints = geofences.Select(geofence => new
        {
            Id = geofence.Id,
            CenterLat = geofence.Coordinates.Average(c => c.Lattitude),
            CenterLong = geofence.Coordinates.Average(c => c.Longitude)
        });
        return new AllGeofencesViewModel()
        {
            Geofences = geofences,
            Kitchens = await _context.Kitchens.Where(k => k.Status == true).Select(k => new RestuarantMapViewModel()
            {
                Id = k.Id,
                Name = k.Name,
                image = !string.IsNullOrEmpty(k.KitchenProfileImage) ? _objectStorageService.GetObject(k.KitchenProfileImage, 30) : "",
                Longitude = (double)k.Coordinate.Longitude,
                Latitude = (double)k.Coordinate.Lattitude,
                Categories = k.Categories.Select(cat => cat.Category.Name).ToList(),
                ContactNo = $"{k.CountryCode}-{k.KitchenMobileNumber}",
                EmailAddress = k.EmailAddress,
                Address = $"{k.ShopAddress1} {k.ShopAddress2}",
                Restaurantcategory = k.ColorCode == "#FF815F" ? "Yellow" : k.ColorCode == "#EA8EB2" ? "Pink" : k.ColorCode == "#98C8CE" ? "LightBlue" : "SkyBlue",
                Branches = geofenceswithCenterPoints.ToList(),
                ColorCode = k.ColorCode,
                OpeningHours = $"{k.ShopOpeningHours?.First(o => o.Day == DateTime.Today.DayOfWeek).OpeningTime} - {k.ShopOpeningHours?.First(o => o.Day == DateTime.Today.DayOfWeek).ClosingTime}"
            }).ToListAsync(cancellationToken),

        };
    }
#endif

    private KitchenTopPicksViewModel Mapper(
dynamic f)
    {
        return new KitchenTopPicksViewModel
        {
            Id = f.Id,
            Name = f.Name,
            GstTaxPercentage = f.GstTaxPercentage,

            Ingredients = f.Ingredients,
            Description = f.Description,
            Image = !string.IsNullOrEmpty(f.FoodImagePath)
                ? _objectStorageService.GetObject(f.FoodImagePath, 30)
                : "",
            Price = f.Price,
            RatedByUsers = f.ReviewCount,
            // Round down to 2 decimal points - avoids .Round() and floating-point errors
            Rating = Math.Truncate((decimal)f.AverageRating * 100) / 100
        };
    }
}
