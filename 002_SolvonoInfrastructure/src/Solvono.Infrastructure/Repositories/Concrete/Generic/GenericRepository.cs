/*
 * Implements the generic contract over one EF Core DbSet of the supplied context. Every read
 * except GetHasAnyAsync goes through ApplyFilterAndOrder, and each method then adds its own key
 * match, count or list. Writes only change the context's change tracker. SaveChangesAsync then
 * saves everything pending on that context, including changes staged through other repositories
 * that share it.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract.Generic;

namespace Solvono.Infrastructure.Repositories.Concrete.Generic
{
    // Every entity of this program has a Guid key named Id; user-owned ones a Guid UserId.
    public class GenericRepository<T> : IGenericRepository<T> where T : class
    {
        private readonly ApplicationDbContext _dbContext;
        private readonly DbSet<T> _dbSet;

        public GenericRepository(ApplicationDbContext context)
        {
            _dbContext = context;
            _dbSet = context.Set<T>();
        }

        /// <summary>
        /// The steps run in a fixed order: the tracking choice on the set, then Where, then the
        /// caller's ordering. This way the ordering only ever sees rows that passed the filter.
        /// </summary>
        protected IQueryable<T> ApplyFilterAndOrder(Expression<Func<T, bool>> filter, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy, bool asNoTracking)
        {
            IQueryable<T> query = asNoTracking ? _dbSet.AsNoTracking() : _dbSet;
            if (filter != null)
            {
                query = query.Where(filter);
            }
            return orderBy != null ? orderBy(query) : query;
        }

        /// <summary>
        /// The tracking flag is inverted into asNoTracking. The Id match is added after the
        /// caller's filter and ordering, so a row that fails either one gives null.
        /// </summary>
        public async Task<T> GetByIdAsync(Guid id, Expression<Func<T, bool>> filter = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, bool tracking = true, CancellationToken cancellationToken = default)
        {
            return await ApplyFilterAndOrder(filter, orderBy, !tracking)
                .FirstOrDefaultAsync(e => EF.Property<Guid>(e, "Id") == id, cancellationToken);
        }

        /// <summary>
        /// Works like GetByIdAsync but matches a Guid property named UserId. When a user has
        /// several rows, the first one under orderByDesc is returned; for example, sorting by
        /// creation date descending returns the newest row.
        /// </summary>
        public async Task<T> GetFirstRowByUserIdAsync(Guid UserId, Expression<Func<T, bool>> filter = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderByDesc = null, bool Track = true, CancellationToken cancellationToken = default)
        {
            return await ApplyFilterAndOrder(filter, orderByDesc, !Track)
                .FirstOrDefaultAsync(e => EF.Property<Guid>(e, "UserId") == UserId, cancellationToken);
        }

        public async Task<List<T>> GetAllAsyncDetail(Expression<Func<T, bool>> filter = null, CancellationToken cancellationToken = default)
        {
            return await ApplyFilterAndOrder(filter, null, true).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Builds the query synchronously and wraps it in a finished task. No database call happens
        /// until the caller enumerates the query.
        /// </summary>
        public Task<IQueryable<T>> GetIQueryableListAsync(Expression<Func<T, bool>> predicate = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, bool enableTracking = false)
        {
            return Task.FromResult(ApplyFilterAndOrder(predicate, orderBy, !enableTracking));
        }

        public async Task<int> GetCountAsync(Expression<Func<T, bool>> filter = null, CancellationToken cancellationToken = default)
        {
            return await ApplyFilterAndOrder(filter, null, true).CountAsync(cancellationToken);
        }

        /// <summary>
        /// Goes straight to the set without ApplyFilterAndOrder, so the filter is required here and
        /// tracking plays no part.
        /// </summary>
        public async Task<bool> GetHasAnyAsync(Expression<Func<T, bool>> filter, CancellationToken cancellationToken = default)
        {
            return await _dbSet.AnyAsync(filter, cancellationToken);
        }

        public async Task AddAsync(T entity, CancellationToken cancellationToken = default)
        {
            await _dbSet.AddAsync(entity, cancellationToken);
        }

        public async Task AddRangeAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default)
        {
            await _dbSet.AddRangeAsync(entities, cancellationToken);
        }

        public Task UpdateAsync(T entity, CancellationToken cancellationToken = default)
        {
            _dbSet.Update(entity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// FindAsync looks up by primary key and checks already tracked entities before it queries.
        /// An unknown id is ignored.
        /// </summary>
        public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var entity = await _dbSet.FindAsync([id], cancellationToken);
            if (entity != null)
            {
                _dbSet.Remove(entity);
            }
        }

        /// <summary>
        /// Loads every matching row into memory first and then marks each one deleted. When nothing
        /// matches, nothing is marked.
        /// </summary>
        public async Task DeleteRangeAsync(Expression<Func<T, bool>> filter, CancellationToken cancellationToken = default)
        {
            _dbSet.RemoveRange(await _dbSet.Where(filter).ToListAsync(cancellationToken));
        }

        public async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            return await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
