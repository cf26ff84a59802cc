/*
 * Reads promotions through the EF Core context and either returns entities or projects rows into
 * view models. The two list methods share one pipeline: load related data, apply the tracking
 * choice, filter, order, count the whole filtered set, then page and project. Single lookups match
 * by promotion id, some also requiring that the promotion's kitchen belongs to a given user id.
 * One further query checks whether any order references a promotion. The class extends a generic
 * repository built on the same context.
 */
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Extensions;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class PromotionRepository : GenericRepository<Promotion>, IPromotionRepository
    {
        /// <summary>
        /// Same context instance handed to the base class; every query in this class reads from it.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public PromotionRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns one page of promotions plus the total number matching the filter, without
        /// kitchen details in each item.
        /// </summary>
        public async Task<(List<AppPromotionViewModel>, int)> GetAllKitchensPromotionsAsync(Expression<Func<Promotion, bool>>? filter, Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>>? orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // A null filter becomes a predicate that accepts every row, so the caller gets all
            // promotions paged.
            var query = _context.Promotions.Include(k => k.User).Include(k => k.Kitchen).Include(k => k.ClaimedPromotions).ApplyTracking(asNoTracking).Where(filter ?? (k => true));

            // A caller's orderBy fully replaces the default newest-CreatedAt-first order. Paging
            // needs a defined order, because otherwise rows can repeat or go missing across pages.
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.CreatedAt);

            // Counted before paging, so the number is the total across all pages. For example, 45
            // matches with a page size of 10 give 10 items and a count of 45.
            int count = await query.CountAsync(cancellationToken);

            // With nothing matching, the second database round trip for the page is skipped and an
            // empty list is returned.
            if (count == 0)
            {
                return ([], count);
            }
            // ClaimsCount is computed inside the database query from the claimed promotions of
            // each row, not from loaded collections.
            var result = await query.ApplyPagination(validFilter).Select(b => new AppPromotionViewModel()
            {
                Id = b.Id,
                PromoCode = b.PromoCode,
                CodeName = b.CodeName,
                Description = b.Description,
                StartDate = b.StartDate,
                EndDate = b.EndDate,
                Status = b.Status,
                MinBasketValue = b.MinBasketValue,
                Discount = b.Discount,
                Is_Percentage = b.Is_Percentage,
                ForUsers = b.ForUsers,
                PromoQuantity = b.PromoQuantity,
                ClaimsCount = b.ClaimedPromotions.Count(),
            }).ToListAsync(cancellationToken);
            return (result, count);
        }

        /// <summary>
        /// Same filtering, ordering, counting and paging as the method above, but each item also
        /// carries its kitchen's id and name.
        /// </summary>
        public async Task<(List<PromotionViewModel>, int)> GetAllPromotionsAsync(Expression<Func<Promotion, bool>>? filter, Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>>? orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var query = _context.Promotions.Include(k => k.User).Include(k => k.Kitchen).Include(k => k.ClaimedPromotions).ApplyTracking(asNoTracking).Where(filter ?? (k => true));

            query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.CreatedAt);

            int count = await query.CountAsync(cancellationToken);

            if (count == 0)
            {
                return ([], count);
            }
            var result = await query.ApplyPagination(validFilter).Select(b => new PromotionViewModel()
            {
                Id = b.Id,
                PromoCode = b.PromoCode,
                CodeName = b.CodeName,
                Description = b.Description,
                StartDate = b.StartDate,
                EndDate = b.EndDate,
                Status = b.Status,
                MinBasketValue = b.MinBasketValue,
                Discount = b.Discount,
                Is_Percentage = b.Is_Percentage,
                ForUsers = b.ForUsers,
                PromoQuantity = b.PromoQuantity,
                ClaimsCount = b.ClaimedPromotions.Count(),
                Kitchen = new PromotionKitchenViewModel()
                {
                    Id = b.Kitchen.Id,
                    Name = b.Kitchen.Name,
                }
            }).ToListAsync(cancellationToken);
            return (result, count);
        }


        /// <summary>
        /// True as soon as any order references this promotion id; AnyAsync does not count all
        /// matching orders.
        /// </summary>
        public async Task<bool> GetPromoUsedInOrderAsync(Guid PromotionId, CancellationToken cancellationToken)
        {
            return await _context.Orders.AnyAsync(b => b.PromotionId == PromotionId, cancellationToken);
        }

        /// <summary>
        /// The ownership check runs in the same query, so a promotion of another user's kitchen
        /// returns null exactly like an unknown id. The returned entity has its Kitchen loaded.
        /// </summary>
        public async Task<Promotion?> GetPromotionByIdAndKitchnsUserIdAsync(Guid UserId, Guid PromotionId, CancellationToken cancellationToken)
        {
            return await _context.Promotions.Where(b => b.Id == PromotionId && b.Kitchen.UserId == UserId).Include(b => b.Kitchen).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Owner-scoped projection of one promotion with kitchen id and name. ClaimsCount is not
        /// set here, unlike in the list methods.
        /// </summary>
        public async Task<PromotionViewModel?> GetKitchensPromotionAsync(Guid UserId, Guid PromotionId, CancellationToken cancellationToken)
        {
            return await _context.Promotions.Where(b => b.Id == PromotionId && b.Kitchen.UserId == UserId).Include(b => b.User).Include(b => b.Kitchen).ApplyTracking().Select(b => new PromotionViewModel()
            {
                Id = b.Id,
                PromoCode = b.PromoCode,
                CodeName = b.CodeName,
                Description = b.Description,
                StartDate = b.StartDate,
                EndDate = b.EndDate,
                Status = b.Status,
                MinBasketValue = b.MinBasketValue,
                Discount = b.Discount,
                Is_Percentage = b.Is_Percentage,
                ForUsers = b.ForUsers,
                PromoQuantity = b.PromoQuantity,
                Kitchen = new PromotionKitchenViewModel()
                {
                    Id = b.Kitchen.Id,
                    Name = b.Kitchen.Name,
                }
            }).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Plain entity lookup by id with no related data loaded; returns null when no row matches.
        /// </summary>
        public async Task<Promotion?> GetPromotionRowAsync(Guid PromotionId, CancellationToken cancellationToken)
        {
            return await _context.Promotions.Where(p => p.Id == PromotionId).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Same projection as GetKitchensPromotionAsync but with no owner condition, so any
        /// promotion id resolves.
        /// </summary>
        public async Task<PromotionViewModel?> GetPromotionAsync(Guid Id, CancellationToken cancellationToken)
        {
            return await _context.Promotions.Where(b => b.Id == Id).Include(b => b.User).Include(b => b.Kitchen).ApplyTracking().Select(b => new PromotionViewModel()
            {
                Id = b.Id,
                PromoCode = b.PromoCode,
                CodeName = b.CodeName,
                Description = b.Description,
                StartDate = b.StartDate,
                EndDate = b.EndDate,
                Status = b.Status,
                MinBasketValue = b.MinBasketValue,
                Discount = b.Discount,
                Is_Percentage = b.Is_Percentage,
                ForUsers = b.ForUsers,
                PromoQuantity = b.PromoQuantity,
                Kitchen = new PromotionKitchenViewModel()
                {
                    Id = b.Kitchen.Id,
                    Name = b.Kitchen.Name,
                }
            }).FirstOrDefaultAsync(cancellationToken);
        }
    }
}
