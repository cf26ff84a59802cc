/*
 * Part of the customer repository that builds a paged list of deals from a database view and
 * copies stored passwords onto user rows. The deals query starts from the view without change
 * tracking and adds filters only for the inputs given: open now, cuisine, keywords and location.
 * Without coordinates, counting, sorting and paging run in SQL. With coordinates, a bounding-box
 * filter runs in SQL, then the exact distance check, sorting and paging run in memory. The two
 * password methods run the same raw SQL update for one id.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Extensions;
using Solvono.Infrastructure.Contexts;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns one page of rows plus the total count taken before paging. For example,
        /// CurrentPage 3 with PageSize 10 skips 20 rows and takes 10. Filters are chained, so a row
        /// must pass every filter that is enabled.
        /// </summary>
        public async Task<(List<CustomerSideDealsViewModel> Deals, int TotalCount)> GetCustomerSideDealsFromViewAsync(FilterViewModel filter, Guid? cuisineId, decimal? latitude, decimal? longitude, bool isOpenNow = false, CancellationToken cancellationToken = default)
        {
            // Build base query from the view
            var query = SolvonoContext.VwCustomerSideDeals.AsNoTracking().AsQueryable();

            // Apply open-now filter first if enabled
            if (isOpenNow)
            {
                // Get current local date/time
                var now = DateTime.Now;
                // Time since midnight, used to match slot hours; for example 14:30:15 becomes
                // 52215 seconds.
                var currentTime = TimeSpan.FromSeconds(now.TimeOfDay.TotalSeconds);
                // Today's date serves two checks: whether a kitchen's Ramadan date range covers
                // today, and whether a time-table row was created today.
                var currentDate = DateOnly.FromDateTime(now);

                // Build a queryable for today's slots that apply now
                var activeTodaySlots = SolvonoContext.DefKitchenTimeTableDetails
                    .Where(d => d.DefKitchenTimeTable.WeekDay == now.DayOfWeek &&
                                d.Status &&
                                d.DefKitchenTimeTable.Status &&
                                (d.DefKitchenTimeTable.IsRamadan ?? false) == SolvonoContext.Kitchens.Any(k => k.Id == d.DefKitchenTimeTable.KitchenId && k.IsRamadan == true
                                    && currentDate >= k.RamadanFromDate && currentDate <= k.RamadanToDate));

                // Filter: hall plan must be open now; other plans are kept as they are
                query = query.Where(p =>
                    // Only evaluate hall plans; others don't have hall availability requirements
                    p.AddPlanId != Guid.Parse("CEF0FA87-B1EA-43E2-9A35-13DF424366CF") ||
                    // Require a hall plan time slot active now for this kitchen
                    SolvonoContext.KitchenTimeTables
                        .Any(kt => kt.KitchenId == p.KitchenId &&
                                   kt.CreatedDate.Date == currentDate.ToDateTime(new TimeOnly()).Date &&
                                   kt.IsItAvailable &&
                                   kt.RemainingTimeTableQuantityForDelivery > 0 &&
                                   activeTodaySlots.Any(slot =>
                                        slot.DefKitchenTimeTable.KitchenId == kt.KitchenId &&
                                        currentTime >= slot.HourFrom && currentTime <= slot.HourTo)));
            }

            // Category by Cuisine
            if (cuisineId != null)
                query = query.Where(o => SolvonoContext.RestaurantCuisines
                    .Where(r => r.RestaurantId == o.RestaurantId && 
                                r.Status && 
                                r.CreatedBy == o.CreatedBy)
                    .Select(r => r.CuisineId)
                    .ToList()
                    .Contains(cuisineId.Value));

            // Category Keyword
            if (!string.IsNullOrWhiteSpace(filter.Keyword))
            {
                // Splits on spaces and commas, dropping empty pieces, then lowercases each one;
                // for example "Pizza, hot  wings" gives pizza, hot and wings.
                var keywords = filter.Keyword
                    .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(k => k.Trim().ToLower())
                    .ToList();

                // A row is kept when any keyword is a substring of the kitchen name, or of the
                // name of an active, available, non-deleted product of that kitchen.
                query = query.Where(kitchen =>
                    // Kitchen name keyword matching
                    keywords.Any(k => kitchen.KitchenName.ToLower().Contains(k)) ||

                    // Product-level keyword matching
                    SolvonoContext.KitchenProducts
                        .Where(product => product.KitchenId == kitchen.KitchenId &&
                                         product.Status &&
                                         product.IsItAvailable &&
                                         !product.IsDeleted)
                        .Any(product => keywords.Any(k => product.Name.ToLower().Contains(k)))
                );
            }

            // Category by location radius
            if (latitude != null && longitude != null)
            {
                // Server-side first pass: bound the result set to the radius bounding box
                // using translatable range predicates, so they run in SQL instead of EF in-memory.
                decimal radius = (decimal)filter.Radius;
                // Keeps only kitchens whose latitude and longitude each lie within radius of the
                // given point; for example latitude 40 with radius 0.5 allows 39.5 to 40.5. Only
                // rows inside this box are fetched for the exact check.
                query = query.Where(o =>
                    o.KitchenLatitude >= ((decimal)latitude - radius) &&
                    o.KitchenLatitude <= ((decimal)latitude + radius) &&
                    o.KitchenLongitude >= ((decimal)longitude - radius) &&
                    o.KitchenLongitude <= ((decimal)longitude + radius));

                // Final exact distance filter (plus null-guard on coords) runs client-side.
                var finalQuery = query.AsEnumerable().Where(o =>
                    o.KitchenLatitude != null &&
                    o.KitchenLongitude != null &&
                    CalculateDistance((decimal)latitude, (decimal)longitude, (decimal)o.KitchenLatitude, (decimal)o.KitchenLongitude) < radius);

                // Sort the results
                finalQuery = SortCustomerSideDeals(finalQuery, filter.SortBy);
                
                // TotalCount must be computed BEFORE pagination for proper pagination metadata
                int totalCountTemp = finalQuery.Count();
                
                // Paging and mapping happen only when at least one row passed the distance filter.
                if (totalCountTemp != 0)
                {
                    // This paging runs in memory over the sorted sequence, after the count has
                    // been taken.
                    finalQuery = finalQuery.Skip((filter.CurrentPage - 1) * (int)filter.PageSize).Take((int)filter.PageSize);

                    // Map to DTO
                    var deals = BaseMapper.MapListTo<CustomerSideDealsViewModel, VwCustomerSideDealskDTO>(finalQuery.ToList());

                    // The count is the number of rows within the radius, not the size of this
                    // page.
                    return (deals, totalCount: totalCountTemp);
                }
                // When nothing lies within the radius, this branch returns null for the list with
                // a count of zero, while the other branch returns an empty list.
                return (null, totalCount: 0);
            }
            else
            {
                // Apply pagination, compute total BEFORE pagination for proper metadata
                var totalCount = await query.CountAsync(cancellationToken);
                // Returns early so the sorted page query is not run when the filters match no
                // rows.
                if (totalCount == 0)
                    return ([], 0);
                // Sorting, Skip and Take are built on the query and sent to SQL together, and only
                // the requested page is loaded.
                var finalQuery = await SortCustomerSideDeals(query, filter.SortBy)
                    .Skip((filter.CurrentPage - 1) * (int)filter.PageSize)
                    .Take((int)filter.PageSize)
                    .ToListAsync(cancellationToken);

                // Map to DTO
                var deals = BaseMapper.MapListTo<CustomerSideDealsViewModel, VwCustomerSideDealskDTO>(finalQuery);

                // The total count was taken from the filtered query before sorting and paging.
                return (deals, totalCount: totalCount);
            }
        }

        /// <summary>
        /// Sets the user's Password to the value from the newest UserPasswords row for the same id,
        /// ordered by CreatedDate. If that user has no UserPasswords row, the subquery yields NULL
        /// and the update tries to write NULL.
        /// </summary>
        public async Task UpdateUserPasswordAsyncRemote(Guid customerId, CancellationToken cancellationToken = default)
        {
            // The interpolated id is passed as a SQL parameter by ExecuteSqlInterpolatedAsync, not
            // pasted into the SQL text.
            await SolvonoContext.Database.ExecuteSqlInterpolatedAsync(
                $@"
            UPDATE Admin_Users 
            SET Password = (
                SELECT TOP 1 Password 
                FROM UserPasswords 
                WHERE UserId = {customerId}
                ORDER BY CreatedDate DESC
            )
            WHERE Id = {customerId}",
                cancellationToken);

            return;
        }
        /// <summary>
        /// Runs the same statement as UpdateUserPasswordAsyncRemote on the same context, so both
        /// give the same result for a given id.
        /// </summary>
        public async Task UpdateUserPasswordAsyncLocal(Guid CustomerId, CancellationToken cancellationToken = default)
        {
            await SolvonoContext.Database.ExecuteSqlInterpolatedAsync(
                $@"
            UPDATE Admin_Users 
            SET Password = (
                SELECT TOP 1 Password 
                FROM UserPasswords 
                WHERE UserId = {CustomerId}
                ORDER BY CreatedDate DESC
            )
            WHERE Id = {CustomerId}",
                cancellationToken);

            return;
        }
    }
}
