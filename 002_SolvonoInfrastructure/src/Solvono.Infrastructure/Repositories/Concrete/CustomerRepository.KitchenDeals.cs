/*
 * Loads one page of deals and shapes them for customers. Deals are filtered and counted, then
 * ordered and paged, and loaded with their size variant ids. A second query fetches only the food
 * size variants those deals use. These are keyed by id, and each deal's id list is mapped back to
 * them. Deal and food images become object storage URLs through GetObject.
 */
using System.Linq.Expressions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.AspNetCore.Http;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    /// <summary>
    /// queryFilter and orderBy may be null, and then that step is skipped. The count runs before
    /// ordering and paging, so it reflects every deal that matches the filter, not just the
    /// returned page.
    /// </summary>
    public async Task<(List<CustomerSideDealsViewModel>, int)> KitchenDealsAsync(Expression<Func<Deal, bool>> queryFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        // 1. Base query with tracking control
        var dealQuery = _context.Deals.AsQueryable().ApplyTracking(asNoTracking);

        // 2. Apply filters
        if (queryFilter != null)
            dealQuery = dealQuery.Where(queryFilter);

        // 3. Get total count
        int totalRecords = await dealQuery.CountAsync(cancellationToken);

        // With no matching deals, the method returns an empty list and zero. It skips the paged
        // query and the food lookup.
        if (totalRecords == 0)
            return (new(), totalRecords);

        // 4. Ordering
        if (orderBy != null)
            dealQuery = orderBy(dealQuery);

        // 5. Pagination (before joins!)
        var pagedQuery = dealQuery.ApplyPagination(validFilter);

        // 6. Execute main query
        var deals = await pagedQuery
            .Select(d => new
            {
                Deal = d,
                DealFoodIds = d.DealFoods.Select(f => f.FoodSizeVariantId).ToList()
            })
            .ToListAsync(cancellationToken);

        // 7. Collect all size variant ids used by the loaded deals
        var allSizeVariantIds = deals
            .SelectMany(d => d.DealFoodIds)
            .Distinct()
            .ToList();

        // 8. Preload food data
        var foodLookup = await _context.FoodItems
            .Where(ff => ff.SizeVariants.Any(sv => allSizeVariantIds.Contains(sv.Id)))
            .Select(ff => new
            {
                ff.Name,
                ff.GstTaxPercentage,
                SizeVariants = ff.SizeVariants
                    .Where(sv => allSizeVariantIds.Contains(sv.Id))
                    .Select(sv => new
                    {
                        sv.Id,
                        sv.Name,
                        sv.Amount,
                        Image = sv.FoodItem.FoodItem_Images
                            .Where(img => !string.IsNullOrEmpty(img.Path))
                            .Select(img => _objectStorageService.GetObject(img.Path, 30))
                            .FirstOrDefault() ?? ""
                    })
                    .ToList()
            })
            .ToListAsync(cancellationToken);

        // Each size variant id maps to a single view model, which uses the variant's own name,
        // amount and first non-empty image. Deals that share a variant get the same instance, so
        // changing one deal's entry changes it for every deal that shares it.
        var deal_foods = foodLookup.SelectMany(f => f.SizeVariants)
            .ToDictionary(f => f.Id, f => new CustomerSideDealFoodsViewModel
            {
                FooditemSizevariants = new()
                {
                    Name = f.Name,
                    Amount = f.Amount,
                    Image = f.Image
                }
            });
        // 9. Final projection
        var result = deals.Select(d => new CustomerSideDealsViewModel
        {
            Id = d.Deal.Id,
            Name = d.Deal.Name,
            DiscountType = d.Deal.DiscountType,
            Discount = d.Deal.Discount,
            ItemAvailability = d.Deal.ItemAvailability,
            From = d.Deal.From,
            To = d.Deal.To,
            SheduleFrom = d.Deal.SheduleFrom,
            SheduleTo = d.Deal.SheduleTo,
            IsFreeDelivery = d.Deal.IsFreeDelivery,
            KitchenId = d.Deal.KitchenId,
            Image = !string.IsNullOrEmpty(d.Deal.Image) ? _objectStorageService.GetObject(d.Deal.Image, 30) : "",
            DealFoods = d.DealFoodIds.Select(id => deal_foods[id]).ToList()
        }).ToList();

        // The list holds only the current page, while the count covers all filtered deals. For
        // example, with 45 matches and a page size of 10, page 5 returns 5 deals and 45.
        return (result, totalRecords);
    }
}
