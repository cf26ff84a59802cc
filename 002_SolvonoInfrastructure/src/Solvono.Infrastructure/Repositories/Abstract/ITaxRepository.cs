/*
 * Extends the generic repository for Tax with a paged TaxesViewModel query and a lookup of a
 * single Tax by Guid.
 */
using Solvono.DataObject.DTOs.Tax;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract;

public interface ITaxRepository : IGenericRepository<Tax>
{
    /// <summary>
    /// Paging uses plain pageNumber and pageSize, defaulting to page 1 with 10 items, instead of a
    /// PaginationFilter.
    /// </summary>
    Task<(List<TaxesViewModel>, int)> GetTaxesAsync(Expression<Func<Tax, bool>>? filter = null, Func<IQueryable<Tax>, IOrderedQueryable<Tax>>? orderBy = null, int pageNumber = 1, int pageSize = 10, bool asNoTracking = true, CancellationToken cancellationToken = default);
    Task<Tax> GetTaxAsync(Guid Id, CancellationToken cancellationToken = default);
}
