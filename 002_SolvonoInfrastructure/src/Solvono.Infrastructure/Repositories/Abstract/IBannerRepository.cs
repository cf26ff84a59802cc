/*
 * Declares banner data access on top of the generic Banner repository, adding a lookup of one
 * banner DTO by Guid and a paged listing.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Abstract;

public interface IBannerRepository : IGenericRepository<Banner>
{
    Task<GetBannerDto> GetBannerAsync(Guid Id, CancellationToken cancellationToken);
    /// <summary>
    /// Takes a filter expression, an ordering function and pagination settings, and returns banner
    /// DTOs paired with an integer; tracking is off by default.
    /// </summary>
    Task<(List<GetBannerDto>, int)> GetAllBannersAsync(
          Expression<Func<Banner, bool>> filter,
          Func<IQueryable<Banner>, IOrderedQueryable<Banner>> orderBy,
          PaginationFilter validFilter,
          bool asNoTracking = true,
          CancellationToken cancellationToken = default
    );
}
