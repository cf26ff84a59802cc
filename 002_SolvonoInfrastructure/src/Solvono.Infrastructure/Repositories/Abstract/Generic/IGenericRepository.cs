/*
 * Declares the per-entity data access contract. Reads take an optional filter and ordering and can
 * run tracked or untracked. Add, update and delete calls only stage changes until SaveChangesAsync
 * writes them.
 */
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract.Generic
{
    public interface IGenericRepository<T> where T : class
    {
        Task<T> GetByIdAsync(Guid id, Expression<Func<T, bool>> filter = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, bool tracking = true, CancellationToken cancellationToken = default);
        /// <summary>
        /// Matches on a UserId column rather than the key, and the ordering decides which of a
        /// user's rows comes first.
        /// </summary>
        Task<T> GetFirstRowByUserIdAsync(Guid UserId, Expression<Func<T, bool>> filter = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderByDesc = null, bool Track = true, CancellationToken cancellationToken = default);
        Task<List<T>> GetAllAsyncDetail(Expression<Func<T, bool>> filter = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns an unexecuted query that the caller can keep composing, and unlike the
        /// single-row reads it is untracked by default.
        /// </summary>
        Task<IQueryable<T>> GetIQueryableListAsync(Expression<Func<T, bool>> predicate = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, bool enableTracking = false);
        Task<int> GetCountAsync(Expression<Func<T, bool>> filter = null, CancellationToken cancellationToken = default);
        Task<bool> GetHasAnyAsync(Expression<Func<T, bool>> filter, CancellationToken cancellationToken = default);
        Task AddAsync(T entity, CancellationToken cancellationToken = default);
        Task AddRangeAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default);
        Task UpdateAsync(T entity, CancellationToken cancellationToken = default);
        Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
        Task DeleteRangeAsync(Expression<Func<T, bool>> filter, CancellationToken cancellationToken = default);
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
