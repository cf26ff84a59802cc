/*
 * Loads one page of orders with their payment, address, kitchen, food items, options and review
 * included, then maps them into customer-facing order view models. The caller supplies an optional
 * filter expression, an optional ordering function and a pagination filter. Filtering comes first,
 * then a count over all matches, then ordering and paging. Mapping happens in memory after the
 * page is fetched, so object storage lookups and the distance calculation run in C# for each order
 * rather than in the database query.
 */
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.DataContext;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.Abstract;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    /// <summary>
    /// Returns the mapped page together with the number of orders that match the filter before
    /// paging, which a caller can use as the total for paging controls. asNoTracking is passed
    /// straight to ApplyTracking.
    /// </summary>
    public async Task<(List<CustomerOrderViewModel>, int recordsFiltered)> GetOrdersPagedResponseAsync(Expression<Func<Order, bool>>? queryFilter, PaginationFilter validFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>>? orderBy
        , CancellationToken cancellationToken, bool asNoTracking)
    {
        // OrderFoodItems is included twice because each ThenInclude chain follows only one path.
        // One path reaches the food's full option groups and their pricing rules, and the other
        // reaches the options actually attached to the ordered item. Kitchen is included twice for
        // the same reason, once for images and once for refunds.
        var query = _context.Orders
            .Include(o => o.PaymentTransaction)
            .Include(o => o.CustomerAddress)
            .Include(o => o.Kitchen).ThenInclude(k => k.KitchenImages)
            .Include(o => o.Kitchen).ThenInclude(k => k.Refunds)
            .Include(o => o.OrderFoodItems).ThenInclude(ofi => ofi.Food!).ThenInclude(f => f.FoodOptionGroups).ThenInclude(g => g.FoodOptions).ThenInclude(op => op.PricingRule)
            .Include(o => o.OrderFoodItems).ThenInclude(ofi => ofi.FoodOptions).ThenInclude(fo => fo.FoodOption).ThenInclude(op => op.PricingRule)
            .Include(o => o.CustomerOrderReview)
            .ApplyTracking(asNoTracking);

        // A null filter becomes an always-true predicate, so every order is counted and paged.
        var data = query.Where(queryFilter ?? (k => true));

        // The count runs before ordering and paging, so if 25 orders match, recordsFiltered is 25
        // whatever page is returned.
        var recordsFiltered = await data.CountAsync(cancellationToken);

        // When nothing matches, the second query is skipped and an empty list is returned with a
        // count of 0.
        if (recordsFiltered == 0)
            return (new List<CustomerOrderViewModel>(), recordsFiltered);

        // Ordering is applied after the count and before paging, so the page slice follows the
        // caller's order.
        if (orderBy != null)
            data = orderBy(data);

        // Only this page of orders is materialised, and everything below works on that in-memory
        // list.
        var orders = await data.ApplyPagination(validFilter).ToListAsync(cancellationToken);

        // Null-conditional defaults cover a missing payment, address or kitchen, giving unpaid,
        // empty coordinates or an empty image. Food options are sorted with selected ones first,
        // since descending order on a bool puts true before false. Refunds keeps only the
        // kitchen's most recent refund by CreatedAt and falls back to an empty view model when the
        // kitchen or its refunds are absent. RatedByUser and IsDeal are true when a review or a
        // deal id exists.
        var result = orders.Select(o => new CustomerOrderViewModel
        {
            Id = o.Id,
            InvoiceNo = o.InvoiceNo,
            IsPaid = o.PaymentTransaction?.IsPaid ?? false,
            GrandTotal = o.GrandTotal,
            Coordinates = o.CustomerAddress?.LongitudeLatitude ?? "",
            CreatedAt = o.CreatedAt,
            ServiceCharges = o.ServiceFeePercentage,
            DeliveryCharges = o.DeliveryFee,
            Kitchen = new OrderKitchen
            {
                Id = o.KitchenId,
                Name = o.Kitchen?.Name,
                Image = !string.IsNullOrEmpty(o.Kitchen?.Image) ? _objectStorageService.GetObject($"{o.Kitchen!.Image}", 30) : "",
                Distance = CalculateDistanceChargesHelper.CalculateDistanceWithParsingLatLong(o.Kitchen?.LongitudeLatitude?.Trim() ?? "",
                o.CustomerAddress?.LongitudeLatitude?.Trim() ?? "")
            },
            TotalFoods = o.OrderFoodItems.Count,

            FoodItems = o.OrderFoodItems.Select(ctx => new CustomerOrderFoodItemsViewModel
            {
                Id = ctx.Id,
                FoodId = ctx.FoodId,
                Name = ctx.Food!.Name,
                Image = _objectStorageService.GetObject($"{ctx.Food!.ImageUrl}"),
                FoodOptions = ctx.FoodOptions.Select(fo => new Solvono.DataObject.DTOs.FoodOption.FoodOptionItemsViewModel
                {
                    Id = fo.Id,
                    FoodOptionId = fo.FoodOptionId,
                    Name = fo.FoodOption.Name,
                    PriceAdjustment = fo.FoodOption.PriceAdjustment,
                    IsSelected = fo.SelectedOptionId == fo.FoodOptionId,
                    PricingRuleId = fo.FoodOption.PricingRuleId,
                    PricingRuleName = fo.FoodOption.PricingRule != null ? fo.FoodOption.PricingRule.Name : null,
                    PricingRuleAppliesTo = fo.FoodOption.PricingRule != null ? (int?)fo.FoodOption.PricingRule.AppliesTo : null,
                    IsPricingRuleActive = fo.FoodOption.PricingRule != null ? fo.FoodOption.PricingRule.IsActive : null

                }).OrderByDescending(fo => fo.IsSelected).ToList(),
                FoodOptionGroups = ctx.Food!.FoodOptionGroups.Select(ctx => new Solvono.DataObject.DTOs.FoodOptionGroup.FoodOptionGroupViewModel
                {
                    Id = ctx.Id,
                    Name = ctx.Name,
                    DisplayOrder = ctx.DisplayOrder,
                    Options = ctx.FoodOptions.Select(option => new Solvono.DataObject.DTOs.FoodOption.FoodOptionItemsViewModel
                    {
                        Id = option.Id,
                        Name = option.Name,
                        PriceAdjustment = option.PriceAdjustment,
                        PricingRuleId = option.PricingRuleId,
                        PricingRuleName = option.PricingRule != null ? option.PricingRule.Name : null,
                        PricingRuleAppliesTo = option.PricingRule != null ? (int?)option.PricingRule.AppliesTo : null,
                        IsPricingRuleActive = option.PricingRule != null ? option.PricingRule.IsActive : null
                    }).ToList()
                }).ToList(),
                FoodStatus = ctx.FoodStatus,
                Quantity = ctx.Quantity,
                TotalPirce = ctx.TotalPrice,
                ItemPirce = ctx.ItemPrice,
                Note = ctx.Note
            }).ToList(),
            Refunds = o.Kitchen?.Refunds?.OrderByDescending(refund => refund.CreatedAt)
                   .Select(img => new Solvono.DataObject.DTOs.User.KitchenRefunViewModel
                   {
                       Id = img.Id,
                       ActiveOrdersPercentage = img.ActiveOrders,
                       PendingOrdersPercentage = img.PendingOrder
                   }).FirstOrDefault() ?? new Solvono.DataObject.DTOs.User.KitchenRefunViewModel(),
            RatedByUser = o.CustomerOrderReview != null,
            IsDeal = o.DealId != null
        }).ToList();


        return (result, recordsFiltered);
    }
}
