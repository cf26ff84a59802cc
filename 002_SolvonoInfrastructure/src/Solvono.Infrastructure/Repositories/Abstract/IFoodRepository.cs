/*
 * Declares the data contract for food items, built on the generic repository for FoodItem. It
 * offers filtered, ordered and paged queries that return view models, lookups by item id for
 * details and images, and writes that attach keywords, set the active status or the out-of-stock
 * flag, and remove an item.
 */
using Solvono.DataObject.DTOs.Deal;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IFoodRepository : IGenericRepository<FoodItem>
    {
        /// <summary>
        /// The filter is an expression tree and the ordering is a function over IQueryable, so both
        /// can be composed into the query before the PaginationFilter picks a page; the result
        /// pairs the list with an int.
        /// </summary>
        Task<(List<PopularFoodsViewModel>, int)> GetTopFoodsAsync(Expression<Func<FoodItem, bool>> queryFilter, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<(List<FoodsForDealViewModel>, int)> FoodsForDealAsync(Expression<Func<FoodItem, bool>> queryFilter, Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<FoodDetailsViewModel> GetFoodItemWithDetailsAsync(Guid foodId, CancellationToken cancellationToken = default);
        Task<string> GetFoodsOneImageAsync(Guid foodItemId, CancellationToken cancellationToken = default);

        Task<List<FoodImagesViewModel>> GetFoodImagesAsync(Guid foodItemId, CancellationToken cancellationToken = default);

        Task<FoodDetailsOrderedStatusViewModel> GetFoodItemWithDetailsOrderedStatusAsync(Guid foodId, CancellationToken cancellationToken = default);
        Task AddFoodKeywordAsync(FoodItem foodItem, List<Keyword> newKeywords, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the read methods above, these take a cancellation token with no default, so
        /// callers must pass one.
        /// </summary>
        Task<bool> GetHasOrderAsync(Guid Id, CancellationToken cancellationToken);
        Task<bool> ItemActiveInactiveAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken);
        Task<bool> ItemOutOfStockAsync(Guid Id, bool status, CancellationToken cancellationToken);
        /// <summary>
        /// The only synchronous member; it returns a string array instead of a Task.
        /// </summary>
        string[] RemoveFoodItem(Guid FoodId);
    }
}
