/*
 * Reads categories for paged lists and for single-category checks, joining each category to its
 * kitchen and food items. The two list methods share one pattern: they build a query through
 * ApplyFilterAndOrder, count the full result, then page it and project each row to a view model
 * whose image is resolved through the object storage service. The other two methods answer
 * yes-or-no questions about one category for a given user or food set.
 */
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class CategoryRepository(ApplicationDbContext context, IObjectStorageService objectStorageService) : GenericRepository<Category>(context), ICategoryRepository
    {
        private readonly ApplicationDbContext _context = context;
        private readonly IObjectStorageService _objectStorageService = objectStorageService;

        /// <summary>
        /// Returns one page of categories plus the total match count, marking each category the
        /// given user's kitchen created.
        /// </summary>
        public async Task<(List<CategoriesViewModel>, int)> GetAllCategoriesWithCountAsync(Guid UserId, 
       Expression<Func<Category, bool>>? filter = null,
       Func<IQueryable<Category>, IOrderedQueryable<Category>>? orderBy = null,
       int pageNumber = 1,
       int pageSize = 10,
       bool asNoTracking = true,
       CancellationToken cancellationToken = default)
        {
            var baseQuery = _context.Categories.Include(c => c.Kitchen).AsQueryable();
            var query = ApplyFilterAndOrder(filter, orderBy, asNoTracking);

            // Counted before paging, so the total covers every match rather than just this page;
            // when it is zero the page query is skipped and an empty list is returned.
            int totalCount = await query.CountAsync(cancellationToken);

            if (totalCount == 0)return ([], totalCount);

            // Pages are 1-based: pageNumber 3 with pageSize 10 skips 20 rows and takes the next
            // 10.
            var pagedQuery = query
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize);

            var items = await pagedQuery
                .Select(c => new CategoriesViewModel
                {
                    Id = c.Id,
                    Name = c.Name,
                    Image = string.IsNullOrEmpty(c.Image) ? "" : _objectStorageService.GetObject(c.Image,30),
                    CreatedByMe = c.Kitchen.UserId == UserId?true:false
                })
                .ToListAsync(cancellationToken);
             return (items, totalCount);
        }

        public async Task<(List<CategoriesViewModel>, int)> GetTopCuisinesWithCountAsync(
       Expression<Func<Category, bool>>? filter = null,
       Func<IQueryable<Category>, IOrderedQueryable<Category>>? orderBy = null,
       int pageNumber = 1,
       int pageSize = 10,
       bool asNoTracking = true,
       CancellationToken cancellationToken = default)
        {
            // Without a caller ordering, the most-used categories come first: categories holding
            // 12, 5 and 3 food items are listed in that order.
            var query = ApplyFilterAndOrder(filter, orderBy ?? (q => q.OrderByDescending(c => c.FoodItems.Count)), asNoTracking);

            int totalCount = await query.CountAsync(cancellationToken);

            if (totalCount == 0) return ([], totalCount);

            var items = await query
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .Select(c => new CategoriesViewModel
                {
                    Id = c.Id,
                    Name = c.Name,
                    Image = string.IsNullOrEmpty(c.Image) ? "" : _objectStorageService.GetObject(c.Image, 30)
                })
                .ToListAsync(cancellationToken);
            return (items, totalCount);
        }

        /// <summary>
        /// Yields null when no category has this Id; otherwise its stored image key and whether it
        /// has any food items.
        /// </summary>
        public async Task<CategoriyFoodsCheckViewModel?> GetCategoryFoodAsync(Guid Id, CancellationToken cancellationToken)
        {
            return await _context.Categories
                .Where(cat => cat.Id == Id)
                .Select(c => new CategoriyFoodsCheckViewModel
                {
                     Image=c.Image,
                    HasFoods = c.FoodItems.Any() ? true : false
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<bool> IsMyCreatedCategory(Guid UserId, Guid CategoryId, CancellationToken cancellationToken)
        {
            // True only when the category exists and its kitchen belongs to this user.
            return await _context.Categories.AnyAsync(c => c.Id == CategoryId && c.Kitchen.UserId == UserId,cancellationToken);
        }
    }

}
