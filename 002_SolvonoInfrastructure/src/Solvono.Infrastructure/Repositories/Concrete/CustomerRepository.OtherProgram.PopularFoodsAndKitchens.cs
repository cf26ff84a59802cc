/*
 * Ranks foods and kitchens by how many NewTransactions rows reference them and returns one page of
 * each ranking, with display details and rating histograms. Both methods follow the same path: a
 * grouped transaction query gives (id, count) pairs, an optional filter narrows them, and the
 * count of all groups becomes totalCount. The rows are then sorted by count descending and cut by
 * page number and size. The page's ids drive two more queries, one for entity details and one for
 * per-rate review counts, and a final loop joins them in ranking order. The asNoTracking flag only
 * adds AsNoTracking to those follow-up queries.
 */
using Solvono.DataObject.Context;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Public;

using Solvono.DataObject.Entities;
using Solvono.Infrastructure.PropertyConstants;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;

using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    /// <summary>
    /// Returns one page of approved, non-deleted foods ordered by transaction count, plus the
    /// number of such foods across all pages. For example, page 1 with size 10 reads the top ten
    /// and page 2 the next ten. Foods with no transaction never appear, because the ranking starts
    /// from transactions with an inner join.
    /// </summary>
    public async Task<(List<PopularFoodsViewModel>, int totalCount)> GetPopularFoodsAsync(
            PaginationFilter validFilter,
            bool asNoTracking,
            Expression<Func<Food, bool>> queryFilter,
            CancellationToken cancellationToken
        )
    {
        // Local alias used by the query-syntax expression below; the later queries read _dbContext
        // directly, which is the same instance.
        var dbContext = _dbContext;

        // Inner-joins transactions to foods and groups by food id, so each row is one food and
        // orderCount is its number of transaction rows; three transactions on food 7 give (7, 3).
        // The query is not run here, so the filter and paging below are composed into the same
        // SQL.
        var popularFoodsQuery = from t1 in dbContext.NewTransactions
                                join f1 in dbContext.Foods on t1.FoodId equals f1.Id
                                where f1.IsAproved == true
                                where !f1.IsDeleted
                                group new { t1, f1 } by t1.FoodId into tg
                                select new
                                {
                                    FoodId = tg.Key,
                                    orderCount = tg.Count()
                                };

        // The caller's Food predicate is passed through GetKitchenSelector and applied to the
        // grouped rows before counting, so both totalCount and the page reflect it; a null filter
        // leaves the ranking unfiltered.
        if (queryFilter is not null)
        {
            popularFoodsQuery = popularFoodsQuery.AsQueryable().Where(GetKitchenSelector(queryFilter));
        }

        // Counts groups, not transactions, so this is the number of distinct ranked foods. It is
        // taken before Skip and Take so callers can work out how many pages exist.
        var totalCount = await popularFoodsQuery.CountAsync(cancellationToken);

        // Page numbers start at one: page 3 of size 10 skips 20 rows and takes up to 10. Rows with
        // equal orderCount have no further sort key.
        var popularFoodsResult = await popularFoodsQuery
                                        .OrderByDescending(p => p.orderCount)
                                        .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                        .Take(validFilter.PageSize)
                                        .Select
                                            (
                                                pr =>
                                                new
                                                {
                                                    FoodId = pr.FoodId,
                                                    OrderCount = pr.orderCount
                                                }
                                            )
                                        .ToListAsync();

        // foodIdList keeps the descending order-count order of the page. The loop below walks it
        // to restore that order, because the Contains queries have no ORDER BY and return rows in
        // no set order. An empty page gives an empty list, so the later queries return nothing.
        var foodIdList = popularFoodsResult.Select(p => p.FoodId).ToList();
        // Loads each page food with its shop and kitchen names in one query. A food with no shop
        // gets empty names and a zero minimum order amount, so no null navigation is read. The two
        // branches are identical except that the first adds AsNoTracking, so the Food entities it
        // returns are not tracked by the context.
        var foodDetailListResult = asNoTracking ? await _dbContext.Foods
                                                    .Select
                                                    (
                                                        f =>
                                                        new
                                                        {
                                                            Food = f,
                                                            ShopName = f.Shop == null ? string.Empty : f.Shop.ShopName,
                                                            KitchenName = f.Shop == null ? string.Empty : f.Shop.Kitchen.KitchenName,
                                                            KitchenMinimumOrderingAmountTry = f.Shop == null ? 0 : f.Shop.Kitchen.MinimumOrderingAmountTry
                                                        }
                                                    )
                                                    .AsNoTracking()
                                                    .Where(x => foodIdList.Contains(x.Food.Id))
                                                    .ToListAsync()
                                            :
                                            await _dbContext.Foods
                                                    .Select
                                                    (
                                                        f =>
                                                        new
                                                        {
                                                            Food = f,
                                                            ShopName = f.Shop == null ? string.Empty : f.Shop.ShopName,
                                                            KitchenName = f.Shop == null ? string.Empty : f.Shop.Kitchen.KitchenName,
                                                            KitchenMinimumOrderingAmountTry = f.Shop == null ? 0 : f.Shop.Kitchen.MinimumOrderingAmountTry
                                                        }
                                                    )
                                                    .Where(x => foodIdList.Contains(x.Food.Id))
                                                    .ToListAsync();

        // Builds a rating histogram for the page's foods by grouping reviews on (FoodId, Rate) and
        // counting each group. Reviews rated 5, 5 and 4 on food 7 give the rows (7, 5, 2) and (7,
        // 4, 1). Foods without reviews produce no rows here. Again, the branches differ only by
        // AsNoTracking.
        var foodRateDetails = asNoTracking ? await _dbContext.Reviews
                                                    .AsNoTracking()
                                                    .Where(r => foodIdList.Contains(r.FoodId))
                                                    .GroupBy
                                                    (
                                                        rg =>
                                                        new
                                                        {
                                                            rg.FoodId,
                                                            rg.Rate
                                                        }
                                                    )
                                                    .Select
                                                    (
                                                        rg =>
                                                        new
                                                        {
                                                            rg.Key.FoodId,
                                                            rg.Key.Rate,
                                                            RateCount = rg.Count()
                                                        }
                                                    )
                                                    .OrderBy(r => r.FoodId)
                                                    .ToListAsync(cancellationToken)
                                    :
                                    await _dbContext.Reviews
                                            .Where(r => foodIdList.Contains(r.FoodId))
                                            .GroupBy
                                            (
                                                rg =>
                                                new
                                                {
                                                    rg.FoodId,
                                                    rg.Rate
                                                }
                                            )
                                            .Select
                                            (
                                                rg =>
                                                new
                                                {
                                                    rg.Key.FoodId,
                                                    rg.Key.Rate,
                                                    RateCount = rg.Count()
                                                }
                                            )
                                            .OrderBy(r => r.FoodId)
                                            .ToListAsync(cancellationToken);

        var popularFoodsListViewModel = new List<PopularFoodsViewModel>();

        // Builds one view model per ranked id, in ranking order. The detail and rating lists are
        // searched in memory for each id, and both lists are no larger than one page of data.
        foreach (var foodId in foodIdList)
        {
            // Detail rows are matched on Food.Id, and each id has at most one row because the
            // query selects foods by primary key.
            var food = foodDetailListResult.FirstOrDefault(f => f.Food.Id == foodId);

            // Collects this food's histogram rows; an unreviewed food gets an empty RateCounts
            // list, not null.
            var rateCountList = foodRateDetails.Where(r => r.FoodId == foodId).Select
                                                                                (r =>
                                                                                    new RatingCountViewModel
                                                                                    {
                                                                                        Rate = r.Rate,
                                                                                        RateCount = r.RateCount
                                                                                    }
                                                                                )
                                                                                .ToList();

            // OrderCount is read back from the page results, so it equals the count used for
            // ranking. When the stored FoodType is null, the name of the enum's zero value is
            // used. HasStock is true only when the orderable stock count is above zero.
            // FoodMaxQuantity carries the per-customer order limit.
            popularFoodsListViewModel.Add
                (
                    new PopularFoodsViewModel
                    {
                        FoodId = foodId,
                        OrderCount = popularFoodsResult.Where(p => p.FoodId == foodId).Select(p => p.OrderCount).FirstOrDefault(),
                        FoodName = food.Food.FoodName,
                        FoodType = Enum.GetName(food.Food.FoodType ?? 0),
                        Image = food.Food.FoodPhotoUrl,
                        RateCounts = rateCountList,
                        FoodMaxQuantity = food.Food.MaxOrderQuantityForCustomer,
                        HasStock = food.Food.FoodStockOrderableCount > 0,
                        ShopInfo = new PopularFoodsShopInfoViewModel
                        {
                            ShopName = food.ShopName,
                            KitchenName = food.KitchenName
                        }
                    }
                );
        }

        // totalCount is the filtered count taken before paging, so it can exceed the list length.
        // A page past the end returns an empty list with a non-zero total.
        return (popularFoodsListViewModel, totalCount);
    }

    /// <summary>
    /// Ranks kitchens the same way as GetPopularFoodsAsync, but counts transactions across every
    /// food of every shop of a kitchen. It also reports whether the given customer follows each
    /// kitchen. publicCustomerDto may be null; it only affects IsFollowed.
    /// </summary>
    public async Task<(List<KitchenWithOrderCountDto> listKitchens, int totalCount)> GetPopularKitchensAsync(
            PublicCustomerDto publicCustomerDto,
            PaginationFilter validFilter,
            bool asNoTracking,
            Expression<Func<Kitchen, bool>> queryFilter,
            CancellationToken cancellationToken
        )
    {
        var dbContext = _dbContext;

        // Chains transaction to food to shop to kitchen with inner joins. Only active, non-deleted
        // shops and approved, active, non-deleted kitchens are kept, and the food itself is not
        // filtered on approval or deletion here. Grouping on kitchen id makes OrderCount the
        // number of transaction rows that reach that kitchen through any of its foods; two
        // transactions on one food and one on another food of the same kitchen give 3.
        var popularKitchensQuery = from t1 in dbContext.NewTransactions
                                   join f1 in dbContext.Foods on t1.FoodId equals f1.Id
                                   join s1 in dbContext.Shops on f1.ShopId equals s1.Id
                                   join k1 in dbContext.Kitchens on s1.KitchenId equals k1.Id
                                   where s1.IsActive == true
                                   where !s1.IsDeleted
                                   where k1.IsAproved == true && k1.IsActive == true
                                   where !k1.IsDeleted
                                   group new { t1, s1, k1 } by k1.Id into tg
                                   select new
                                   {
                                       KitchenId = tg.Key,
                                       OrderCount = tg.Count()
                                   };

        // As in the food ranking, the Kitchen predicate goes through GetKitchenSelector and
        // narrows the grouped rows before both the count and the page are taken.
        if (queryFilter is not null)
        {
            popularKitchensQuery = popularKitchensQuery.AsQueryable().Where(GetKitchenSelector(queryFilter));
        }

        // Number of distinct ranked kitchens before paging, used by callers for page counts.
        var totalCount = await popularKitchensQuery.CountAsync(cancellationToken);

        // Uses the same one-based paging: page 1 of size 20 skips 0 rows and takes up to 20,
        // ordered by OrderCount descending.
        var popularKitchensResult = await popularKitchensQuery
                                            .OrderByDescending(p => p.OrderCount)
                                            .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                            .Take(validFilter.PageSize)
                                            .Select
                                            (
                                                pr =>
                                                new
                                                {
                                                    KitchenId = pr.KitchenId,
                                                    OrderCount = pr.OrderCount
                                                }
                                            )
                                            .ToListAsync();

        var listKitchens = new List<KitchenWithOrderCountDto>();

        // Ranking-ordered ids of this page. An empty page leaves the later queries and the loop
        // with nothing to do.
        var kitchenIdList = popularKitchensResult.Select(p => p.KitchenId).ToList();
        // Loads each page kitchen with values computed in the database. IsFollowed is checked only
        // when a customer with a positive CustomerId is given, so a null dto or a zero id yields
        // false for every kitchen. HasFood is true when any shop of the kitchen has any food row.
        // HasStock is true when any such food has a FoodStockQuantity above zero, with a null
        // quantity treated as zero. The branches differ only by AsNoTracking.
        var kitchensListResult = asNoTracking ? await _dbContext.Kitchens
                                                    .Select
                                                    (
                                                        k =>
                                                            new
                                                            {
                                                                Kitchen = k,
                                                                IsFollowed = publicCustomerDto != null && publicCustomerDto.CustomerId > 0 ? k.KitchenFollowers.Where(kf => kf.CustomerId == publicCustomerDto.CustomerId).Any() : false,
                                                                ImageGalleryCount = k.ImageGallery.Count,
                                                                HasFood = k.Shops.SelectMany(s => s.Foods).Any() ? true : false,
                                                                HasStock = k.Shops.SelectMany(s => s.Foods.Where(f => (f.FoodStockQuantity ?? 0) > 0).AsQueryable()).Any() ? true : false
                                                            }
                                                    )
                                                    .AsNoTracking()
                                                    .Where(k => kitchenIdList.Contains(k.Kitchen.Id))
                                                    .ToListAsync()
                                                :
                                                await _dbContext.Kitchens
                                                        .Select
                                                        (
                                                            k =>
                                                                new
                                                                {
                                                                    Kitchen = k,
                                                                    IsFollowed = publicCustomerDto != null && publicCustomerDto.CustomerId > 0 ? k.KitchenFollowers.Where(kf => kf.CustomerId == publicCustomerDto.CustomerId).Any() : false,
                                                                    ImageGalleryCount = k.ImageGallery.Count,
                                                                    HasFood = k.Shops.SelectMany(s => s.Foods).Any() ? true : false,
                                                                    HasStock = k.Shops.SelectMany(s => s.Foods.Where(f => (f.FoodStockQuantity ?? 0) > 0).AsQueryable()).Any() ? true : false
                                                                }
                                                        )
                                                        .Where(k => kitchenIdList.Contains(k.Kitchen.Id))
                                                        .ToListAsync();


        // Per-kitchen rating histogram keyed on the review's KitchenId and Rate, with the same
        // shape as the food histogram; kitchens without reviews get no rows.
        var kitchenRateDetails = asNoTracking ? await _dbContext.Reviews
                                                        .AsNoTracking()
                                                        .Where(r => kitchenIdList.Contains(r.KitchenId))
                                                        .GroupBy
                                                        (
                                                             rg =>
                                                             new
                                                             {
                                                                 rg.KitchenId,
                                                                 rg.Rate
                                                             }
                                                        )
                                                        .Select
                                                        (
                                                            rg =>
                                                            new
                                                            {
                                                                rg.Key.KitchenId,
                                                                rg.Key.Rate,
                                                                RateCount = rg.Count()
                                                            }
                                                        )
                                                        .OrderBy(r => r.KitchenId)
                                                        .ToListAsync(cancellationToken)
                                                :
                                                await _dbContext.Reviews
                                                        .Where(r => kitchenIdList.Contains(r.KitchenId))
                                                        .GroupBy
                                                        (
                                                             rg =>
                                                             new
                                                             {
                                                                 rg.KitchenId,
                                                                 rg.Rate
                                                             }
                                                        )
                                                        .Select
                                                        (
                                                            rg =>
                                                            new
                                                            {
                                                                rg.Key.KitchenId,
                                                                rg.Key.Rate,
                                                                RateCount = rg.Count()
                                                            }
                                                        )
                                                        .OrderBy(r => r.KitchenId)
                                                        .ToListAsync(cancellationToken);


        // Walks ids in ranking order, so the output keeps the descending OrderCount order whatever
        // order the detail rows came back in.
        foreach (var kitchenId in kitchenIdList)
        {
            var kitchenData = kitchensListResult.FirstOrDefault(k => k.Kitchen.Id == kitchenId);

            // A ranked kitchen without a detail row is dropped. The returned list can then hold
            // fewer items than the page size while totalCount still includes that kitchen.
            if (kitchenData is null)
            {
                continue; // in case there is no matched kitchen
            }

            // An unreviewed kitchen gets an empty RateCounts list, not null.
            var rateCountList = kitchenRateDetails.Where(r => r.KitchenId == kitchenId).Select
                                                                                    (r =>
                                                                                        new RatingCountViewModel
                                                                                        {
                                                                                            Rate = r.Rate,
                                                                                            RateCount = r.RateCount
                                                                                        }
                                                                                    )
                                                                                    .ToList();

            // Copies the stored kitchen columns from the loaded entity and adds the
            // database-computed flags and gallery count. OrderCount is taken from the page
            // results, so it matches the ranking.
            var kitchenWithOrderCountDto = new KitchenWithOrderCountDto
            {
                KitchenId = kitchenId,
                OrderCount = popularKitchensResult.Where(p => p.KitchenId == kitchenId).Select(p => p.OrderCount).FirstOrDefault(),
                KitchenName = kitchenData.Kitchen.KitchenName,
                Logo = kitchenData.Kitchen.Logo,
                TaxOffice = kitchenData.Kitchen.TaxOffice,
                TaxIdentity = kitchenData.Kitchen.TaxIdentity,
                Address = kitchenData.Kitchen.Address,
                MinimumOrderingAmountTry = kitchenData.Kitchen.MinimumOrderingAmountTry,
                PhoneNumber = kitchenData.Kitchen.PhoneNumber,
                OpensAtUtc = kitchenData.Kitchen.OpensAtUtc,
                ClosesAtUtc = kitchenData.Kitchen.ClosesAtUtc,
                Info = kitchenData.Kitchen.Info,
                KitchenActiveStatus = kitchenData.Kitchen.KitchenActiveStatus,
                IsFollowed = kitchenData.IsFollowed,
                ImageGalleryCount = kitchenData.ImageGalleryCount,
                HasFood = kitchenData.HasFood,
                HasStock = kitchenData.HasStock,
                DietaryOptions = kitchenData.Kitchen.DietaryOptions,
                RateCounts = rateCountList
            };

            listKitchens.Add(kitchenWithOrderCountDto);
        }

        // As with foods, totalCount is the kitchen count taken before paging and does not change
        // when kitchens are skipped in the loop.
        return (listKitchens, totalCount);
    }
}
