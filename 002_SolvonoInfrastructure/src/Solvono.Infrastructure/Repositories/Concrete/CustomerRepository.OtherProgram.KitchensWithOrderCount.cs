/*
 * Lists kitchens near a coordinate and foods that sold well recently, each as one page of rows
 * plus a total count for paging. Both methods first load the customer's favourite ids into memory,
 * then build composed Entity Framework queries that run twice: once for the total count and once
 * for the ordered, sliced page. Kitchens are filtered by active, accepted, complete-profile status
 * and by whether the given point lies inside the kitchen's delivery radius. Foods are ranked by
 * quantity sold in completed orders over the last three days, with their sub-prices attached.
 */
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants.General;
using Solvono.Shared.Constants.WalletTransaction;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Resources.Abstractions;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;
using System.Text.Json;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns kitchens whose delivery radius covers the given point, each with its count of
        /// non-deleted orders created between fromUtc and toUtc inclusive, sorted by that count and
        /// then by name, both descending. The filter object is changed in place.
        /// </summary>
        public async Task<(List<KitchenWithOrderCountDto> Data, int TotalCount)> GetKitchensWithOrderCountAsync(
            double latitude,
            double longitude,
            Guid? customerId,
            DateTime fromUtc, DateTime toUtc,
            PaginationFilter filter, CancellationToken cancellationToken)
        {
            // تهيئة الصفحة لو فيها قيم غير صالحة
            filter.PageNumber = filter.PageNumber < 1 ? 1 : filter.PageNumber;
            // A page number of 0 or less becomes 1, and a page size of 0 or less becomes 15, so
            // the Skip below is never negative.
            filter.PageSize = filter.PageSize <= 0 ? 15 : filter.PageSize;

            // With no customer id the list is empty, so every IsFavorite is false; otherwise the
            // ids are loaded now and checked in the projection.
            var favoriteKitchenIds = customerId.HasValue
                ? await _context.CustomerKitchenFavorites
                    .Where(f => f.CustomerId == customerId)
                    .Select(f => f.KitchenId)
                    .ToListAsync(cancellationToken)
                : new List<Guid>();

            // Distance is compared in degrees, turning the radius in km into degrees by dividing
            // by 111, and squares both sides so no square root is needed. For a 5 km radius the
            // limit is about 0.045 degrees, squared about 0.00203; a kitchen 0.03 degrees away in
            // both latitude and longitude gives 0.0018 and is included.
            var nearbyKitchens =
                from k in _context.Kitchens.AsNoTracking()
                join a in _context.Addresses.AsNoTracking()
                    on k.AddressId equals a.AddressId
                where !k.IsDeleted &&
                      k.IsActive &&
                      k.Status == OrderStatus.تم_قبول_الطلب &&
                      k.IsProfileComplete &&
                      a.Latitude.HasValue && a.Longitude.HasValue &&
                      (latitude - a.Latitude.Value) * (latitude - a.Latitude.Value) +
                      (longitude - a.Longitude.Value) * (longitude - a.Longitude.Value)
                      <= (k.DeliveryRadiusInKm / 111.0) * (k.DeliveryRadiusInKm / 111.0)
                select k;

            // This query is only composed here and runs as part of the final query; the Contains
            // on nearbyKitchens limits counting to kitchens that passed the radius filter.
            var orderCounts = _context.Orders.AsNoTracking()
                .Where(o => !o.IsDeleted &&
                            o.CreatedAtUtc >= fromUtc &&
                            o.CreatedAtUtc <= toUtc &&
                            nearbyKitchens.Select(k => k.KitchenId).Contains(o.KitchenId))
                .GroupBy(o => o.KitchenId)
                .Select(g => new
                {
                    KitchenId = g.Key,
                    Count = g.Count()
                });

            // The group join with DefaultIfEmpty is a left join, so nearby kitchens with no orders
            // in the range still appear with OrderCount 0.
            var query = from k in nearbyKitchens
                        join an in _context.Addresses.AsNoTracking()
                            on k.AddressId equals an.AddressId
                        join oc in orderCounts
                            on k.KitchenId equals oc.KitchenId into gj
                        from oc in gj.DefaultIfEmpty()
                        select new KitchenWithOrderCountDto
                        {
                            // FormattedAddress receives the same FullAddress value as FullAddress.
                            KitchenId = k.KitchenId,
                            Name = k.Name,
                            IsOpen = k.IsOpen,
                            OrderCount = oc != null ? oc.Count : 0,
                            IsFavorite = favoriteKitchenIds.Contains(k.KitchenId),
                            Area = an.Area,
                            ImageUrl = k.ImageUrl,
                            FullAddress = an.FullAddress,
                            MachineColor = k.MachineColor,
                            FormattedAddress = an.FullAddress,
                            city = an.City,
                            PhoneNumber1 = k.PhoneNumber1,
                            Latitude = an.Latitude,
                            Longitude = an.Longitude
                        };

            // إجمالي الصفوف
            var totalCount = await query.CountAsync(cancellationToken);

            // تطبيق Pagination
            var items = await query
                .OrderByDescending(x => x.OrderCount)
                .ThenByDescending(x => x.Name)
                .Skip((filter.PageNumber - 1) * filter.PageSize)
                .Take(filter.PageSize)
                .ToListAsync(cancellationToken);

            // totalCount counts all matching kitchens before paging, so it can be larger than the
            // number of items returned.
            return (items, totalCount);
        }




        /// <summary>
        /// Ranks foods by quantity sold in Done, non-deleted orders created in the last three days,
        /// for open, active, accepted kitchens with complete profiles. validFilter is used as given
        /// with no clamping, so PageNumber below 1 leads to a negative Skip.
        /// </summary>
        public async Task<(List<PopularFoodsViewModel> Data, int TotalCount)> GetMostPopularFoodsAsync(
       Guid? CustomerId,
       PaginationFilter validFilter,
       CancellationToken cancellationToken)
        {
            // Get favorite food IDs for the customer in a single query
            var favoriteIds = CustomerId.HasValue
                ? await _context.CustomerFoodFavorites
                    .Where(f => f.CustomerId == CustomerId)
                    .Select(f => f.FoodId)
                    .ToListAsync(cancellationToken)
                : new List<Guid>();

            // Build the main query with optimized joins
            var query = from f in _context.Foods
                            .AsNoTracking()
                            .Where(f => f.IsActive && !f.IsDeleted)
                        join k in _context.Kitchens
                            .AsNoTracking()
                            .Where(k => k.IsActive && k.Status == OrderStatus.تم_قبول_الطلب && k.IsProfileComplete && k.IsOpen)
                            on f.KitchenId equals k.KitchenId
                        join oi in _context.OrderItems
                            .AsNoTracking()
                            .Where(oi => oi.Order.CreatedAtUtc >= DateTime.UtcNow.AddDays(-3)
                                       && oi.Order.OrderStatus == OrderStatus.Done
                                       && !oi.Order.IsDeleted)
                            on f.FoodId equals oi.FoodId
                        join sfp in _context.SubFoodPrices.AsNoTracking().Where(x=>!x.IsDeleted)
                            on f.FoodId equals sfp.FoodId into sfpGroup
                        from sfp in sfpGroup.DefaultIfEmpty()
                        join c in _context.Categories.AsNoTracking()
                            on f.CategoryId equals c.CategoryId
                        group new { f, k, oi, sfp, c } by new
                        {
                            // Joining order items and sub-prices yields one row per order item and
                            // sub-price pair; grouping on the food, kitchen and category fields
                            // folds these back into one row per food. Foods with no qualifying
                            // order item are dropped by the inner join.
                            f.FoodId,
                            f.Name,
                            f.Description,
                            f.ImageUrl,
                            k.KitchenId,
                            KitchenName = k.Name,
                            c.CategoryId,
                            CategoryName = c.Name,
                            f.Price,
                            HasStaticPrice = (bool?)f.HasStaticPrice
                        } into g
                        select new
                        {
                            // SalesCount is summed by a separate subquery instead of from the
                            // group, so the duplicated rows from the sub-price join do not inflate
                            // it. A null sum becomes 0. The Distinct on SubFoodPrices removes the
                            // copies of each sub-price created by the order-item join.
                            FoodId = g.Key.FoodId,
                            Name = g.Key.Name,
                            Description = g.Key.Description,
                            ImageUrl = g.Key.ImageUrl,
                            KitchenId = g.Key.KitchenId,
                            KitchenName = g.Key.KitchenName,
                            categoryId = g.Key.CategoryId,
                            CategoryName = g.Key.CategoryName,
                            Price = g.Key.Price,
                            HasStaticPrice = g.Key.HasStaticPrice,
                            SalesCount = _context.OrderItems
                                .Where(o => o.FoodId == g.Key.FoodId
                                          && o.Order.CreatedAtUtc >= DateTime.UtcNow.AddDays(-3)
                                          && o.Order.OrderStatus == OrderStatus.Done
                                          && !o.Order.IsDeleted)
                                .Sum(o => (int?)o.Quantity) ?? 0,
                            SubFoodPrices = g
                                .Where(x => x.sfp != null)
                                .Select(x => new SubFoodPriceDto
                                {
                                    Price = x.sfp!.Price,
                                    SubFoodPriceId = x.sfp!.SubFoodPriceId,
                                    StrName = x.sfp!.StrName,
                                    strDescription = x.sfp!.strDescription
                                })
                                .Distinct()
                                .ToList()
                        };

            // Calculate total count first
            var totalCount = await query.CountAsync(cancellationToken);

            // Apply pagination
            var foods = await query
                .OrderByDescending(x => x.SalesCount)
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);

            // Map to view model efficiently
            var foodList = foods.Select(item => new PopularFoodsViewModel
            {
                FoodId = item.FoodId,
                Name = item.Name,
                Description = item.Description ?? string.Empty,
                ImageUrl = item.ImageUrl,
                KitchenId = item.KitchenId,
                KitchenName = item.KitchenName,
                categoryId=item.categoryId,
                CategoryName = item.CategoryName,
                SalesCount = item.SalesCount,
                IsFavorite = favoriteIds.Contains(item.FoodId),
                Price = item.Price,
                HasStaticPrice = item.HasStaticPrice,
                SubFoodPrices = item.SubFoodPrices
            }).ToList();

            // The page is ordered only by SalesCount, then mapped in memory, where IsFavorite is
            // checked against the preloaded id list and a null Description becomes an empty
            // string.
            return (foodList, totalCount);
        }




    }

}
