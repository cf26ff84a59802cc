/*
 * Loads one page of orders for display and returns the mapped rows along with the total number of
 * matching orders. The query joins payment, address, kitchen and food items, then applies the
 * caller's filter. It counts the matches, optionally orders them and takes one page. Each order is
 * then projected into a view model. That projection also pulls food images, chosen section options
 * and the kitchen's latest refund settings from separate tables.
 */
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.CalculateCharges;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns the current page and the total count. A null queryFilter matches every order,
        /// and a null orderBy leaves the query unordered before paging.
        /// </summary>
        public async Task<(List<CustomerOrderViewModel>, int)> GetCustomerOrdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // The includes load the related rows that the projection reads. The asNoTracking flag
            // is passed on to ApplyTracking.
            var query = _context.Orders.Include(o => o.PaymentTransaction).
                Include(o=>o.CustomerAddress)
                .Include(o => o.Kitchen).ThenInclude(k => k.KitchenImages)
                .Include(o => o.OrderFoodItems).
                ApplyTracking(asNoTracking)
                .Where(queryFilter ?? (k => true));

            // The count is taken before ordering and paging, so it covers every page. For example,
            // 45 matches with a page size of 10 still returns 45.
            int count = await query.CountAsync(cancellationToken);
            // Skips the projection query when nothing matches and returns an empty list.
            if (count == 0)
                return (new(), count);

            if (orderBy != null) query = orderBy(query);

            // Paging runs after ordering so that page boundaries follow the requested sort.
            var pagedList = query.ApplyPagination(validFilter);
            // Distance is computed from the trimmed kitchen and delivery coordinate strings. Each
            // food item takes its first image with a non-empty path, or an empty string if there
            // is none. Section choices are listed only when DealId is null and are otherwise
            // empty. Refunds takes the kitchen's entry with the newest CreatedAt, and RatedByUser
            // is true when a review exists.
            var ordersdata = await pagedList.Select(o => new CustomerOrderViewModel
            {
                Id = o.Id,
                InvoiceNo = o.InvoiceNo,
                IsPaid = o.PaymentTransaction.IsPaid,
                GrandTotal = o.GrandTotal,
                Coordinates= o.CustomerAddress.LongitudeLatitude,
                CreatedAt = o.CreatedAt,
                ServiceCharges = o.ServiceFeePercentage,
                DeliveryCharges = o.DeliveryFee,

                Kitchen = new OrderKitchen
                {
                    Id = o.KitchenId,
                    Name=o.Kitchen.Name,
                    Image=!string.IsNullOrEmpty(o.Kitchen.Image)
                    ? _objectStorageService.GetObject(o.Kitchen.Image, 30)
                    : "",
                    Distance = CalculateDistanceChargesHelper.CalculateDistanceWithParsingLatLong(o.Kitchen.LongitudeLatitude.Trim(),o.CustomerAddress.LongitudeLatitude.Trim())
                },
                TotalFoods = o.OrderFoodItems.Count,
                FoodItems = o.OrderFoodItems.Select(food => new CustomerOrderFoodItemsViewModel
                {
                    Id = food.FoodItemId,
                    Name=food.FoodItemName,
                    GstTaxPercentage=food.GstTaxPercentage,
                    Image=_context.OrderFoodItemImages.Where(i => i.FoodItemId == food.FoodItemId && !string.IsNullOrEmpty(i.Path))
                    .Select(fd => _objectStorageService.GetObject(fd.Path, 30)).FirstOrDefault()??"",
                    Size =  food.SizeVariantName,
                    Price = food.UnitPrice,
                    Quantity = food.Quantity,
                    Sections = o.DealId == null
                    ? (_context.OrderFoodItemSectionOptions.Any(of => of.OrderFoodItemSection.OrderFoodItemId == food.Id)
                        ? _context.OrderFoodItemSectionOptions.Where(of=>of.OrderFoodItemSection.OrderFoodItemId==food.Id)
                        .Select(sec => new CustomerSectionsViewModel
                        {
                            Section = sec.OrderFoodItemSection.Title,
                            SectionOption = sec.Title
                        }).ToList()
                        : new List<CustomerSectionsViewModel>())
                    : new List<CustomerSectionsViewModel>()
                })
                .ToList(),
                Refunds = o.Kitchen.Refunds != null ? o.Kitchen.Refunds.OrderByDescending(refund => refund.CreatedAt).Select(img => new KitchenRefunViewModel
                {
                    Id = img.Id,
                    ActiveOrdersPercentage = img.ActiveOrders,
                    PendingOrdersPercentage = img.PendingOrder,

                }).FirstOrDefault() : new KitchenRefunViewModel(),


                RatedByUser=o.CustomerOrderReview!=null,
                IsDeal=o.DealId!=null

            }).ToListAsync(cancellationToken);


            // The count is the full total, while ordersdata holds at most one page.
            return (ordersdata, count);
        }
    }
}
