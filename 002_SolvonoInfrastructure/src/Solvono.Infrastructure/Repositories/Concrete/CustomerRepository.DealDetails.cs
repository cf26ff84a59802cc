/*
 * Loads one deal by id and shapes it into a DealsViewModel for display. The deal's From and To
 * times are shifted into the time zone of the user who owns the deal's kitchen, and the image
 * comes from object storage for the deal's first matching food item.
 */
using Google.Apis.Upload;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository
        : GenericRepository<Customer>, ICustomerRepository
{
    /// <summary>
    /// Returns null when no deal has the given id, because the projection ends in
    /// FirstOrDefaultAsync.
    /// </summary>
    public async Task<DealsViewModel> GetDealDetailsAsync(Guid DealId, CancellationToken cancellationToken = default)
    {
        // From and To are converted only when a kitchen with the deal's KitchenId exists;
        // otherwise the stored value is returned unchanged. A missing kitchen also yields the name
        // "Kitchen". Image uses the first non-empty image path of any food item that has a size
        // variant whose Id equals a DealFood Id, else an empty string. Each Foods entry carries
        // only the Id, with Name and Image left empty.
        var result = await _context.Deals.Where(d => d.Id == DealId).Select(d => new DealsViewModel()
        {
            Id = d.Id,
            Name = d.Name,
            DiscountType = d.DiscountType,
            Discount = d.Discount,
            ItemAvailability = d.ItemAvailability,
            IsFreeDelivery = d.IsFreeDelivery,
            From = _context.Kitchens.Any(k => k.Id == d.KitchenId)
            ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.From)
            : d.From,
            To = _context.Kitchens.Any(k => k.Id == d.KitchenId)
                ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.To)
                : d.To,
            SheduleFrom = d.SheduleFrom,
            SheduleTo = d.SheduleTo,
            KitchenId = d.KitchenId,
            KitchenName = _context.Kitchens.Where(k => k.Id == d.KitchenId).Any()
                ? _context.Kitchens.Where(k => k.Id == d.KitchenId).FirstOrDefault().Name
                : "Kitchen",
            Image = d.DealFoods.SelectMany(df => _context.FoodItems.Where(f => f.SizeVariants.Any(sv => sv.Id == df.Id))
                .SelectMany(f => f.FoodItem_Images.Where(img => !string.IsNullOrEmpty(img.Path)).Select(img => _objectStorageService.GetObject(img.Path, 30))))
            .FirstOrDefault() ?? "",
            Foods = d.DealFoods.Any() ? d.DealFoods.Select(f => new DealFoodsViewModel()
            {
                Id = f.Id,
                Name = "",
                Image = "",
            }).ToList() : new(),
        }).FirstOrDefaultAsync(cancellationToken);

        // The view model is returned as projected, with no further changes.
        return result;
    }
}
