/*
 * Reads payment transactions, wallets, wallet transactions and saved payment methods, and stages
 * changes to them, through one ApplicationDbContext that is also handed to the generic base
 * repository. Each lookup returns the first match, or null when there is none. The add, update and
 * remove calls only mark entities in the context's change tracker, so nothing reaches the database
 * until SaveChanges runs on that context. The listing method loads transactions with their order,
 * kitchen, customer and user, and returns a total count alongside them.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class PaymentTransactionRepository : GenericRepository<PaymentTransaction>, IPaymentTransactionRepository
    {
        /// <summary>
        /// Holds the same instance passed to the base class, so changes staged here and through the
        /// base repository share one change tracker.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public PaymentTransactionRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<Wallet?> GetWallletAsync(Guid WalletId, CancellationToken cancellationToken)
        {
            return await _context.Wallets
                .Where(pt => pt.Id == WalletId)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<WalletTransaction?> GetWallletTransactionAsync(string TransferId, CancellationToken cancellationToken)
        {
            return await _context.WalletTransactions
                .Where(pt => pt.StripeTransactionId == TransferId)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<PaymentTransaction?> GetPaymentIntentTransactionAsync(string PaymentIntentId, CancellationToken cancellationToken)
        {
            return await _context.PaymentTransactions.Where(pt => pt.PaymentIntentId == PaymentIntentId).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<PaymentTransaction?> GetPaymentTransactionAsync(Guid OrderId, string PaymentIntentId, CancellationToken cancellationToken)
        {
            // Matches on either the order id or the payment intent id, so a row matching only one
            // of them is still returned; with several matches and no ordering, the database
            // decides which one comes back.
            return await _context.PaymentTransactions.Where(pt => pt.OrderId == OrderId || pt.PaymentIntentId == PaymentIntentId).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<(List<PaymentTransaction>, int)> GetPaymentsTransactions(
        System.Linq.Expressions.Expression<Func<PaymentTransaction, bool>>? filter,
        Func<IQueryable<PaymentTransaction>, IOrderedQueryable<PaymentTransaction>>? orderBy,
        bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // A null filter becomes an always-true predicate, so every transaction is listed; both
            // Include chains start at Order so kitchen and customer with user load in the same
            // query.
            IQueryable<PaymentTransaction> query = _context.PaymentTransactions
                .ApplyTracking(asNoTracking)
                .Include(k => k.Order)
                    .ThenInclude(k => k.Kitchen)
                .Include(k => k.Order)
                    .ThenInclude(k => k.Customer)
                        .ThenInclude(k => k.User)
                .Where(filter ?? (k => true));

            // Apply ordering
            query = orderBy != null
                ? orderBy(query)
                : query.OrderByDescending(k => k.Order.CreatedAt);

            // Counts the filtered query before loading it, and zero skips the second round trip;
            // no paging is applied, so the count equals the list length.
            var totalCount = await query.CountAsync(cancellationToken);

            if (totalCount == 0)
                return (new List<PaymentTransaction>(), totalCount);

            var data = await query.ToListAsync(cancellationToken);
            return (data, totalCount);
        }

        public async Task<Guid?> GetPaymentMethodAsync(string PaymentMethodId, Guid UserId, CancellationToken cancellationToken = default)
        {
            // Casting Id to a nullable Guid makes a missing method yield null rather than
            // Guid.Empty.
            var paymentMethodGuidId = await _context.PaymentMethods.Where(p => p.PaymentMethodId == PaymentMethodId
            && p.UserId == UserId).Select(p => (Guid?)p.Id).FirstOrDefaultAsync(cancellationToken);

            return paymentMethodGuidId;
        }

        public async Task AddPaymentMethodAsync(PaymentMethod paymentMethod, CancellationToken cancellationToken = default)
        {
            await _context.PaymentMethods.AddAsync(paymentMethod, cancellationToken);
        }

        /// <summary>
        /// Runs synchronously and only marks the whole wallet as modified in the tracker.
        /// </summary>
        public void UpdateWalletAsync(Wallet wallet)
        {
            _context.Wallets.Update(wallet);
        }

        public void UpdateWalletTransactionAsync(WalletTransaction walletTransaction)
        {
            _context.WalletTransactions.Update(walletTransaction);
        }

        public async Task<bool> DeletePaymentTransactionById(Guid transactionId, CancellationToken cancellationToken = default)
        {
            // Loads the entity so Remove has a tracked instance; returns false for an unknown id,
            // and the row is deleted only on save.
            var request = await _context.PaymentTransactions.FirstOrDefaultAsync(t => t.Id == transactionId, cancellationToken);
            if (request == null) return false;

            _context.PaymentTransactions.Remove(request);

            return true;
        }
    }
}
