/*
 * Reports rider figures from the database using EF Core queries over the shared _context. One
 * method totals wallet transaction amounts tied to a rider's orders, optionally limited by
 * transaction date. The other ranks riders by order count and returns up to five, each with fee
 * revenue, commission and share of all orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<decimal> GetTotalRiderEarningsInRangeAsync(
            Guid RiderId,
            DateTime? startDate,
            DateTime? endDate,
            CancellationToken cancellationToken = default)
        {
            // Only wallet transactions whose OrderId matches an order assigned to this rider are
            // counted.
            var query =
                from wt in _context.WalletTransactions.AsNoTracking()
                join o in _context.Orders.AsNoTracking()
                    on wt.OrderId equals o.Id
                where o.RiderId == RiderId
                select new { o.RiderId, wt.TransactionDate, wt.Amount };

            // Both date bounds are inclusive, and a null bound leaves that side open.
            if (startDate.HasValue)
                query = query.Where(o => o.TransactionDate >= startDate.Value);

            if (endDate.HasValue)
                query = query.Where(o => o.TransactionDate <= endDate.Value);

            // The sum runs in the database; LINQ's Sum over a non-nullable decimal gives zero when
            // nothing matches.
            return await query.SumAsync(o => o.Amount, cancellationToken);
        }

        /// <summary>
        /// The count of all orders includes those without a rider, so the percentages are shares of
        /// every order: 20 of 200 gives 10.0. Commission is the fee times the percentage over 100,
        /// so a fee of 50 at 20 gives 10. The inner join drops groups with no matching Rider row,
        /// and ties in order count have no set order.
        /// </summary>
        public async Task<List<Top5RiderCountDto>> GetTop5RiderOrders(CancellationToken cancellationToken = default)
        {
            // Get all orders with non-null RiderId
            var orders = _context.Orders.Where(o => o.RiderId != null).AsQueryable();

            // Calculate total number of orders
            var totalOrders = await _context.Orders.CountAsync(cancellationToken);

            // Group orders by RiderId and project to anonymous type
            var topRiders = orders
                .GroupBy(o => o.RiderId)
                .Select(group => new
                {
                    RiderId = group.Key,
                    OrderCount = group.Count(),
                    RiderRevenue = group.Sum(o => o.DeliveryFee),
                    RiderCommission = group.Sum(o => (o.DeliveryFee * o.RiderFeePercentage) / 100),
                    TotalOrders = totalOrders // Capture totalOrders in the projection
                })
                .OrderByDescending(r => r.OrderCount)
                .Take(5);

            // Perform the join with Riders and calculate Percentage
            var result = await topRiders
                .Join(
                    _context.Riders,
                    g => g.RiderId,
                    r => r.Id,
                    (group, rider) => new Top5RiderCountDto
                    {
                        RiderId = rider.Id,
                        RiderName = rider.User.Name ?? "Unknown",
                        OrderCount = group.OrderCount,
                        Percentage = group.OrderCount * 100.0 / group.TotalOrders,
                        Revenue = (double)group.RiderRevenue,
                        Commission = (double)group.RiderCommission
                    })
                .ToListAsync(cancellationToken);

            // The list may hold fewer than five riders, and it is empty when no order has a rider.
            return result;
        }
    }
}
