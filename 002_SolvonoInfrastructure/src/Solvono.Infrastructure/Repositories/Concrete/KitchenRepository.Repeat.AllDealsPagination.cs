/*
 * Loads deals together with their active item restrictions and each restriction's category and
 * product, then hands the query to the shared pagination helper with the caller's filter, ordering
 * and tracking choice. Each deal on the returned page becomes a view model with its items, its
 * remaining days in the caller's time zone and its provider logo. The page is returned together
 * with the record count from the helper.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.MobileNotifications;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Settings;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Helper;
using Solvono.Infrastructure.Persistence;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Models.Response.App;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        public async Task<DealsViewModel> GetAllDealsPaginationAsync(Expression<Func<Deal, bool>> queryFilter, PaginationFilter validFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, string TimeZone, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // The filtered collection is included twice so that both Category and Product are
            // loaded through ThenInclude, and inactive restrictions never reach the loop below.
            IQueryable<Deal> query = _dbContext.Deals
            .Include(p => p.DealItemRestrictions.Where(prv => prv.IsActive))
            .ThenInclude(p => p.Category)
            .Include(p => p.DealItemRestrictions.Where(prv => prv.IsActive))
            .ThenInclude(p => p.Product)
            .AsQueryable();

            // The first tuple item becomes TotalCount and the second is the list of deals mapped
            // below.
            var (recordsFiltered, data) = await FilterGenericByPaginationAndOrderBy(query, validFilter, orderBy, queryFilter, asNoTracking, cancellationToken);

            var deals = new List<AllDealsViewModel>();
            foreach (var deal in data)
            {
                var products = new List<DealProductsViewModel>();
                foreach (var dlItRestriction in deal.DealItemRestrictions)
                {
                    var productViewModel = new DealProductsViewModel
                    {
                        ProductId = dlItRestriction.Product?.Id,
                        CategoryId = dlItRestriction.Category?.Id,
                        ItemName = dlItRestriction.ItemType == (int)ItemTypeEnum.Product ? dlItRestriction?.Product?.Name : dlItRestriction.Category == null ? "" : dlItRestriction.Category.Name,
                        ItemImage = dlItRestriction.ItemType == (int)ItemTypeEnum.Product ? dlItRestriction?.Product?.ImageUrl : dlItRestriction.Category == null ? "" : dlItRestriction.Category.ImageUrl,
                        ItemType = dlItRestriction.ItemType,
                        ItemTypeEnum = dlItRestriction.ItemType == (int)ItemTypeEnum.Product ? ItemTypeEnum.Product : ItemTypeEnum.Category,
                    };
                    products.Add(productViewModel);
                }
                AllDealsViewModel dealViewModel = new AllDealsViewModel
                {
                    Id = deal.Id,
                    Name = deal.Name,
                    RemainingDays = deal.To.HasValue ? (DateTime.Now.ConvertTimeZoneTo(deal.To.Value.ToDateTime(new TimeOnly(0, 0), DateTimeKind.Utc), TimeZone).Date - DateTime.UtcNow.ConvertTimeZoneTo(TimeZone).Date).Days : 0,
                    DealImage = deal.ImageUrl,
                    KitchenLogo = _dbContext.DealProviders.FirstOrDefault(p => p.Id == deal.DealProviderId).LogoImageUrl,
                    Price = deal.Price,
                    NewPrice = deal.NewPrice,
                    Products = products
                };
                deals.Add(dealViewModel);
            }
            var dealsViewModel = new DealsViewModel
            {
                TotalCount = recordsFiltered,
                Deals = deals,
            };
            return dealsViewModel;
        }
    }
}
