/*
 * Reads one page of wallet transactions as view models, together with the count of all rows that
 * match. The filter, tracking choice and ordering are built into a single query first. That query
 * is then counted and paged, so the total covers the whole filtered set rather than just the
 * returned page.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Threading;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<(List<WalletTransactionViewModel> items, int totalRecords)> GetWalletTransactionHistoryAsync(
        Expression<Func<WalletTransaction, bool>>? queryFilter,
        bool asNoTracking = false,
        Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>>? orderBy = null,
        CancellationToken cancellationToken = default,
        PaginationFilter? validFilter = null)
    {
        // A null filter becomes an always-true predicate, so every wallet transaction is included.
        IQueryable<WalletTransaction> entitiesQuery = _context.WalletTransactions
            .Where(queryFilter ?? (k => true))
            .ApplyTracking(asNoTracking);
        // With no caller ordering, newest transactions come first; ordering is set before
        // ApplyPagination so each page is cut from the ordered sequence.
        entitiesQuery = orderBy == null
            ? entitiesQuery.OrderByDescending(k => k.TransactionDate)
            : orderBy(entitiesQuery);

        var totalRecords = await entitiesQuery.CountAsync(cancellationToken);
        // When nothing matches, the second query is skipped and an empty list is returned with a
        // total of 0.
        if (totalRecords == 0)
            return (new List<WalletTransactionViewModel>(), totalRecords);

        var items = await entitiesQuery
            .ApplyPagination(validFilter)
            .Select(history => new WalletTransactionViewModel
            {
                Id = history.Id,
                OrderId = history.TransactionType == WalletTransactionType.Order ? history.OrderId : null,
                Amount = history.Amount,
                TransactionDate = history.TransactionDate,
                TransactionType = history.TransactionType,
                Description = history.Description,
                Status = history.Status
            })
            .ToListAsync(cancellationToken);

        return (items, totalRecords);
    }

    public async Task ResetKitchenWallet(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        var owner = await _context.Kitchens.Where(k => k.Id == KitchenId)
            .Select(k => k.Owner)
            .FirstOrDefaultAsync(cancellationToken);
    }
}
