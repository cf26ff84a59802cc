/*
 * Part of the rider repository: it pages a rider's wallet transaction history, averages ratings
 * over the rider's non-cancelled orders, and sets a sub-wallet accessor id on a loaded rider. The
 * history query counts the filtered rows before paging, so callers get one page plus the overall
 * total. The accessor id is only set on the entity returned by GetByIdAsync and is not saved here.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
	public partial class RiderRepository : GenericRepository<DataObject.Entities.Rider>, IRiderRepository
    {
        public async Task<(List<WalletTransactionViewModel> data, int totalRecords)> GetRiderWalletTransactionHistories(Expression<Func<WalletTransaction, bool>>? queryFilter,
           bool asNoTracking,
           Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>> orderBy,
           CancellationToken cancellationToken,
           PaginationFilter validFilter)
        {
            // A null filter becomes an always-true predicate, so every wallet transaction is
            // included.
            var query = _context.WalletTransactions.Where(queryFilter ?? (k => true))
                .ApplyTracking(asNoTracking);

            // Without a caller ordering, transactions are sorted newest first before paging is
            // applied.
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.TransactionDate);

            // The count runs before pagination, so totalRecords is the full filtered total, not
            // the page size; zero returns early and skips the page query.
            var totalRecords = await query.CountAsync(cancellationToken);
            if (totalRecords == 0) return (new List<WalletTransactionViewModel>(), totalRecords);

            // OrderId is exposed only for credit transactions; all other types get null.
            var histories = await query
                .ApplyPagination(validFilter)
            .Select(history => new WalletTransactionViewModel
            {
                Id = history.Id,
                OrderId = history.TransactionType == TransactionType.Credit ? history.OrderId : null,
                Amount = history.Amount,
                TransactionDate = history.TransactionDate,
                TransactionType = history.TransactionType,
                Description = history.Description,
                Status = history.Status,

            }).ToListAsync(cancellationToken);

            return (histories, totalRecords);
        }

        public async Task<double> GetRiderAverageRatingAsync(Guid RiderId, CancellationToken cancellationToken)
        {
            var ratings = await _context.Orders
                .AsNoTracking()
                .Where(o => o.RiderId == RiderId && o.Status != OrderStatus.Cancelled)
                .Select(r => (int?)r.Rating)
                .ToListAsync(cancellationToken);

            // Average over int? skips nulls, so ratings 4, null, 5 give 4.5; no orders, or only
            // null ratings, yield 0.
            return ratings.Any() ? ratings.Average() ?? 0 : 0;
        }

        public async Task StoreSubWalletAccessorIdAsync(Guid RiderId, long subWalletAccessorId, CancellationToken cancellationToken)
        {
            var rider = await GetByIdAsync(RiderId, cancellationToken: cancellationToken);
            // The null-forgiving operator assumes the rider exists.
            rider!.SubWalletAccessorId = subWalletAccessorId;
        }
    }
}
