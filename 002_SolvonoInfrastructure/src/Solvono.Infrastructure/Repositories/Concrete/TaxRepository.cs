/*
 * Reads tax records through Entity Framework Core on top of a generic repository. The paged
 * listing builds a filtered, ordered query, counts every match, then projects one page into view
 * models. In those view models the creation time is shown in the owning user's time zone when one
 * is set. The single lookup reads by id straight from the context's tax set.
 */
using System.Linq.Expressions;

using Solvono.Shared.Helpers.TimeZoneHelper;

using Microsoft.EntityFrameworkCore;

using Solvono.DataObject.DTOs.Tax;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class TaxRepository(ApplicationDbContext context, ITimeZoneHelper timeZoneHelper) : GenericRepository<Tax>(context), ITaxRepository
    {
        private readonly ApplicationDbContext _context = context;
        private readonly ITimeZoneHelper _timeZoneHelper = timeZoneHelper;

        /// <summary>
        /// Returns one page of taxes together with the total match count, so callers can work out
        /// how many pages exist.
        /// </summary>
        public async Task<(List<TaxesViewModel>, int)> GetTaxesAsync(
         Expression<Func<Tax, bool>>? filter = null,
         Func<IQueryable<Tax>, IOrderedQueryable<Tax>>? orderBy = null,
         int pageNumber = 1,
         int pageSize = 10,
         bool asNoTracking = true,
         CancellationToken cancellationToken = default)
        {
            IQueryable<Tax> query = ApplyFilterAndOrder(filter, orderBy, asNoTracking);

            // The count runs before paging, so it covers all matches and not just this page.
            var totalCount = await query.CountAsync(cancellationToken);
            // With no matches the page query is skipped and an empty list comes back with count 0.
            if (totalCount == 0)
                return ([], totalCount);

            // Page 3 with size 10 skips (3 - 1) * 10 = 20 rows and takes at most 10.
            var Items = await query
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .Select(c => new TaxesViewModel()
                {
                    Id = c.Id,
                    Name = c.Name,
                    Percentage = c.Percentage,
                    IsActive = c.IsActive,

                    CreatedAt = c.User.TimeZone != null
                           ? _timeZoneHelper.ConvertUtcToUserLocalTime(c.User.TimeZone, c.CreatedAt).ToString("dd/MM/yyyy HH:mm:ss")
                           : c.CreatedAt.ToString("dd/MM/yyyy HH:mm:ss"),
                })
                .ToListAsync(cancellationToken);

            return (Items, totalCount);
        }
        public async Task<Tax?> GetTaxAsync(Guid Id, CancellationToken cancellationToken)
        {
            // Returns null when no tax has this id.
            return await _context.Taxes.FirstOrDefaultAsync(t => t.Id == Id, cancellationToken);
        }
    }
}
