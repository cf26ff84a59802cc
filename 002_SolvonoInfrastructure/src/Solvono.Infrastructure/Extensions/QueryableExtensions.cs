/*
 * Small IQueryable helpers that add no-tracking, an Include or a page window to a query without
 * running it, so EF Core translates them along with the rest of the query.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Extensions
{
    public static class QueryableExtensions
    {
        public static IQueryable<T> ApplyTracking<T>(this IQueryable<T> query, bool asNoTracking = true) where T : class
            => asNoTracking ? query.AsNoTracking() : query;

        public static IQueryable<T> ApplyInclude<T, TProperty>(this IQueryable<T> query, Expression<Func<T, TProperty>> navigation) where T : class
            => query.Include(navigation);

        /// <summary>
        /// PageNumber is 1-based: page 3 with a size of 10 skips 20 rows and takes 10, and page 1
        /// skips none.
        /// </summary>
        public static IQueryable<T> ApplyPagination<T>(this IQueryable<T> query, PaginationFilter validFilter)
            => query.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize);
    }
}
