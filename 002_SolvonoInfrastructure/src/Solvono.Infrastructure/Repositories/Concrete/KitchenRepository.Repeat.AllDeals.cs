/*
 * Reads one page of deals for a listing, along with the count of all deals that match the filter.
 * The optional filter is applied first and the count is taken. Then the optional ordering and the
 * pagination are applied. Each deal on the page is projected into a view model with its kitchen
 * name, image reference, start and end times and its foods with size-variant amount and tax data.
 * The count and the page are fetched by two separate database queries over the same filtered
 * query.
 */
using Solvono.DataObject.DTOs.Common;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    /// <summary>
    /// Returns the page and the total count of matching deals. The count ignores paging, so if the
    /// filter matches 45 deals, the second value is 45 whichever page is requested.
    /// </summary>
    public async Task<(List<AllDealsViewModel>, int)> GetAllDeals(Expression<Func<Deal, AllDealsViewModel>>? selector, PaginationFilter validFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>>? orderBy, Expression<Func<Deal, bool>>? queryFilter, string TimeZone, bool asNoTracking, CancellationToken cancellationToken)
    {
        var query = _context.Deals.AsQueryable().ApplyTracking(asNoTracking);
        if (queryFilter != null)
        {
            query = query.Where(queryFilter);
        }

        // The count is taken before ordering and paging so that it covers every filtered deal, not
        // only the page.
        int totalResult = await query.CountAsync(cancellationToken);
        // When nothing matches, the projection query is skipped and an empty list with 0 is
        // returned.
        if (totalResult == 0)
        {
            return (new List<AllDealsViewModel>(), totalResult);
        }
        if (orderBy != null)
        {
            // The ordering is applied before ApplyPagination so that the page is cut from the
            // ordered sequence.
            query = orderBy(query);
        }
        // From and To are converted only when a time zone is given; otherwise the stored values
        // pass through unchanged. When a value is missing, the fallbacks are "Kitchen" for the
        // kitchen name, an empty string for images, an empty list for foods and 0 for the tax
        // percentage.
        var queryResult = query.ApplyPagination(validFilter).
             Select(d => new AllDealsViewModel
             {
                 Id = d.Id,
                 Name = d.Name,
                 DiscountType = d.DiscountType,
                 Discount = d.Discount,
                 ItemAvailability = d.ItemAvailability,
                 IsFreeDelivery = d.IsFreeDelivery,
                 From = !string.IsNullOrEmpty(TimeZone) ? _timeZoneHelper.ConvertUtcToUserLocalTime(TimeZone, d.From) : d.From,
                 To = !string.IsNullOrEmpty(TimeZone) ? _timeZoneHelper.ConvertUtcToUserLocalTime(TimeZone, d.To) : d.To,
                 SheduleFrom = d.SheduleFrom,
                 SheduleTo = d.SheduleTo,
                 KitchenId = d.KitchenId,
                 KitchenName = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _context.Kitchens.FirstOrDefault(k => k.Id == d.KitchenId).Name : "Kitchen",
                 IsActive = d.IsActive,
                 Image = !string.IsNullOrEmpty(d.Image) ? _objectStorageService.GetObject(d.Image, 30) : "",


                 Foods = d.DealFoods.Any() ? d.DealFoods.Select(f => new AllOrderFoodsViewModel()
                 {
                     Id = f.Id,
                     Image = _context.SizeVariants.Where(sv => sv.Id == f.FoodSizeVariantId).Select(sv => sv.FoodItem.FoodItem_Images.Where(img => !string.IsNullOrEmpty(img.Path)).Select(img => _objectStorageService.GetObject(img.Path, 30)).FirstOrDefault()).FirstOrDefault() ?? "",
                     GstTaxPercentage = _context.FoodItems.Any(ff => ff.SizeVariants.Any(SV => SV.Id == f.FoodSizeVariantId)) ? _context.FoodItems.FirstOrDefault(ff => ff.SizeVariants.Any(SV => SV.Id == f.FoodSizeVariantId)).GstTaxPercentage : 0,
                     SizeVariantId = f.FoodSizeVariantId,
                     VariantAmount = _context.SizeVariants.FirstOrDefault(sv => sv.Id == f.FoodSizeVariantId).Amount,
                 }).ToList() : new List<AllOrderFoodsViewModel>(),

             });

        return (await queryResult.ToListAsync(cancellationToken), totalResult);
    }
}
