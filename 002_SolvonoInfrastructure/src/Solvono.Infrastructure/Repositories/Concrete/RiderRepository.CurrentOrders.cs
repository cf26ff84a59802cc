using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        // The riders as a query, as the reports in RiderRepository.ReportsAndDocuments.cs read them
        private IQueryable<Rider> Queryable => _context.Riders;

        #region Current orders

        // An order is the rider's current order from accepting it (ready for pickup) until it is completed.
        private static readonly List<OrderStatus> CurrentOrderStatuses = new List<OrderStatus>
        {
            OrderStatus.ReadyForPickup,
            OrderStatus.OutForDelivery
        };

        /// <summary>
        /// Returns the rider's most recently updated order that is ready for pickup or out for
        /// delivery, or null when the rider has none.
        /// </summary>
        public Task<RiderCurrentOrderViewModel> GetCurrentOrderAsync(Guid RiderId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return CurrentOrders(RiderId, null, asNoTracking).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null when the order is not this rider's or is not in one of the current
        /// statuses.
        /// </summary>
        public Task<RiderCurrentOrderViewModel> GetCurrentOrderByIdAsync(Guid RiderId, Guid orderid, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return CurrentOrders(RiderId, orderid, asNoTracking).FirstOrDefaultAsync(cancellationToken);
        }

        // The rider's current orders (or the one asked for), newest change first
        private IQueryable<RiderCurrentOrderViewModel> CurrentOrders(Guid riderId, Guid? orderId, bool asNoTracking)
        {
            // Both the static status list and the captured order id become query parameters. A
            // null orderId drops the id filter, so FirstOrDefault then picks the most recently
            // updated current order.
            return _context.Orders.ApplyTracking(asNoTracking)
                .Where(o => o.RiderId == riderId && CurrentOrderStatuses.Contains(o.Status) && (orderId == null || o.Id == orderId))
                .OrderByDescending(o => o.UpdatedAt)
                .Select(o => new RiderCurrentOrderViewModel
                {
                    CustomerOrderIdentifier = o.Id.ToString(),
                    OrderNumber = o.InvoiceNo,
                    OrderStatusType = o.Status.ToString(),
                    OrderDateTime = o.CreatedAt,
                    OrderTotalAmount = o.GrandTotal,
                    IsAssignedToRider = o.RiderId != null,
                    RiderName = o.Rider.User.Name,
                    Customer = new CustomerOrderCustomerViewModel
                    {
                        CustomerOrderCustomerIdentifier = o.CustomerId.ToString(),
                        FullName = o.Customer.User.Name,
                        EmailAddress = o.Customer.User.Email,
                        Mobile = o.Customer.PhoneNumber
                    },
                    Store = new CustomerOrderStoreViewModel
                    {
                        StoreIdentifier = o.KitchenId.ToString(),
                        StoreName = o.Kitchen.Name,
                        Mobile = o.Kitchen.PhoneNumber
                    },
                    StoreLocation = o.Kitchen.Address,
                    CustomerOrderLocation = o.CustomerAddress != null ? o.CustomerAddress.Address : null
                });
        }

        /// <summary>
        /// Ids with no matching order are left out of the result, and an empty id list gives an
        /// empty result. The Contains becomes an SQL IN over the given ids, and the newest created
        /// order comes first.
        /// </summary>
        public async Task<List<TrackOrdersViewModel>> GetMultipleTrackOrdersAsync(List<Guid> orderIdentifiers, CancellationToken cancellationToken)
        {
            return await _context.Orders.AsNoTracking()
                .Where(o => orderIdentifiers.Contains(o.Id))
                .OrderByDescending(o => o.CreatedAt)
                .Select(o => new TrackOrdersViewModel
                {
                    Id = o.Id,
                    OrderNumber = o.InvoiceNo,
                    OrderStatusType = o.Status.ToString(),
                    CreatedAt = o.CreatedAt,
                    Customer = new CustomerOrderCustomerViewModel
                    {
                        CustomerOrderCustomerIdentifier = o.CustomerId.ToString(),
                        FullName = o.Customer.User.Name,
                        Mobile = o.Customer.PhoneNumber
                    },
                    Store = new CustomerOrderStoreViewModel
                    {
                        StoreIdentifier = o.KitchenId.ToString(),
                        StoreName = o.Kitchen.Name,
                        Mobile = o.Kitchen.PhoneNumber
                    },
                    StoreLocation = o.Kitchen.Address,
                    CustomerOrderLocation = o.CustomerAddress != null ? o.CustomerAddress.Address : null
                })
                .ToListAsync(cancellationToken);
        }

        #endregion
    }
}
