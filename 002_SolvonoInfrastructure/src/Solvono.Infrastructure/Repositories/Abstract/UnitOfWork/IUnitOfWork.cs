/*
 * Hands out a generic repository for any class entity type and groups their changes, so callers
 * can begin a transaction, save, then commit or roll back. Implements both IDisposable and
 * IAsyncDisposable.
 */
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using System;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract.UnitOfWork
{
    public interface IUnitOfWork : IDisposable, IAsyncDisposable
    {
        IGenericRepository<T> GetRepository<T>() where T : class;
        Task BeginTransactionAsync(CancellationToken cancellationToken = default);
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
        Task CommitAsync(CancellationToken cancellationToken = default);
        Task RollbackAsync(CancellationToken cancellationToken = default);
    }
}
