/*
 * Declares the promotion data-access contract over the generic Promotion repository. Its
 * single-promotion lookups return either view models or Promotion entities, and one method checks
 * whether a promotion is used in an order. Two filtered, ordered, paged listings share the same
 * argument shapes but return different view model types.
 */
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IPromotionRepository:IGenericRepository<Promotion>
    {
        /// <summary>
        /// Takes both a user id and a promotion id, as GetPromotionByIdAndKitchnsUserIdAsync does;
        /// this one returns a view model, that one the entity.
        /// </summary>
        Task<PromotionViewModel> GetKitchensPromotionAsync(Guid UserId, Guid PromotionId, CancellationToken cancellationToken);
        Task<Promotion> GetPromotionByIdAndKitchnsUserIdAsync(Guid UserId, Guid PromotionId, CancellationToken cancellationToken);
        Task<Promotion> GetPromotionRowAsync(Guid PromotionId, CancellationToken cancellationToken);
        Task<PromotionViewModel> GetPromotionAsync(Guid Id, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the four single-promotion lookups above, cancellationToken here is optional.
        /// </summary>
        Task<bool> GetPromoUsedInOrderAsync(Guid PromotionId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns AppPromotionViewModel items, while GetAllPromotionsAsync returns
        /// PromotionViewModel items for identical arguments.
        /// </summary>
        Task<(List<AppPromotionViewModel>, int)> GetAllKitchensPromotionsAsync(Expression<Func<Promotion, bool>> filter, Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<(List<PromotionViewModel>, int)> GetAllPromotionsAsync(Expression<Func<Promotion, bool>> filter, Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);

    }
}
