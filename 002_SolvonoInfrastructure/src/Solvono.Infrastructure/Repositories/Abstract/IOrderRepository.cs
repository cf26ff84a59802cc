/*
 * Declares the order data-access contract on top of the generic Order repository. It covers a
 * filtered, ordered and paged listing of order view models, a detail lookup, a lookup of an
 * order's payment intent id, and a load of the Order entity with its kitchen and refunds.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IOrderRepository: IGenericRepository<Order>
    {
        Task<(List<AllOrdersViewModel>, int)> GetAllOrdersWithCountAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the order id as a string and the customer id as nullable, while the other two
        /// lookups take a Guid order id.
        /// </summary>
        Task<OrderDetailsViewModel> GetOrderDetailsAsync(Guid? CustomerId, string OrderId, CancellationToken cancellationToken = default);
        Task<string> GetOrdersPaymentIntentIdAsync(Guid OrderId, CancellationToken cancellationToken);
        Task<Order> GetOrderWithKitchenAndRefundsAsync(Guid orderId, CancellationToken cancellationToken = default);
    }
}
