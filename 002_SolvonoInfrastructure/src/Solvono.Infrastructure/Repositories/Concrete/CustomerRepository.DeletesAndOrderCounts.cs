/*
 * Deletes, counts and sums rows tied to one customer or one order, and reads or saves the
 * customer's column settings and latest address, all through the shared _context. Two kinds of
 * delete sit side by side. The ExecuteDeleteAsync methods run a DELETE against the database as
 * soon as they are awaited and skip the change tracker. DeleteFavouriteKitchenAsync,
 * DeleteFavouriteFoodAsync and DeletePaymentTransaction only mark entities as removed, so nothing
 * is written until a later SaveChanges on the same context. CustomerColumnsUpdateAsync is the only
 * method here that calls SaveChangesAsync itself.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;


namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        #region DELETE Uses



        /// <summary>
        /// Removes every favourite-kitchen row of the customer in one DELETE statement. Matching
        /// entities already tracked by _context are not detached or updated by this call.
        /// </summary>
        public async Task DeleteFavouriteKitchensAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
            await _context.FavouriteKitchens.Where(i => i.CustomerId == CustomerId).ExecuteDeleteAsync(cancellationToken);
        }



        /// <summary>
        /// Same bulk pattern as the kitchen version, applied to favourite foods. Zero matching rows
        /// is not an error.
        /// </summary>
        public async Task DeleteFavouriteFoodsAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
            await _context.FavouriteFoods.Where(i => i.CustomerId == CustomerId).ExecuteDeleteAsync(cancellationToken);

        }


        /// <summary>
        /// Deletes all of the customer's notifications, including any tied to specific orders.
        /// </summary>
        public async Task DeleteCustomerNotificationsAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
            await _context.AppCustomerNotifications.Where(i => i.CustomerId == CustomerId).ExecuteDeleteAsync(cancellationToken);
        }



        /// <summary>
        /// Bulk-deletes the invitations sent by this customer, matched on CustomerId.
        /// </summary>
        public async Task DeleteFriendsInvitationsAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
            await _context.InviteFriends.Where(i => i.CustomerId == CustomerId).ExecuteDeleteAsync(cancellationToken);
        }



        /// <summary>
        /// FavouriteKitchenId is compared with KitchenId, not with the favourite row's own key. A
        /// missing match is silently ignored.
        /// </summary>
        public async Task DeleteFavouriteKitchenAsync(Guid FavouriteKitchenId, Guid CustomerId, CancellationToken cancellationToken)
        {
            var favouriteKitchen = await _context.FavouriteKitchens.FirstOrDefaultAsync(f => f.KitchenId == FavouriteKitchenId && f.CustomerId == CustomerId, cancellationToken);
            if (favouriteKitchen != null)
            {
                // Remove only stages the deletion. It reaches the database when the caller later
                // calls SaveChanges.
                _context.FavouriteKitchens.Remove(favouriteKitchen);
            }
        }

        /// <summary>
        /// FavouriteFoodId is matched against FoodItemId for this customer. Like the kitchen
        /// version, it does nothing when no row matches and writes nothing until SaveChanges.
        /// </summary>
        public async Task DeleteFavouriteFoodAsync(Guid FavouriteFoodId, Guid CustomerId, CancellationToken cancellationToken)
        {
            var favoriteFood = await _context.FavouriteFoods.FirstOrDefaultAsync(f => f.FoodItemId == FavouriteFoodId && f.CustomerId == CustomerId, cancellationToken);
            if (favoriteFood != null)
            {
                _context.FavouriteFoods.Remove(favoriteFood);
            }
        }

        /// <summary>
        /// Stages the removal only. The caller must pass an entity the context can track and must
        /// save afterwards.
        /// </summary>
        public void DeletePaymentTransaction(PaymentTransaction paymentTransaction)
        {

            _context.PaymentTransactions.Remove(paymentTransaction);
        }


        /// <summary>
        /// Clears every row that refers to the order, each table with its own immediate DELETE. The
        /// Orders row itself is left in place, and a failure part way through leaves the earlier
        /// deletes already applied.
        /// </summary>
        public async Task DeleteUnpaidOrderAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            // Delete in child-first order to respect FK constraints
            await _context.OrderFoodItemSectionOptions
                .Where(r => r.OrderFoodItemSection.OrderFoodItems.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            // Sections are deleted after their options, because the option filter reaches OrderId
            // through the section.
            await _context.OrderFoodItemSections
                .Where(r => r.OrderFoodItems.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            // Food items go third because the two filters above navigate through OrderFoodItems to
            // find OrderId. Deleting items first would leave those filters matching nothing.
            await _context.OrderFoodItems
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            // From here on every table filters on its own OrderId, so these deletes do not depend
            // on each other's order.
            await _context.OrderTimeRequests
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.OrderDeals
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.AppKitchenNotifications
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.AppCustomerNotifications
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.AppRiderNotifications
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.CustomerOrderReviews
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.CustomerRiderReviews
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);

            await _context.RiderCustomerReviews
                .Where(r => r.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);
        }
        #endregion

        #region GET Uses
        /// <summary>
        /// Counts Delivered orders. The date filter applies only when both bounds are given, and a
        /// single bound falls back to the all-time count. Both bounds are inclusive, so an endDate
        /// at midnight leaves out the rest of that day.
        /// </summary>
        public async Task<int> GetCompletedOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
        {
            if (startDate.HasValue && endDate.HasValue)
            {
                return await _context.Orders
                    .Where(o => o.CustomerId == CustomerId && o.Status == GlobalEnums.OrderStatus.Delivered
                    && o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value)
                    .CountAsync(cancellationToken);
            }

            return await _context.Orders
                .Where(o => o.CustomerId == CustomerId && o.Status == GlobalEnums.OrderStatus.Delivered)
                .CountAsync(cancellationToken);
        }

        /// <summary>
        /// Same rules as the delivered count, for Pending orders.
        /// </summary>
        public async Task<int> GetPendingOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
        {
            if (startDate.HasValue && endDate.HasValue)
            {
                return await _context.Orders
                    .Where(o => o.CustomerId == CustomerId &&
                        o.Status == GlobalEnums.OrderStatus.Pending &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value)
                    .CountAsync(cancellationToken);
            }

            return await _context.Orders
                .Where(o => o.CustomerId == CustomerId && o.Status == GlobalEnums.OrderStatus.Pending)
                .CountAsync(cancellationToken);
        }

        /// <summary>
        /// Same rules again, for Cancelled orders.
        /// </summary>
        public async Task<int> GetCancelledOrderByCustomerIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
        {
            if (startDate.HasValue && endDate.HasValue)
            {
                return await _context.Orders
                    .Where(o => o.CustomerId == CustomerId &&
                        o.Status == GlobalEnums.OrderStatus.Cancelled &&
                        o.CreatedAt >= startDate.Value && o.CreatedAt <= endDate.Value)
                    .CountAsync(cancellationToken);
            }

            return await _context.Orders
                .Where(o => o.CustomerId == CustomerId && o.Status == GlobalEnums.OrderStatus.Cancelled)
                .CountAsync(cancellationToken);
        }

        /// <summary>
        /// Sums GrandTotal over the customer's orders of any status and returns one of three
        /// shapes. A range within one month gives keys week1..weekN. A range across months gives
        /// month1..month12 by calendar month. No full range gives the last twelve months up to now
        /// in UTC.
        /// </summary>
        public async Task<ExpandoObject> GetCustomerSpendingByIdAsync(Guid CustomerId, DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
        {
            if (startDate.HasValue && endDate.HasValue)
            {
                dynamic dict = new ExpandoObject();

                if (startDate.Value.Year == endDate.Value.Year && startDate.Value.Month == endDate.Value.Month)
                {
                    // Generate weeks dynamically
                    var weeks = new List<string>();
                    var currentDate = startDate.Value;
                    int weekNumber = 1;

                    // One week bucket per seven-day step from startDate while it is not past
                    // endDate. From day 1 to day 30 the steps fall on days 1, 8, 15, 22 and 29,
                    // which makes five weeks.
                    while (currentDate <= endDate.Value)
                    {
                        weeks.Add($"week{weekNumber}");
                        currentDate = currentDate.AddDays(7);
                        weekNumber++;
                    }

                    // Dynamically generate weekly sales for the current month date range
                    for (int week = 1; week <= weeks.Count; week++)
                    {
                        // Week n starts (n-1)*7 days after startDate. weekEnd is not clamped to
                        // endDate, so week5 in that example covers days 29 to 35.
                        var weekStart = startDate.Value.AddDays((week - 1) * 7);
                        var weekEnd = weekStart.AddDays(6);

                        // Normalize the date to avoid issues with time component
                        weekStart = new DateTime(weekStart.Year, weekStart.Month, weekStart.Day);
                        // Stretches the sixth day to 23:59:59 for the inclusive comparison below.
                        // Times after that last second still fall outside the bucket.
                        weekEnd = new DateTime(weekEnd.Year, weekEnd.Month, weekEnd.Day).AddHours(23).AddMinutes(59).AddSeconds(59);

                        // Runs one SUM query per week, so a five-week month costs five round
                        // trips.
                        var weeklySale = await _context.Orders
                                           .Where(o => o.CustomerId == CustomerId && o.CreatedAt >= weekStart && o.CreatedAt <= weekEnd)
                                           .SumAsync(o => o.GrandTotal, cancellationToken);

                        ((IDictionary<String, Object>)dict)[$"week{week}"] = weeklySale;
                    }

                    return dict;
                }

                // Reached when the range crosses a month or year boundary.
                if (startDate.Value.Year != endDate.Value.Year || startDate.Value.Month != endDate.Value.Month)
                {
                    DateTime monthlyStartDate = startDate.Value;
                    DateTime monthlyEndDate = endDate.Value;

                    // Initialize dictionary to store monthly sales
                    for (int i = 1; i <= 12; i++)
                    {

                        ((IDictionary<string, object>)dict)[$"month{i}"] = 0;
                    }

                    // Walks calendar months from startDate's month through endDate's month. Keys
                    // come from the month number only, so when a range covers the same calendar
                    // month in two years, the later year's total overwrites the earlier one.
                    while (monthlyStartDate <= monthlyEndDate)
                    {
                        var startIndex = monthlyStartDate.Month;

                        var yearlyMonthStart = new DateTime(monthlyStartDate.Year, monthlyStartDate.Month, 1);
                        // The last day of the month, used only to step to the first of the next
                        // month.
                        var yearlyMonthEnd = new DateTime(monthlyStartDate.Year, monthlyStartDate.Month, 1).AddMonths(1).AddDays(-1);
                        var yearlyNextMonthStart = yearlyMonthStart.AddMonths(1);
                        // Sums the whole calendar month with an exclusive upper bound. It is not
                        // clipped to startDate or endDate, so a range that starts mid-month still
                        // counts that month's full total.
                        var yearlyMonthSale = await _context.Orders
                            .Where(o => o.CustomerId == CustomerId &&
                                       o.CreatedAt >= yearlyMonthStart && o.CreatedAt < yearlyNextMonthStart)
                            .SumAsync(o => o.GrandTotal, cancellationToken);


                        ((IDictionary<string, object>)dict)[$"month{startIndex}"] = yearlyMonthSale;

                        monthlyStartDate = yearlyMonthEnd.AddDays(1);
                        startIndex++;
                    }
                    return dict;
                }
            }

            // If no specific date range is provided, calculate sales for the last 12 months
            dynamic lastYearDict = new ExpandoObject();
            // i runs from 11 down to 0, walking from eleven months ago up to the current month. If
            // the current UTC month is March, i = 11 gives April of the previous year and writes
            // month4.
            for (int i = 11; i >= 0; i--)
            {
                // Reads DateTime.UtcNow afresh on each pass, so every month is computed from the
                // clock at that moment.
                var monthStart = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                var monthEnd = monthStart.AddMonths(1);
                var monthEndDate = DateTime.UtcNow;

                // For the current month the upper bound is now instead of the first day of next
                // month.
                if (i == 0)
                {
                    // For the current month, calculate up to the current day
                    monthEnd = monthEndDate;
                }

                // Exclusive upper bound, unlike the inclusive end used by the weekly buckets.
                var sale = await _context.Orders
                    .Where(o => o.CustomerId == CustomerId &&
                               o.CreatedAt >= monthStart && o.CreatedAt < monthEnd)
                    .SumAsync(o => o.GrandTotal, cancellationToken);

                // Update the dictionary with the calculated sale
                int monthNumber = monthStart.Month;
                ((IDictionary<string, object>)lastYearDict)[$"month{monthNumber}"] = sale;
            }
            return lastYearDict;

        }
        #endregion


        #region Get Uses 

        /// <summary>
        /// Returns null when the user has no saved column row.
        /// </summary>
        public async Task<CustomerColumn?> GetCustomerColumnsAsync(Guid userid, CancellationToken cancellationToken)
        {
            return await _context.CustomerColumns.FirstOrDefaultAsync(r => r.UserId == userid, cancellationToken);
        }
        #endregion

        #region Update Only

        /// <summary>
        /// Update marks every property of the entity as modified. The save happens right away,
        /// unlike the staged deletes above.
        /// </summary>
        public async Task CustomerColumnsUpdateAsync(CustomerColumn customerColumn, CancellationToken cancellationToken = default)
        {

            _context.CustomerColumns.Update(customerColumn);
            await _context.SaveChangesAsync(cancellationToken);
        }
        #endregion

        #region Auth

        /// <summary>
        /// Loads the order with its customer and all of the customer's addresses in one query. No
        /// cancellation token is passed through.
        /// </summary>
        public async Task<string> GetCustomerLatLongByOrderIdAsync(Guid orderId)
        {
            // Eagerly load CustomerAddresses using Include and ThenInclude
            var order = await _context.Orders
                .Where(o => o.Id == orderId)
                .Include(o => o.Customer)
                .ThenInclude(c => c.CustomerAddresses)
                .FirstOrDefaultAsync();

            // Check if order or customer is null, or there are no addresses
            if (order?.Customer == null || !order.Customer.CustomerAddresses.Any())
            {
                // Returns a fixed text instead of null, so callers have to compare against this
                // exact string.
                return "No location found";
            }
            // Picks the address with the newest CreatedAt.
            var latestAddress = order.Customer.CustomerAddresses
           .OrderByDescending(ca => ca.CreatedAt) 
           .FirstOrDefault();

            // An address whose LongitudeLatitude is null also yields the fixed not-found text.
            return latestAddress?.LongitudeLatitude ?? "No location found";
        }

        #endregion
    }

}
