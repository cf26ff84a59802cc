/*
 * Builds paged lists of a customer's orders for review screens, one carrying kitchen data and one
 * carrying rider data. Each method filters and orders the Orders set, counts all matches, loads
 * one page, then loads the reviews for the kitchens or riders of delivered or completed orders on
 * that page. Average rating and review count per kitchen or rider are stored in instance fields
 * before the orders are mapped to view models, so those fields hold values from the latest call.
 * Any exception yields an empty list and a total of zero.
 */
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns the page of mapped orders together with the count of all orders matching the
        /// filter, not just those on the page.
        /// </summary>
        public async Task<(List<CustomerPendingOrderReviewViewModel>, int)>
         GetPendingReviewsToOrdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            try
            {
                // A null filter is replaced by one that matches every order, and the kitchen, its
                // images and the customer address are loaded with each order.
                IQueryable<Order> query = _context.Orders.Where(queryFilter ?? (_ => true)).ApplyTracking(asNoTracking)
                                           .Include(o => o.Kitchen).ThenInclude(k => k.KitchenImages).Include(o => o.CustomerAddress);

                if (orderBy != null)
                {
                    query = orderBy(query);
                }
                else
                {
                    // Without a caller ordering, the newest orders come first, so pages follow
                    // creation time.
                    query = query.OrderByDescending(o => o.CreatedAt);
                }

                // Counted before paging, so with 45 matching orders and a page size of 10 the
                // total is still 45.
                var totalRecords = await query.CountAsync(cancellationToken);
                // Returning early skips the page query and the review queries when nothing
                // matches.
                if (totalRecords == 0)
                    return (new List<CustomerPendingOrderReviewViewModel>(), 0);

                var paginatedQuery = query.ApplyPagination(validFilter);
                var orders = await paginatedQuery.ToListAsync(cancellationToken);

                // Get kitchen IDs with eligible orders for review queries
                var kitchenIds = orders
                    .Where(o => o.Status == OrderStatus.Delivered || o.Status == OrderStatus.Completed)
                    .Select(o => o.KitchenId)
                    .Distinct()
                    .ToList();

                // Fetch both rating and count in single query
                var kitchenRatingsData = await _context.CustomerOrderReviews
                    .Where(r => kitchenIds.Contains((Guid)r.KitchenId))
                    .ToListAsync(cancellationToken);

                // Create dictionaries: 1. Kitchen Ratings
                kitchenRatings = kitchenRatingsData
                    .GroupBy(r => r.KitchenId)
                    .ToDictionary(g => g.Key, g => g.Average(r => r.Rating));

                //2. KitchenRatedBy
                kitchenRatedBy = kitchenRatingsData
                     .GroupBy(r => r.KitchenId)
                     .ToDictionary(g => g.Key, g => g.Count());


                // Kitchens with no reviews get no entry in either dictionary, and a kitchen rated
                // 4 and 5 gets an average of 4.5 and a count of 2.
                return (orders.Select(KitchenPendingReviewMapping).ToList(), totalRecords);

            }
            catch (Exception)
            {
                // Errors, including cancellation, end up here and look the same to the caller as
                // an empty result.
                return (new List<CustomerPendingOrderReviewViewModel>(), 0);
            }
        }

        /// <summary>
        /// Follows the same flow as the kitchen method but for riders; the filter is passed to
        /// Where as given, and the cancellation token comes before the pagination filter.
        /// </summary>
        public async Task<(List<CustomerRiderReviewViewModel> Data, int TotalRecords)>GetCustomerCompletedRiderReviewsAsync(Expression<Func<Order, bool>> queryFilter, bool asNoTracking, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
        {
            try
            {

                // Only the rider is loaded with each order.
                IQueryable<Order> query = _context.Orders.Where(queryFilter).ApplyTracking(asNoTracking)
                                            .Include(o => o.Rider);
                if (orderBy != null)
                {
                    query = orderBy(query);
                }
                else
                {
                    query = query.OrderByDescending(o => o.CreatedAt);
                }

                // The total counts every matching order before the page is applied.
                var totalRecords = await query.CountAsync(cancellationToken);
                if (totalRecords == 0)
                    return (new List<CustomerRiderReviewViewModel>(), 0);

                var paginatedQuery = query.ApplyPagination(validFilter);
                var orders = await paginatedQuery.ToListAsync(cancellationToken);

                // Get rider IDs with eligible orders for review queries
                var riderIds = orders
                    .Where(o => o.Status == OrderStatus.Delivered || o.Status == OrderStatus.Completed)
                    .Select(o => o.RiderId)
                    .Distinct()
                    .ToList();

                // Fetch both rating and count in single query
                var riderRatings = await _context.CustomerRiderReviews
                    .Where(r => riderIds.Contains(r.RiderId))
                    .ToListAsync(cancellationToken);

                // Create dictionaries: 1. Rider Ratings
                this.riderRatings = riderRatings
            .GroupBy(r => r.RiderId).ToDictionary(g => g.Key, g => g.Average(r => (int)r.Rating));

                // 2. RiderRatedBy
                riderRatedBy = riderRatings
             .GroupBy(r => r.RiderId).ToDictionary(g => g.Key, g => g.Count());

                // Rider ratings are cast to int before averaging, so ratings of 3 and 4 give 3.5,
                // and riders without reviews have no entry.
                return (orders.Select(RiderReviewMapping).ToList(), totalRecords);

            }
            catch (Exception)
            {
                // Any failure gives an empty page and a total of zero.
                return (new List<CustomerRiderReviewViewModel>(), 0);
            }
        }
    }
}
