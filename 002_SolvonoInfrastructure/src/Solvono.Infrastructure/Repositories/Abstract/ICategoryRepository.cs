/*
 * Declares category data access over the generic Category repository. It offers paged category
 * view models paired with an integer, a category's food-check view by id, and a check of whether a
 * given user created a given category.
 */
using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;

namespace Solvono.Infrastructure.Repositories.Abstract;

public interface ICategoryRepository : IGenericRepository<Category>
{
    /// <summary>
    /// Filter and ordering are nullable, and paging defaults to page 1 with 10 items, with tracking
    /// off.
    /// </summary>
    Task<(List<CategoriesViewModel>, int)> GetTopCuisinesWithCountAsync(
           Expression<Func<Category, bool>>? filter = null,
           Func<IQueryable<Category>, IOrderedQueryable<Category>>? orderBy = null,
           int pageNumber = 1,
           int pageSize = 10,
           bool asNoTracking = true,
           CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same parameters as the method above, plus a required user id as the first
    /// argument.
    /// </summary>
    Task<(List<CategoriesViewModel>, int)> GetAllCategoriesWithCountAsync(
          Guid UserId,
          Expression<Func<Category, bool>>? filter = null,
          Func<IQueryable<Category>, IOrderedQueryable<Category>>? orderBy = null,
          int pageNumber = 1,
          int pageSize = 10,
          bool asNoTracking = true,
          CancellationToken cancellationToken = default);
    Task<CategoriyFoodsCheckViewModel> GetCategoryFoodAsync(Guid Id, CancellationToken cancellationToken); 
    Task<bool> IsMyCreatedCategory(Guid UserId, Guid CategoryId, CancellationToken cancellationToken);
}
