/*
 * Read-only queries over the EF Core context that build view models and report lists for orders,
 * kitchens, complaints and wallet transactions. Each method runs its own query against `_context`,
 * shares no state with the others and may be called in any order. The two top-five reports follow
 * the same pattern: first rank grouped rows and keep five, then fetch just those kitchens' names
 * into a dictionary and join them in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Cart;
using Solvono.DataObject.DTOs.Checkout;
using Solvono.DataObject.DTOs.Coupon;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.DTOs.PlatformFees;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enumerations;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{

    /// <summary>
    /// Projects one order straight into the rider notification model, so only the selected kitchen
    /// and client columns are read. `SingleOrDefaultAsync` yields null when no order has the id.
    /// `ScheduledDate` is cut to its date part.
    /// </summary>
    public async Task<RiderOrderNotificationDetailsViewModel?> GetOrderInfoAsync(Guid orderId)
    {
        var order = await _context
            .Orders
            .Include(o => o.Kitchen)
            .Where(o => o.Id == orderId)
            .Select(o => new RiderOrderNotificationDetailsViewModel
            {
                OrderId = o.Id,
                KitchenLocation = new Location { Latitude = o.Kitchen!.MapLocation.Latitude, Longitude = o.Kitchen!.MapLocation.Longitude },
                KitchenWhatsAppNumber = o.Kitchen.WhatsAppNumber,
                KitchenName = o.Kitchen.Name,
                KitchenImage = o.Kitchen.Image,
                KitchenPhone = o.Kitchen.PhoneNumber1,
                OrderNumber = o.OrderNumber,
                ScheduledDate = DateOnly.FromDateTime(o.ScheduledDate),
                ClientName = o.Client.AppUser!.FullName,
                ClientPhone = o.Client.AppUser!.PhoneNumber,
                ClientWhatsAppNumber = o.Client.AppUser!.WhatsAppNumber,
                ClientProfilePictureUrl = o.Client.AppUser!.ImageUrl,
            })
            .SingleOrDefaultAsync();

        return order;
    }


    public async Task<(SizeVariant? sizeVariant, int totalPreparableAmount)> GetTotalNumberOfMealsPreparableWith30MinutesTime(Guid SizeVariantId, CancellationToken cancellationToken)
    {
        // Counts every row in `SizeVariants` without filtering by `SizeVariantId`. That total is
        // returned as the second tuple value, alongside the variant looked up by id, which is null
        // when not found.
        var preparableMealsPerSession = await _context.SizeVariants.CountAsync();
        var sizeVariant = await _context.SizeVariants.FirstOrDefaultAsync(n => n.Id == SizeVariantId, cancellationToken);

        return (sizeVariant, preparableMealsPerSession);
    }

    public async Task<List<Top5KitchenWithComplaintPercentageDto>> GetTop5KitchenWithComplaintPercentageAsync(CancellationToken cancellationToken)
    {

        // Grouping, counting, ordering and the top-five cut are all done in the database, so only
        // at most five id/count pairs come back.
        var kitchenComplaintCount = await _context.KitchenComplaints.AsNoTracking()
            .GroupBy(c => c.KitchenId)
            .Select(group => new
            {
                KitchenId = group.Key,
                ComplaintCount = group.Count()
            })
            .OrderByDescending(g => g.ComplaintCount) // ترتيب تنازلي
            .Take(5) // اختر أعلى 5
            .ToListAsync(cancellationToken);


        // The percentage base is the total of these five kitchens only, not of all complaints. For
        // counts 6, 3 and 1 the total is 10, giving 60, 30 and 10, so the five shares add up to
        // about 100.
        var totalComplaints = kitchenComplaintCount.Sum(c => c.ComplaintCount);

        // An empty complaints table gives a zero total, and returning here avoids dividing by
        // zero.
        if (totalComplaints == 0) return new List<Top5KitchenWithComplaintPercentageDto>();


        var kitchenIds = kitchenComplaintCount.Select(c => c.KitchenId).ToList();
        // Names are fetched in one query for the selected ids only. The dictionary lookup below
        // expects every ranked id to have a matching kitchen row.
        var kitchens = await _context.Kitchens.AsNoTracking().Where(k => kitchenIds.Contains(k.Id)).ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

        return kitchenComplaintCount.Select(c => new Top5KitchenWithComplaintPercentageDto
        {
            KitchenId = c.KitchenId,
            KitchenName = kitchens[c.KitchenId],
            Percentage = Math.Round(((double)c.ComplaintCount / totalComplaints) * 100, 2)
        }).ToList();
    }


    public async Task<List<Top5KitchenWithLowestTimeToPrepareMealCountDto>> GetTop5KitchenWithLowestTimeToPrepareMealAsync(CancellationToken cancellationToken)
    {
        // Every order's kitchen id and cooking time is loaded into memory. The grouping and
        // averaging below then run client-side, over ticks.
        var averageTimeToCooking = await _context.Orders.AsNoTracking()
            .Select(o => new
            {
                o.KitchenId,
                o.CookingTime
            }).ToListAsync(cancellationToken);

        // Averages are taken in ticks as a double. For example, 10 and 20 minutes are
        // 6,000,000,000 and 12,000,000,000 ticks, which average to 9,000,000,000 ticks (15
        // minutes). The smallest five averages are kept. With no orders, every step yields an
        // empty list.
        var kitchenAverageTimes = averageTimeToCooking
            .GroupBy(o => o.KitchenId)
            .Select(group => new
            {
                KitchenId = group.Key,
                AverageCookingTime = group.Average(o => o.CookingTime.Ticks)
            })
            .OrderBy(g => g.AverageCookingTime) // from shortest to longest
            .Take(5) // top 5
            .ToList();

        var kitchenIds = kitchenAverageTimes.Select(k => k.KitchenId).ToList();

        var kitchens = await _context.Kitchens.AsNoTracking().Where(k => kitchenIds.Contains(k.Id)).ToDictionaryAsync(k => k.Id, k => k.Name, cancellationToken);

        // `AverageCookingTime` is returned as the raw tick average, not converted to a `TimeSpan`.
        return kitchenAverageTimes.Select(g => new Top5KitchenWithLowestTimeToPrepareMealCountDto
        {
            KitchenName = kitchens[g.KitchenId],
            AverageCookingTime = g.AverageCookingTime
        }).ToList();
    }

    /// <summary>
    /// A null `queryFilter` or `orderBy` skips that step, so the query then covers all wallet
    /// transactions in store order.
    /// </summary>
    public async Task<(List<WalletTransactionViewModel> result, int size)> GetPaginatedWalletTransactionsAsync(Expression<Func<WalletTransaction, bool>> queryFilter, bool asNoTracking, Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
    {
        var baseQuery = _context.WalletTransactions.Include(w => w.Kitchen).AsQueryable();
        if (queryFilter is not null)
            baseQuery = baseQuery.Where(queryFilter);

        if (orderBy is not null)
            baseQuery = orderBy(baseQuery);

        if (asNoTracking)
            baseQuery = baseQuery.AsNoTracking();

        // The count is taken after filtering but before paging. It therefore reports the full
        // number of matching transactions, while `result` holds only the page chosen by
        // `validFilter`.
        int totalCount = await baseQuery.CountAsync(cancellationToken);

        var result = await baseQuery.Select(transaction => new WalletTransactionViewModel
        {
            Id = transaction.Id,
            KitchenId = transaction.KitchenId,
            AmountBalance = transaction.Amount,
            Type = transaction.Type,
            Date = transaction.Date,
            KitchenName = transaction.Kitchen.Name,
            Description = transaction.Description,
            KitchenProfileImageUrl = transaction.Kitchen.Image
        }).ToPaginationListAsync(validFilter, cancellationToken);

        return (result, totalCount);
    }

}
