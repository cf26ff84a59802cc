/*
 * Reads a rider's orders, ratings and earnings through Entity Framework Core queries on the
 * database context, without tracking the loaded entities. Each method builds its own query
 * filtered by the rider id and awaits it with the caller's cancellation token, so the methods
 * share no state and can be called in any order. Orders are counted across the whole set, but only
 * the three newest are loaded. Earnings come from wallet transactions joined to the rider's orders
 * and can be limited to a date range. GetOrders bundles these pieces, plus a per-weekday earnings
 * breakdown, into one dynamic object.
 */
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.Abstract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Google.Cloud.Storage.V1.UrlSigner;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// Returns the three most recent orders of the rider with the given id, together with the
        /// count of all that rider's orders, so a caller can show a preview and a total.
        /// </summary>
        public async Task<(List<RiderOrdersViewModel> Orders, int TotalCount)> GetMyOrders(
    Guid Id,
    CancellationToken cancellationToken)
        {
            // Turns a shipping box id into a readable transport name; the lookup runs in memory on
            // the loaded list, not inside the database query.
            var shipBoxesMapping = new Dictionary<int, string>
    {
        { 1, "Private Jet" },
        { 2, "Commercial Flight" },
        { 3, "Bus" },
        { 4, "Train" },
        { 5, "Light Van" },
        { 6, "Car" },
        { 7, "Motorcycles or Mopeds" },
        { 8, "Bicycle" },
        { 9, "Walking" }
    };

            // The projection builds the "country, city" address strings inside the query, so only
            // the selected columns are fetched.
            var query = _context.Orders
                .AsNoTracking()
                .Where(r => r.RiderId == Id)
                .Select(r => new OrdersListDTO
                {
                    Id = r.Id,
                    CustomerId = r.CustomerId,
                    ShippingBoxId = r.ShippingBoxId,
                    ShipBoxImage = r.ShipBoxImage,
                    RiderId = r.RiderId,
                    ShippingCode = r.ShippingCode,
                    OrderName = r.OrderName,
                    OrderStatus = r.OrderStatus,
                    OrderProgress = r.OrderProgress,
                    AdditionalFees = r.AdditionalFees,
                    TotalAmount = r.TotalAmount,
                    ParcelWeight = r.ParcelWeight,
                    OriginAddress = r.OriginCountry + ", " + r.OriginCity,
                    DestinationAddress = r.DestinationCountry + ", " + r.DestinationCity,
                    IsRoundTrip = r.IsRoundTrip,
                    CreatedAt = r.CreatedAt
                });

            // Counting runs before paging as a separate round trip, so the total covers every
            // matching order and not just the three returned.
            int totalCount = await query.CountAsync(cancellationToken);

            // Sorts newest first by CreatedAt; Skip(0) keeps the start at the first row, and
            // Take(3) caps the page at three orders.
            var orders = await query
                .OrderByDescending(r => r.CreatedAt)
                .Skip(0)
                .Take(3)
                .ToListAsync(cancellationToken);

            // Orders without a shipping box get a null BoxType, while one with id 4 gets "Train".
            var ordersToReturn = orders.Select(o => new RiderOrdersViewModel
            {
                Id = o.Id,
                BoxType = o.ShippingBoxId != null ? shipBoxesMapping[o.ShippingBoxId.Value] : null,
                ShipBoxImage = o.ShipBoxImage,
                RiderId = o.RiderId,
                ShippingCode = o.ShippingCode,
                OrderName = o.OrderName,
                OrderStatus = o.OrderStatus,
                OrderProgress = o.OrderProgress,
                ParcelWeight = o.ParcelWeight,
                OriginAddress = o.OriginAddress,
                DestinationAddress = o.DestinationAddress,
                IsRoundTrip = o.IsRoundTrip,
                CreatedAt = o.CreatedAt
            }).ToList();

            return (ordersToReturn, totalCount);
        }


        /// <summary>
        /// Averages every review rating stored for the rider.
        /// </summary>
        public async Task<double> GetRiderRating(Guid Id, CancellationToken cancellationToken)
        {
            var ratings = await _context.CustomerRiderReviews
                .AsNoTracking()
                .Where(r => r.RiderId == Id)
                .Select(r => r.Rating)
                .ToListAsync(cancellationToken);

            // Average over nullable ratings skips nulls, so ratings 4, null and 5 give 4.5; no
            // ratings, or only nulls, give 0.
            return ratings.Any() ? ratings.Average() ?? 0 : 0;
        }

        /// <summary>
        /// Sums the amounts of wallet transactions linked through their order to this rider,
        /// limited by the optional date bounds.
        /// </summary>
        public async Task<decimal> RiderEarning(Guid RiderId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            var query = from wt in _context.WalletTransactions
                      join o in _context.Orders
                      on wt.OrderId equals o.Id
                      where o.RiderId == RiderId
                      select new
                      {
                          wt.Amount,
                          wt.TransactionDate
                      };
             // Both bounds are inclusive and compare full date-times, so an end date of midnight
             // excludes transactions later that same day.
             if (startDate != null)
             {
                query = query.Where(wt => wt.TransactionDate >= startDate.Value);
             }

             if (endDate != null)
             {
                query = query.Where(wt => wt.TransactionDate <= endDate.Value);
             }

            // Casting to decimal? makes the sum of an empty set come back as null, which the next
            // line turns into 0.
            var totalAmount = await query.SumAsync(wt => (decimal?)wt.Amount, cancellationToken);

            return totalAmount ?? 0;
        }

        /// <summary>
        /// Returns a dynamic object with the keys OngoingOrdersList, OrdersCount, EarningAmount and
        /// HistoricalEarning; the first three come from queries that mirror RiderEarning and
        /// GetMyOrders.
        /// </summary>
        public async Task<ExpandoObject> GetOrders(
    Guid RiderId,
    DateTime? startDate,
    DateTime? endDate,
    CancellationToken cancellationToken)
        {
            var query = from wt in _context.WalletTransactions
                        join o in _context.Orders
                        on wt.OrderId equals o.Id
                        where o.RiderId == RiderId
                        select new
                        {
                            wt.Amount,
                            wt.TransactionDate
                        };

            if (startDate != null)
            {
                query = query.Where(wt => wt.TransactionDate >= startDate.Value);
            }


            if (endDate != null)
            {
                query = query.Where(wt => wt.TransactionDate <= endDate.Value);
            }

            var totalAmount = await query.SumAsync(wt => (decimal?)wt.Amount, cancellationToken);

            // Unlike GetMyOrders, the three orders are returned as the list DTOs, so no box type
            // name is resolved, and CustomerId, AdditionalFees and TotalAmount stay in the result.
            var query2 = _context.Orders
               .AsNoTracking()
               .Where(r => r.RiderId == RiderId)
               .Select(r => new OrdersListDTO
               {
                   Id = r.Id,
                   CustomerId = r.CustomerId,
                   ShippingBoxId = r.ShippingBoxId,
                   ShipBoxImage = r.ShipBoxImage,
                   RiderId = r.RiderId,
                   ShippingCode = r.ShippingCode,
                   OrderName = r.OrderName,
                   OrderStatus = r.OrderStatus,
                   OrderProgress = r.OrderProgress,
                   AdditionalFees = r.AdditionalFees,
                   TotalAmount = r.TotalAmount,
                   ParcelWeight = r.ParcelWeight,
                   OriginAddress = r.OriginCountry + ", " + r.OriginCity,
                   DestinationAddress = r.DestinationCountry + ", " + r.DestinationCity,
                   IsRoundTrip = r.IsRoundTrip,
                   CreatedAt = r.CreatedAt
               });

            int totalCount = await query2.CountAsync(cancellationToken);

            var orders = await query2
                .OrderByDescending(r => r.CreatedAt)
                .Skip(0)
                .Take(3)
                .ToListAsync(cancellationToken);

            // The property names of this anonymous object become the key names in the returned
            // object.
            var assignOngoingOrderResult = new
            {
                OngoingOrdersList = orders,
                OrdersCount = totalCount,
                EarningAmount = totalAmount ?? 0,
            };

            var expandoAssignOngoingOrderResult = new ExpandoObject();
            // Viewing the ExpandoObject as a dictionary lets members be added by name at runtime.
            var dictionaryExpandoOfferedOrderResult = expandoAssignOngoingOrderResult as IDictionary<string, object>;

            // Reflection copies each property value across, so renaming a property here renames
            // the key that callers see.
            foreach (var prop in assignOngoingOrderResult.GetType().GetProperties())
            {
                dictionaryExpandoOfferedOrderResult[prop.Name] = prop.GetValue(assignOngoingOrderResult, null);
            }

            // List of days of the week
            var weekDays = Enum.GetNames(typeof(DayOfWeek)).ToList();

            // Query to get the data grouped by date
            var query3 = from wt in _context.WalletTransactions
                         join o in _context.Orders on wt.OrderId equals o.Id
                         where o.RiderId == RiderId
                         where (startDate == null || wt.TransactionDate >= startDate.Value) && (endDate == null || wt.TransactionDate <= endDate.Value) // Apply date filter
                         group wt by wt.TransactionDate.Date into g
                         select new
                         {
                             // Transactions are grouped per calendar day in the database, using
                             // the same inclusive date bounds as the earnings total.
                             TransactionDate = g.Key,
                             Amount = g.Sum(wt => wt.Amount)
                         };

            // Fetch the result from the query
            var orderList = await query3.ToListAsync(cancellationToken);

            // Join the days of the week with the orderList data (fill missing days with 0)
            var earningList = weekDays.Select(day => new
            {
                TransactionDate = day,
                Amount = orderList.Where(o => o.TransactionDate.DayOfWeek.ToString() == day).Sum(o => o.Amount)
            }).ToList();

            // Buckets follow DayOfWeek order, Sunday through Saturday, and days from different
            // weeks merge: 10 on one Monday and 5 on the next give Monday 15.
            var HistoricalEarning = earningList;
            dictionaryExpandoOfferedOrderResult["HistoricalEarning"] = HistoricalEarning;

            return expandoAssignOngoingOrderResult;
        }

    }
}
