/*
 * Reads banner records as GetBannerDto projections that carry the creator's name and the kitchen's
 * id and name. Stored image keys become strings from the object storage service via GetObject with
 * 30, and banners without an image get an empty string. The list method filters, orders, counts
 * and then pages, while the single lookup matches by id. Both methods build the same DTO shape, so
 * a field added to one projection should be added to the other.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Repositories.Concrete;

public class BannerRepository : GenericRepository<Banner>, IBannerRepository
{
    private readonly ApplicationDbContext _context;
    private readonly IObjectStorageService _objectStorageService;
    /// <summary>
    /// The context goes to the generic base and is also kept here for direct access to the Banners
    /// set.
    /// </summary>
    public BannerRepository(ApplicationDbContext context, IObjectStorageService objectStorageService, ITimeZoneHelper timeZoneHelper) : base(context)
    {
        _context = context;
        _objectStorageService = objectStorageService;
    }

    public async Task<(List<GetBannerDto>, int)> GetAllBannersAsync(Expression<Func<Banner, bool>> filter, Func<IQueryable<Banner>, IOrderedQueryable<Banner>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        // A null filter becomes an always-true predicate, so every banner is included.
        IQueryable<Banner> query = _context.Banners.ApplyTracking(asNoTracking)
                                            .Include(k => k.User)
                                            .Include(k => k.Kitchen)
                                            .Where(filter ?? (k => true));
        // Ordering is applied before counting and paging, and without an orderBy the newest
        // CreatedAt comes first.
        query = orderBy == null ? query.OrderByDescending(k => k.CreatedAt) : orderBy(query);
        // The count covers every filtered row rather than just one page, so with 45 matches the
        // total is 45 even if ApplyPagination returns fewer.
        var totalCount = await query.CountAsync(cancellationToken);
        // With no matches, the second query for the page is skipped.
        if(totalCount == 0)
        {
            return (new List<GetBannerDto>(), totalCount);
        }
        var queryListDto = await query.ApplyPagination(validFilter).Select(b => new GetBannerDto
        {
            Id = b.Id,
            Title = b.Title,
            Description = b.Description,
            Image = b.Image != null ? _objectStorageService.GetObject(b.Image, 30) : "",
            Filename = b.Filename,
            StartDate = b.StartDate,
            EndDate = b.EndDate,
            Status = b.Status,
            CreatedAt = b.CreatedAt,
            UpdatedAt = b.UpdatedAt,
            CreatedBy = b.User.Name,
            Kitchen = new GetBannerKitchenDto
            {
                Id = b.Kitchen.Id,
                Name = b.Kitchen.Name
            }
        }).ToListAsync(cancellationToken);
        // The tuple holds the page items first and the full filtered count second.
        return (queryListDto, totalCount);
    }
    /// <summary>
    /// Returns null when no banner has the given id, because FirstOrDefaultAsync finds no row;
    /// ApplyTracking gets true, matching the list method's default.
    /// </summary>
    public async Task<GetBannerDto> GetBannerAsync(Guid Id, CancellationToken cancellationToken)
    {
        return await _context.Banners.Where(b => b.Id == Id)
                                    .Include(b => b.User)
                                    .Include(b => b.Kitchen)
                                    .ApplyTracking(true)
                                    .Select(b => new GetBannerDto
                                    {
                                        Id = b.Id,
                                        Title = b.Title,
                                        Description = b.Description,
                                        Image = b.Image != null ? _objectStorageService.GetObject(b.Image, 30) : "",
                                        Filename = b.Filename,
                                        StartDate = b.StartDate,
                                        EndDate = b.EndDate,
                                        Status = b.Status,
                                        CreatedAt = b.CreatedAt,
                                        UpdatedAt = b.UpdatedAt,
                                        CreatedBy = b.User.Name,
                                        Kitchen = new GetBannerKitchenDto
                                        {
                                            Id = b.Kitchen.Id,
                                            Name = b.Kitchen.Name
                                        }
                                    })
                                    .FirstOrDefaultAsync(cancellationToken);
    }
}
