/*
 * Read-only queries behind the kitchen app: the signed-in user's kitchen profile, paged reviews,
 * the average rating, and wallet-transaction totals and per-day sales for one kitchen. Each method
 * builds an EF Core query on the shared _context and filters in the database. Each one then
 * materializes its result asynchronously with the caller's cancellation token. The two money
 * methods repeat the same join of wallet transactions to orders, filtered by kitchen and an
 * optional inclusive date range. None of the shown methods writes data.
 */
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Jobs;
using Solvono.DataObject.DTOs.KitchenApp;
using Solvono.DataObject.DTOs.Order.Command;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Exceptions;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Finds the kitchen whose owning User has the given user's Id, without tracking, and
        /// copies it into a view model. The API key comes from the passed-in user, not from the
        /// kitchen row.
        /// </summary>
        public async Task<KitchenMeViewModel> GetKitchenMeViewModelAsync(User user, CancellationToken cancellationToken)
        {
            var kitchen = await _context.Kitchens
                .AsNoTracking()
                .FirstOrDefaultAsync(k => k.User.Id == user.Id, cancellationToken);

            // A user with no kitchen gets null despite the non-nullable return type, so callers
            // must check for it.
            if (kitchen is null) return null!;

            // Null image URLs become empty strings, so the view model never carries null for
            // Profile_URL or Banner_URL.
            var viewModel = new KitchenMeViewModel
            {
                Id = kitchen.Id,
                Name = kitchen.Name,
                Email = kitchen.Email,
                PhoneNumber = kitchen.PhoneNumber,
                IncludedNationalId = kitchen.IncludedNationalId,
                IncludedNamesOfFoodTypes = kitchen.IncludedNamesOfFoodTypes,
                Location = kitchen.Location,
                Latitude = kitchen.Latitude,
                Longitude = kitchen.Longitude,
                APIKey = user.APIKey,
                Profile_URL = kitchen.Profile_URL ?? "",
                Banner_URL = kitchen.Banner_URL ?? ""
            };

            return viewModel;
        }

        public async Task<(List<KitchenReviewViewModel> reviews, int TotalRecords)> GetAllKitchenReviewsAsPaginationListAsync(
         Expression<Func<CustomerOrderReview, bool>>? queryFilter, bool asNoTracking,
         Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>>? orderBy,
         CancellationToken cancellationToken, PaginationFilter validFilter)
        {
            // A null filter matches every review. Customer is included twice so ThenInclude can
            // load both its User and its review likes.
            var query = _context.CustomerOrderReviews
            .Where(queryFilter ?? (k => true))
            .ApplyTracking(asNoTracking)
            .Include(r => r.Order)
              .Include(r => r.Customer)
              .ThenInclude(r => r.User)
              .Include(r => r.Customer)
              .ThenInclude(r => r.CustomerReviewToOrder_Likes)
              .AsQueryable();

            // With no orderBy, the newest reviews come first by CreatedAt; a supplied orderBy
            // replaces that default entirely.
            if (orderBy is null)
            {
                query = query.OrderByDescending(k => k.CreatedAt);
            }
            else
            {
                query = orderBy(query);
            }

            // The count runs before paging, so the total covers every matching review and not just
            // the current page.
            int totalRecords = await query.CountAsync(cancellationToken);

            // When nothing matches, the method skips the page query and returns an empty list with
            // zero.
            if (totalRecords == 0) return (new(), totalRecords);

            // The projection is translated to SQL, and ReviewerName is read through Customer.User.
            var reviews = await query
                .ApplyPagination(validFilter)
                .Select(k => new KitchenReviewViewModel
                {
                    Id = k.Id,
                    Rating = k.Rating,
                    Comment = k.Comment,
                    ReviewDate = k.CreatedAt,
                    ReviewerName = k.Customer.User.Name,
                }).ToListAsync(cancellationToken);

            return (reviews, totalRecords);
        }

        public async Task<double> GetAverageRatingByKitchenIdAsync(Guid Id, CancellationToken cancellationToken)
        {
            // Ratings are selected as nullable ints, so Average returns a nullable result.
            var reviews = await _context.CustomerOrderReviews
                .AsNoTracking()
                .Include(o => o.Order)
                .Where(r => r.Order.KitchenId == Id)
                .Select(r => (int?)r.Rating)
                .ToListAsync(cancellationToken);

            // No reviews gives 0. Otherwise the mean is plain, for example ratings 4, 5 and 3 give
            // 4.0.
            return reviews.Any() ? reviews.Average()!.Value : 0;
        }

        public async Task<decimal> GetTotalWithOutCommissionAsync(Guid kitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // The inner join drops any transaction whose OrderId matches no order, then keeps only
            // orders belonging to this kitchen.
            var walletTransactions = _context.WalletTransactions
                .Join(_context.Orders,
                wt => wt.OrderId,
                o => o.Id,
                (wt, o) => new
                {
                    wt,
                    o,
                })
                .Where(e => e.o.KitchenId == kitchenId)
                .Select(e => new
                {
                    Amount = e.wt.Amount,
                    TransactionDate = e.wt.TransactionDate,
                });

            // Both bounds are inclusive and compared against the full timestamp; a null bound
            // leaves that side open.
            if (startDate.HasValue)
            {
                walletTransactions = walletTransactions.Where(wt => wt.TransactionDate >= startDate.Value);
            }

            if (endDate.HasValue)
            {
                walletTransactions = walletTransactions.Where(wt => wt.TransactionDate <= endDate.Value);
            }
            // When no rows match, the sum comes back as 0.
            var total = await walletTransactions
                .SumAsync(wt => wt.Amount, cancellationToken);

            return total;
        }

        public async Task<ExpandoObject> GetSalesDataAsync(Guid kitchenId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // Same join and date filtering as GetTotalWithOutCommissionAsync; the result is then
            // split by calendar day instead of summed once.
            var walletTransactions = _context.WalletTransactions
               .Join(_context.Orders,
               wt => wt.OrderId,
               o => o.Id,
               (wt, o) => new
               {
                   wt,
                   o,
               })
               .Where(e => e.o.KitchenId == kitchenId)
               .Select(e => new
               {
                   Amount = e.wt.Amount,
                   TransactionDate = e.wt.TransactionDate,
               });

            if (startDate.HasValue)
            {
                walletTransactions = walletTransactions.Where(wt => wt.TransactionDate >= startDate.Value);
            }

            if (endDate.HasValue)
            {
                walletTransactions = walletTransactions.Where(wt => wt.TransactionDate <= endDate.Value);
            }
            // The database groups by the date part of TransactionDate, producing one total per
            // day.
            var groupedSales = await walletTransactions
                .GroupBy(s => s.TransactionDate.Date)
                .Select(g => new
                {
                    SaleDate = g.Key,
                    TotalAmount = g.Sum(s => s.Amount)
                })
                .ToListAsync(cancellationToken);

            // This in-memory regrouping turns the daily totals into a dictionary keyed by date;
            // each key already appears once after the database grouping.
            var result = groupedSales
                .GroupBy(s => s.SaleDate)
                .ToDictionary(
                    g => g.Key,
                    g => g.Sum(s => s.TotalAmount)
                );

            var salesData = new ExpandoObject();
            // Viewing the ExpandoObject as a dictionary lets each day become a dynamically named
            // property.
            var salesDataDictionary = (IDictionary<string, object?>)salesData;
            foreach (var sale in result)
            {
                // For example, two transactions of 10 and 15 on the same day become one property
                // named by that day in yyyy-MM-dd form, holding 25. Days without sales get no
                // property.
                salesDataDictionary[sale.Key.ToString("yyyy-MM-dd")] = sale.Value;
            }

            return salesData;
        }
    }
}
