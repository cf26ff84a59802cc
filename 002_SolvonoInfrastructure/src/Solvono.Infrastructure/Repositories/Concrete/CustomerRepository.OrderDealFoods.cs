/*
 * Looks up one deal by its id through the repository's _context and copies the matched row into an
 * order-facing view model, or returns null when no deal has that id.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns null rather than throwing when the id matches nothing, and passes the token to
        /// the database call so a cancelled request stops the query.
        /// </summary>
        public async Task<OrderDealWithFoodsViewModel> GetOrderDealWithFoodsAsync(Guid DealId, CancellationToken cancellationToken = default)
        {
            // Projecting into an anonymous type makes EF Core select only the listed columns
            // rather than load a tracked Deal entity; FirstOrDefaultAsync yields null on no match.
            var deal = await _context.Deals.Where(d => d.Id == DealId).Select(d => new
            {
                d.Id,
                d.Name,
                d.DiscountType,
                d.Discount,
                d.ItemAvailability,
                d.IsFreeDelivery,
                d.From,
                d.To,
                d.SheduleFrom,
                d.SheduleTo,
                d.KitchenId,
                DealFoods = d.DealFoods.ToList()
            }).FirstOrDefaultAsync(cancellationToken);

            // A null deal short-circuits to a null result, so callers must check before use.
            return deal != null ? new OrderDealWithFoodsViewModel
            {
                Id = deal.Id,
                Name = deal.Name,
                DiscountType = deal.DiscountType,
                Discount = deal.Discount,
                ItemAvailability = deal.ItemAvailability,
                IsFreeDelivery = deal.IsFreeDelivery,
                From = deal.From,
                To = deal.To,
                SheduleFrom = deal.SheduleFrom,
                SheduleTo = deal.SheduleTo,
                KitchenId = deal.KitchenId
            } : null;

        }
    }
}
