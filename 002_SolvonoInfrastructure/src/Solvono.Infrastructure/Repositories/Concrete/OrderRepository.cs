/*
 * Reads orders through the EF Core context and shapes them for callers: a paged list of order
 * summaries, a single order's details, an order's payment intent id, and an order entity with its
 * kitchen refunds and food items. The list method filters and sorts first, counts the whole
 * result, then pages and projects into view models. The details method finds an order by Guid text
 * or invoice number, projects it, and then computes the tax in memory once the row has arrived.
 * The time zone helper is used only to show the details' creation time in the customer's local
 * time.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Solvono.Infrastructure.Extensions;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class OrderRepository : GenericRepository<Order>, IOrderRepository
    {
        /// <summary>
        /// The same context is also handed to the base class; it is used here to query sets besides
        /// Orders, such as PaymentTransactions and CustomerOrderReviews.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly ITimeZoneHelper _timeZoneHelper;

        public OrderRepository(ApplicationDbContext context, ITimeZoneHelper timeZoneHelper) : base(context)
        {
            _context = context;
            _timeZoneHelper = timeZoneHelper;
        }
        /// <summary>
        /// Takes the payment intent id of the first payment transaction linked to the order; when
        /// the order has no transaction, FirstOrDefaultAsync yields null, the default for string.
        /// </summary>
        public async Task<string> GetOrdersPaymentIntentIdAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            return await _context.PaymentTransactions.Where(o => o.OrderId == OrderId).Select(o => o.PaymentIntentId).FirstOrDefaultAsync(cancellationToken);
        }
        /// <summary>
        /// Returns one page of order summaries together with the number of orders that match the
        /// filter across all pages, so the caller can work out the page count.
        /// </summary>
        public async Task<(List<AllOrdersViewModel>, int)> GetAllOrdersWithCountAsync(
            Expression<Func<Order, bool>>? queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>>? orderBy,
            PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // A null filter becomes a predicate that is always true, so every order is counted and
            // paged; tracking follows asNoTracking through ApplyTracking.
            IQueryable<Order> query = _context.Orders
                .Where(queryFilter ?? (k => true))
                .ApplyTracking(asNoTracking)
                .Include(o => o.Kitchen)
                .Include(o => o.Customer)
                .ThenInclude(c => c.User)
                .Include(o => o.CustomerAddress)
                .Include(o => o.Rider)
                .ThenInclude(r => r.User)
                .Include(o => o.OrderFoodItems)
                .ThenInclude(i => i.OrderFoodItemSections)
                .ThenInclude(i => i.OrderFoodItemSectionOptions);

            // Define how data should be ordered.
            if (orderBy == null)
            {
                // Default sorting of orders, newest first.
                query = query.OrderByDescending(k => k.CreatedAt);
            }
            else
            {
                // A caller's ordering replaces the default newest-first sort entirely rather than
                // adding to it.
                query = orderBy(query);
            }

            // The count runs before paging, so it is the total across all pages. With zero matches
            // the method returns early and skips the second, projecting query.
            var totalRecords = await query.CountAsync(cancellationToken);
            if (totalRecords == 0)
                return (new List<AllOrdersViewModel>(), totalRecords);

            // For orders with a DealId this empty list replaces the item sections, so food items
            // in a deal order show no section or option titles.
            var emptyList = new List<OrderDetailsSectionViewModel>();
            // Only the page chosen by validFilter is projected. Rider stays null when the order
            // has no rider, and PaymentTax is always set to 0 here.
            var data = await query.ApplyPagination(validFilter)
                .Select(order => new AllOrdersViewModel
                {
                    Id = order.Id,
                    InvoiceNo = order.InvoiceNo,
                    DeliverTo = order.CustomerAddress.Address,
                    DeliverFrom = order.Kitchen.Address,
                    TotalItems = order.OrderFoodItems.Count(),
                    OrderFoodItems = order.OrderFoodItems.Select(of => new OrderDetailsFoodItemViewModel
                    {
                        FoodItemName = of.FoodItemName,
                        GstTaxPercentage = of.GstTaxPercentage,
                        FoodItemSection = order.DealId == null ? of.OrderFoodItemSections.Select(sec => new OrderDetailsSectionViewModel
                        {
                            Title = sec.Title,
                            FoodItemSectionOptions = sec.OrderFoodItemSectionOptions.Select(secopt => new OrderDetailsSectionOptionViewModel { Title = secopt.Title })
                        })
                        : emptyList,
                        Quantity = of.Quantity
                    }),
                    OrderBy = new OrderBy
                    {
                        Id = order.Customer.Id,
                        Name = order.Customer.User.Name,
                        PhoneNumber = order.Customer.PhoneNumber,
                    },
                    Rider = order.Rider != null ? new OrderRiderViewModel
                    {
                        Id = order.Rider.Id,
                        Name = order.Rider.User.Name,
                        PhoneNumber = order.Rider.PhoneNumber
                    } : null,
                    RejectedReason = order.CancelReason,
                    SpecialInstructions = order.SpecialInstructions,
                    DeliverBy = order.DeliverBy,
                    DeliveryFee = order.DeliveryFee,
                    SubTotal = order.SubTotal,
                    GrandTotal = order.GrandTotal,
                    PaymentOption = order.PaymentOption,
                    IsPaid = order.PaymentTransaction.IsPaid,
                    PaymentTax = 0,
                    CreatedAt = order.CreatedAt,
                    Status = order.Status
                })
                .ToListAsync(cancellationToken);
            // The tuple holds the page's rows first, then the total match count.
            return (data, totalRecords);
        }

        /// <summary>
        /// OrderId matches either the order's Guid in text form or its invoice number, and the
        /// method returns null when nothing matches. CustomerId only drives OrderReviewed: null or
        /// Guid.Empty gives false without querying reviews.
        /// </summary>
        public async Task<OrderDetailsViewModel> GetOrderDetailsAsync(Guid? CustomerId, string OrderId, CancellationToken cancellationToken)
        {
            // The rider name falls back to an empty string when RiderId is null. CreatedAt is
            // converted to the customer's time zone only when that user has one set; otherwise it
            // is left as stored. Tax starts at 0 and is filled in after the query.
            var orderDetailsVM = await _context.Orders.AsNoTracking()
                .Include(o => o.Customer)
                .ThenInclude(c => c.User)
                .Include(o => o.CustomerAddress)
                .Include(o => o.PaymentTransaction)
                .Include(o => o.Rider)
                .ThenInclude(r => r.User)
                .Include(o => o.Promotion)
                .Include(o => o.OrderFoodItems)
                .ThenInclude(i => i.OrderFoodItemSections)
                .ThenInclude(i => i.OrderFoodItemSectionOptions)
                .Where(o => o.Id.ToString() == OrderId || o.InvoiceNo == OrderId)
                .Select(order => new OrderDetailsViewModel
                {
                    Id = order.Id,
                    InvoiceNo = order.InvoiceNo,
                    Kitchen = new OrderDetailsKitchenViewModel
                    {
                        Name = order.Kitchen.Name
                    },
                    Customer = new OrderDetailsCustomerViewModel
                    {
                        Name = order.Customer.User.Name,
                        PhoneNumber = order.Customer.PhoneNumber,
                        Address = order.CustomerAddress.Address
                    },
                    Rider = new OrderDetailsRiderViewModel
                    {
                        Name = order.RiderId != null ? order.Rider.User.Name : ""
                    },
                    OrderFoodItems = order.OrderFoodItems.Select(of => new OrderDetailsFoodItemViewModel
                    {
                        FoodItemName = of.FoodItemName,
                        SizeVariantName = of.SizeVariantName,
                        GstTaxPercentage = of.GstTaxPercentage,
                        FoodItemSection = of.OrderFoodItemSections.Select(sec => new OrderDetailsSectionViewModel
                        {
                            Title = sec.Title,
                            FoodItemSectionOptions = sec.OrderFoodItemSectionOptions.Select(secopt => new OrderDetailsSectionOptionViewModel { Title = secopt.Title })
                        }),
                        Quantity = of.Quantity,
                        UnitPrice = of.UnitPrice
                    }),
                    SpecialInstructions = order.SpecialInstructions,
                    PaymentOption = order.PaymentOption,
                    Tax = 0,
                    Discount = order.Discount,
                    DeliverBy = order.DeliverBy,
                    DeliveryFee = order.DeliveryFee,
                    SubTotal = order.SubTotal,
                    GrandTotal = order.GrandTotal,
                    IsPaid = order.PaymentTransaction.IsPaid,
                    Status = order.Status,
                    OrderReviewed = CustomerId != null && CustomerId != Guid.Empty ? _context.CustomerOrderReviews.Any(cr => cr.CustomerId == CustomerId.Value && cr.OrderId == order.Id) : false,
                    CreatedAt = order.Customer.User.TimeZone != null ? _timeZoneHelper.ConvertUtcToUserLocalTime(order.Customer.User.TimeZone, order.CreatedAt) : order.CreatedAt
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Tax is each item's GST share of quantity times unit price, summed and then truncated
            // (not rounded) to two decimals. Example: 5% on 2 × 10.25 gives 1.025, times 100 is
            // 102.5, truncated to 102, divided by 100 gives 1.02.
            if (orderDetailsVM != null) orderDetailsVM.Tax = Math.Truncate(orderDetailsVM.OrderFoodItems.Sum(ofi => (ofi.GstTaxPercentage / 100.0m) * (ofi.Quantity * ofi.UnitPrice)) * 100) / 100;
            return orderDetailsVM;
        }
        /// <summary>
        /// Unlike the other reads this query does not call AsNoTracking, so the returned order is
        /// tracked and changes to it are picked up by a later save on the same context. It loads
        /// the kitchen's refunds and the order's food items, and yields null when the id is not
        /// found.
        /// </summary>
        public async Task<Order> GetOrderWithKitchenAndRefundsAsync(Guid orderId, CancellationToken cancellationToken = default)
        {
            return await _context.Orders
            .Include(o => o.Kitchen)
            .ThenInclude(k => k.Refunds)
            .Include(o => o.OrderFoodItems)
            .FirstOrDefaultAsync(o => o.Id == orderId, cancellationToken);
        }
    }
}
