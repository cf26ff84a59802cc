/*
 * Lists foods from active, available kitchens whose names contain a logged search term, ranked by
 * that term's search count, and keeps those within a maximum distance of the customer's default
 * address. The database query builds the view models and search counts, then results are loaded
 * and filtered by distance in memory. Paging comes last, so the returned count is the total left
 * after the distance filter.
 */
using Solvono.DataObject.DTOs.Food;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Solvono.Shared.Models.Pagination;
using Solvono.Infrastructure.Helpers;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<(List<PopularFoodsViewModel>, int)> GetTopPicksFoodsBySearchAsync(Guid? CustomerId, PaginationFilter validFilter, CancellationToken cancellationToken)
        {
            // With no search log rows there is nothing to rank, so an empty page and zero total
            // are returned before any food query runs.
            var haslogs = await _context.TopPicksLogs.AnyAsync();
            if (!haslogs) return (new List<PopularFoodsViewModel>(), 0);

            var allFoods = _context.FoodItems
            .Include(f => f.FoodItem_Images)
            .Include(f => f.Category).ThenInclude(c => c.Kitchen)
            .Include(f => f.SizeVariants)
            .Where(f => f.Category.Kitchen.User.Status == UserStatus.Active && f.Category.Kitchen.IsAvailable)
            .AsQueryable();


            // Price is the cheapest size variant's Amount, or 0 with no variants. Rating averages
            // the reviews on all of the kitchen's orders and falls back to 0 when none exist.
            // noOfSearches takes Count from the first log whose Term occurs in the food name, so
            // foods matching no term get 0 and are dropped. Ties in count are ordered by name.
            var query = allFoods
            .Select(f => new
            {
                Food = new PopularFoodsViewModel
                {
                    Id = f.Id,
                    Name = f.Name,
                    Description = f.Description,
                    GstTaxPercentage = f.GstTaxPercentage,
                    Image = f.FoodItem_Images.Any() && !string.IsNullOrEmpty(f.FoodItem_Images.FirstOrDefault().Path) ? _objectStorageService.GetObject(f.FoodItem_Images.FirstOrDefault().Path, 30) : "",
                    Price = f.SizeVariants.Any() ? f.SizeVariants.OrderBy(s => s.Amount).FirstOrDefault().Amount : 0,
                    Coordinates = f.Category.Kitchen.LongitudeLatitude,
                    RatedByUsers = f.Category.Kitchen.Orders
                                            .Count(o => o.CustomerOrderReview != null),
                    Rating = f.Category.Kitchen.Orders
                                    .Where(o => o.CustomerOrderReview != null)
                                    .Select(o => (double?)o.CustomerOrderReview.Rating)
                                    .Average() ?? 0,
                    MenuType = f.MenuType,
                    IsFavourite = CustomerId.HasValue ? _context.FavouriteFoods.Any(fav => fav.FoodItemId == f.Id && fav.CustomerId == CustomerId.Value) : false
                },
                noOfSearches = _context.TopPicksLogs.Any(t => f.Name.Contains(t.Term)) ? _context.TopPicksLogs.Where(t => f.Name.Contains(t.Term))
                                                                                        .Select(t => t.Count).FirstOrDefault() : 0
            }).Where(f => f.noOfSearches > 0).OrderByDescending(f => f.noOfSearches).ThenBy(f => f.Food.Name).AsQueryable();

            // When no default address matches this customer, coordinates stays null and lat and
            // lon below remain null.
            var coordinates = await _context.CustomerAddresses
            .Where(a => a.CustomerId == CustomerId && a.IsDefault == true)
            .Select(a => a.LongitudeLatitude)
            .FirstOrDefaultAsync(cancellationToken);

            double? lat = null;
            double? lon = null;

            if (!string.IsNullOrEmpty(coordinates))
            {
                var parts = coordinates.Split(',');

                // A value such as "12.5,77.25" gives lat 12.5 and lon 77.25. Any other part count,
                // or a part that fails to parse, leaves both null.
                if (parts.Length == 2 && double.TryParse(parts[0], out var latitude) && double.TryParse(parts[1], out var longitude))
                {
                    lat = latitude;
                    lon = longitude;
                }
            }

            // The distance check calls a helper and runs per row, so the query is materialised
            // first and that filter runs in memory.
            var results = await query.ToListAsync(cancellationToken);


            var filteredResults = results.Where(f =>
            {
                var kitchenLat = f.Food.Coordinates;
                // This runs a separate database lookup for each loaded result.
                var kitchenLon = _context.FoodItems.Where(fi => fi.Id == f.Food.Id).Select(fi => fi.Category.Kitchen.LongitudeLatitude).FirstOrDefault();

                return GeolocationHelper.CalculateDistance(lat, lon, kitchenLat, kitchenLon) <= GlobalConstants.RestaurentMaxDistanceCoverage;
            }).ToList();

            // The total is taken after the distance filter and before paging, so it counts every
            // page.
            var count = filteredResults.Count;
            if (count == 0) return (new List<PopularFoodsViewModel>(), 0);


            // PageNumber 3 with PageSize 10 skips 20 rows and takes the next 10. Only the view
            // models are returned, without the search counts.
            var data = filteredResults
            .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
            .Take(validFilter.PageSize).Select(f => f.Food).ToList();

            return (data, count);
        }
    }
}
