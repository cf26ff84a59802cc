namespace Solvono.Infrastructure.Repositories.Concrete
{
    using Solvono.DataObject.DTOs.Customer;
    using Solvono.DataObject.Entities;
    using Solvono.Infrastructure.Extensions;
    using Solvono.Infrastructure.Repositories.Abstract;
    using Solvono.Infrastructure.Repositories.Concrete.Generic;
    using Solvono.Shared.Helpers.CalculateCharges;
    using Solvono.Shared.Models.Pagination;
    using Microsoft.AspNetCore.Http;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
#if OTHER_PROGRAM // stays out: another program's (Customer.ApplicationUserId, ApplicationUser, NotFoundException); called by nothing
        public async Task<CustomerMeViewModel> GetMeAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            var customer = await _context.Customers.AsNoTracking()
                        .Where(c => c.ApplicationUserId == UserId)
                        .Select(c => new CustomerMeViewModel
                        {
                            DateOfBirth = c.ApplicationUser.DateOfBirth,
                            FirstName = c.ApplicationUser.FirstName,
                            GenderType = c.ApplicationUser.GenderType,
                            LastName = c.ApplicationUser.LastName,
                            MiddleName = c.ApplicationUser.MiddleName,
                            Mobile = c.ApplicationUser.Mobile,
                        }).FirstOrDefaultAsync(cancellationToken) ?? throw new NotFoundException("customer not found !");
            return customer;
        }
#endif

        public async Task<(List<CustomerOrderKitchenViewModel>, int)> GetCustomerCompletedCancelledOrdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var query = _context.Orders.AsQueryable();

            query = query.ApplyTracking(asNoTracking)
                                 .Where(queryFilter ?? (k => true));
            var total = await query.CountAsync(cancellationToken);
            if (total == 0)
            {
                return (new(), total);
            }
            if (orderBy != null)
                query = orderBy(query);

            var custOrders = await query.Include(o => o.Kitchen)
                                                      .Include(o => o.OrderFoodItems)
                                                      .Select(o => new CustomerOrderKitchenViewModel
                                                      {
                                                          OrderId = o.Id,
                                                          OrderNumber = o.InvoiceNo,
                                                          Status = o.Status.ToString(),
                                                          KitchenName = o.Kitchen.Name,
                                                          GrandTotal = o.GrandTotal,
                                                          OrderItemsCount = o.OrderFoodItems.Count(),
                                                          Distance = CalculateDistanceChargesHelper.CalculateDistanceWithParsingLatLong
                                                          (
                                                              o.Kitchen.LongitudeLatitude.Trim(),
                                                              o.CustomerAddress.LongitudeLatitude.Trim()
                                                          )
                                                      }).ApplyPagination(validFilter)
                                                      .ToListAsync(cancellationToken);

            return (custOrders, total);
        }
    }
}
