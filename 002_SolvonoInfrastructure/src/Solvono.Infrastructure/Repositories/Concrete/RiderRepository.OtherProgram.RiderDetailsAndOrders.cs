/*
 * Reads rider data for display: one rider's summary with order counts by status and by day, and a
 * filtered, sorted, paged list of orders mapped to flat view rows. Both methods project straight
 * into view models inside the query, so only the selected columns are fetched and no entities are
 * returned or tracked through these results.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Persistence.Contexts;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Services.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        #region RiderDetails
        /// <summary>
        /// Returns null when no rider has this id, and riderId must be a Guid string.
        /// IntroductionScore is formatted with one decimal, so 3.46 becomes "3.5". The two "today"
        /// counts compare the date part of each order's OrderDate with the current UTC date. The
        /// other three counts span all of the rider's orders, whatever their date.
        /// </summary>
        public async Task<RiderDetailsViewModel>? RiderDetails(CancellationToken cancellationToken, string riderId)
        {
            var query = await _context
                .Set<Rider>()
                .Where(x => x.Id == Guid.Parse(riderId))
                .Select(x => new RiderDetailsViewModel
                {
                    Id = x.Id,
                    FullName = x.User.FullName,
                    IntroductionScore = x.User.IntroductionScore.ToString("N1"),
                    IsActive = x.User.IsActive,
                    // 1 - Rider Orders

                    TodayCompletedOrders = x.Orders
                        .Where(x => x.OrderDate.Date == DateTime.UtcNow.Date
                                && x.Status == DataObject.Enums.OrderStatus.Completed)
                        .Count(),
                    NumberOfCanceledOrders = x.Orders
                    .Where(x => x.Status == DataObject.Enums.OrderStatus.Cancelled)
                         .Count(),
                    AssignedOrders = x.Orders.Count(),
                    TodayCanceledOrders = x.Orders
                        .Where(x => x.OrderDate.Date == DateTime.UtcNow.Date
                                && x.Status == DataObject.Enums.OrderStatus.Cancelled)
                        .Count(),
                    NumberOfCompletedOrders = x.Orders
                    .Where(x => x.Status == DataObject.Enums.OrderStatus.Completed)
                         .Count(),
                })
                .FirstOrDefaultAsync(cancellationToken);
            return query;
        }
        #endregion
        #region RiderOrders
        /// <summary>
        /// Returns one page of orders together with the total row count across all pages, so
        /// callers can work out the number of pages. The optional orderBy and queryFilter are
        /// applied only when given. Soft-deleted orders are excluded in every case.
        /// </summary>
        public async Task<(List<RiderOrdersViewModel>, int)> RiderOrders(
            CancellationToken cancellationToken,
            bool asNoTracking,
            PaginationFilter validFilter,
            Expression<Func<Order, bool>>? queryFilter,
            Func<IQueryable<Order>, IOrderedQueryable<Order>>? orderBy)
        {
            IQueryable<Order> query = _context.Orders;
            if (asNoTracking)
                query = query.AsNoTracking();
            if (orderBy != null)
                query = orderBy(query);
            if (queryFilter != null)
                query = query.Where(queryFilter);
            query = query.Where(m => m.DeletedAt == null);
            // Counted before Skip/Take so the total reflects every matching order, not just this
            // page.
            var totalRecords = await query.CountAsync(cancellationToken);
            // PageNumber is 1-based: page 3 with PageSize 10 skips 20 rows and takes the next 10.
            // A null User, Store or address gives null fields. TripTime renders as hours and
            // minutes, so 1 h 5 min becomes "01:05".
            var orders = await query
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .Select(m => new RiderOrdersViewModel
                {
                    Id = m.Id,
                    Status = m.Status.ToString(),
                    OrderType = m.OrderType.ToString(),
                    UserFullName = m.User == null ? null : m.User.FullName,
                    UserMobileNumber = m.User == null ? null : m.User.MobileNumber,
                    StoreCode = m.Store == null ? null : m.Store.Name,
                    StoreMobile = m.Store == null ? null : m.Store.PhoneNumber,
                    DeliveryLocation = m.OrderAddresses == null ? null : $"{m.OrderAddresses.Street}, {m.OrderAddresses.District}, {m.OrderAddresses.City}",
                    OrderDate = m.OrderDate.ToString(),
                    TripTime = m.TripTime.HasValue ? m.TripTime.Value.ToString("hh\\:mm") : null,
                }).ToListAsync(cancellationToken);
            return (orders, totalRecords);
        }
        #endregion
    }
}
