/*
 * Applies the tracking choice, skips earlier pages and reads one page into a list.
 */
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Extensions
{
    public static class PagedQueryExtensions
    {
        // One page of the query's rows (pages count from 1)
        public static async Task<List<T>> GetPagedAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize, bool asNoTracking = true, CancellationToken cancellationToken = default) where T : class
        {
            // Page 3 of size 10 skips 20 rows and takes 10.
            return await query.ApplyTracking(asNoTracking).Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);
        }
    }
}
