/*
 * Declares the payment transaction data-access contract over the generic PaymentTransaction
 * repository, which also reaches wallets, wallet transactions and payment methods. It covers
 * lookups by user, transfer id, payment intent id and order, and an insert of a payment method. It
 * also has a filtered, ordered transaction listing, wallet updates and a delete by id.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IPaymentTransactionRepository:  IGenericRepository<PaymentTransaction>
    {
        Task<Wallet> GetWallletAsync(Guid UserId,CancellationToken cancellationToken = default);
        Task<WalletTransaction> GetWallletTransactionAsync(string TransferId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Same name as the IPaymentMethodRepository lookup, but this one also takes a UserId.
        /// </summary>
        Task<Guid?> GetPaymentMethodAsync(string PaymentMethodId, Guid UserId, CancellationToken cancellationToken = default);
        Task AddPaymentMethodAsync(PaymentMethod paymentMethod, CancellationToken cancellationToken = default);
        Task<PaymentTransaction> GetPaymentIntentTransactionAsync(string PaymentIntentId, CancellationToken cancellationToken = default);
        Task<PaymentTransaction> GetPaymentTransactionAsync(Guid OrderId, string PaymentIntentId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a filter and orderBy but no PaginationFilter, unlike the other listings in these
        /// contracts.
        /// </summary>
        Task<(List<PaymentTransaction>, int)> GetPaymentsTransactions(Expression<Func<PaymentTransaction, bool>> filter, Func<IQueryable<PaymentTransaction>, IOrderedQueryable<PaymentTransaction>> orderBy, bool asNoTracking = true, CancellationToken cancellationToken = default);
        /// <summary>
        /// Despite the Async suffix, both update methods return void and take no cancellation
        /// token.
        /// </summary>
        void UpdateWalletAsync(Wallet wallet);
        void UpdateWalletTransactionAsync(WalletTransaction walletTransaction);
        Task<bool> DeletePaymentTransactionById(Guid transactionId, CancellationToken cancellationToken = default);
    }
}
