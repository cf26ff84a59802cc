/*
 * Coordinates one EF Core context across repositories and an optional database transaction.
 * Repositories from GetRepository all share that context, so one SaveChangesAsync or CommitAsync
 * writes everything they staged. The expected order is BeginTransactionAsync, then the staging
 * work, then CommitAsync or RollbackAsync.
 */
using Microsoft.EntityFrameworkCore.Storage;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Repositories.Concrete.Generic;

namespace Solvono.Infrastructure.Repositories.Concrete.UnitOfWork
{
    public class UnitOfWork(ApplicationDbContext context) : IUnitOfWork
    {
        private readonly ApplicationDbContext _context = context;
        private IDbContextTransaction _transaction;

        /// <summary>
        /// Builds a new repository on each call; only the context is shared between them.
        /// </summary>
        public IGenericRepository<T> GetRepository<T>() where T : class => new GenericRepository<T>(_context);

        public async Task BeginTransactionAsync(CancellationToken cancellationToken = default)
        {
            _transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
        }

        public async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            return await _context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Saves first so that the staged changes fall inside the transaction when it commits. With
        /// no transaction begun, it just saves.
        /// </summary>
        public async Task CommitAsync(CancellationToken cancellationToken = default)
        {
            await _context.SaveChangesAsync(cancellationToken);
            if (_transaction != null)
            {
                await _transaction.CommitAsync(cancellationToken);
                await _transaction.DisposeAsync();
                _transaction = null;
            }
        }

        public async Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            if (_transaction != null)
            {
                await _transaction.RollbackAsync(cancellationToken);
                await _transaction.DisposeAsync();
                _transaction = null;
            }
        }

        /// <summary>
        /// Only the transaction is disposed; the context is not disposed here.
        /// </summary>
        public void Dispose() => _transaction?.Dispose();

        public async ValueTask DisposeAsync()
        {
            if (_transaction != null)
            {
                await _transaction.DisposeAsync();
            }
        }
    }
}
