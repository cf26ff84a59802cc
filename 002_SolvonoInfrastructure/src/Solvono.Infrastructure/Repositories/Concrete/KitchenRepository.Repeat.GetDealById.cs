/*
 * Loads one deal by id as a read-only view model, built in a single query with its kitchen name,
 * image and food entries. The optional time zone decides whether From and To are converted by the
 * time zone helper or returned as stored.
 */
namespace Solvono.Infrastructure.Repositories.Concrete
{
    using Solvono.DataObject.DTOs.Kitchen;
    using Solvono.DataObject.Entities;
    using Solvono.Infrastructure.Repositories.Abstract;
    using Solvono.Infrastructure.Repositories.Concrete.Generic;
    using Solvono.Shared.Enums;
    using Solvono.Shared.Helpers.TimeZoneHelper;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// An empty or null timeZone leaves From and To unchanged; the token is passed only to the
        /// final async fetch.
        /// </summary>
        public async Task<DealsViewModel> GetDealById(string timeZone, Guid dealId,CancellationToken cancellationToken)
        {
            // KitchenName falls back to "Kitchen" when no kitchen has the deal's KitchenId, and
            // the deal and food images become empty strings when no path exists. Each food's name
            // comes from the food item owning its size variant, and its image from that item's
            // first image with a non-empty path.
            var deal = await _context.Deals
                .AsNoTracking()
                .Where(d => d.Id == dealId)
                .Select(d => new DealsViewModel
                {
                    Id = d.Id,
                    Name = d.Name,
                    DiscountType = d.DiscountType,
                    Discount = d.Discount,
                    ItemAvailability = d.ItemAvailability,
                    IsFreeDelivery = d.IsFreeDelivery,
                    From = string.IsNullOrEmpty(timeZone) ? d.From : _timeZoneHelper.ConvertUtcToUserLocalTime(timeZone, d.From), // Convert to local time if timeZone is provided, otherwise assume UTC
                    To = string.IsNullOrEmpty(timeZone) ? d.To : _timeZoneHelper.ConvertUtcToUserLocalTime(timeZone, d.To),
                    SheduleFrom = d.SheduleFrom,
                    SheduleTo = d.SheduleTo,
                    KitchenId = d.KitchenId,
                    KitchenName = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _context.Kitchens.FirstOrDefault(k => k.Id == d.KitchenId)!.Name : "Kitchen",
                    IsActive = d.IsActive,
                    Image = !string.IsNullOrEmpty(d.Image) ? _objectStorageService.GetObject(d.Image, 30) : "",
                    Foods = d.DealFoods.Any() ? d.DealFoods.Select(f => new DealFoodsViewModel
                    {
                        Id = f.Id,
                        Name = _context.FoodItems.FirstOrDefault(ff => ff.SizeVariants.Any(SV => SV.Id == f.FoodSizeVariantId))!.Name ?? "",
                        Image = _context.SizeVariants.Where(sv => sv.Id == f.FoodSizeVariantId).Select(sv => sv.FoodItem.FoodItem_Images.Where(img => !string.IsNullOrEmpty(img.Path)).Select(img => _objectStorageService.GetObject(img.Path!, 30)).FirstOrDefault()).FirstOrDefault() ?? ""
                    }).ToList() : new List<DealFoodsViewModel>()
                }).FirstOrDefaultAsync(cancellationToken);
            // When no deal has this id the result is null; the ! only silences the nullable
            // warning and does not stop null reaching the caller.
            return deal!;
        }
    }
}
