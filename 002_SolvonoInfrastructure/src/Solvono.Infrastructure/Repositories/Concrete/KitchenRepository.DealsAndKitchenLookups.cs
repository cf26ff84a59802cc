using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<List<DashboarRevenue>> GetRevenueByDayAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        var transactions = _context.WalletTransactions.AsNoTracking().AsQueryable();

        if (startDate.HasValue)
            transactions = transactions.Where(wt => wt.TransactionDate >= startDate.Value);

        if (endDate.HasValue)
            transactions = transactions.Where(wt => wt.TransactionDate <= endDate.Value);

        var transactionsList = await transactions.ToListAsync(cancellationToken);

        var revenueByDay = Enum.GetValues(typeof(DayOfWeek))
               .Cast<DayOfWeek>()
               .ToDictionary(day => day.ToString(), day => new DashboarRevenue
               {
                   DaysOfWeeks = day.ToString(),
                   Progress = 0m
               });

        foreach (var groupedTransaction in transactionsList.GroupBy(wt => wt.TransactionDate.DayOfWeek))
        {
            revenueByDay[groupedTransaction.Key.ToString()].Progress = groupedTransaction.Sum(wt => wt.Amount);
        }

        return revenueByDay.Values.ToList();
    }

    public async Task<List<DashboarRevenue>> GetAllKitchensRevenueByDayAsync(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken = default)
    {
        var transactions = _context.WalletTransactions.AsNoTracking().AsQueryable();

        if (startDate.HasValue)
            transactions = transactions.Where(wt => wt.TransactionDate >= startDate.Value);

        if (endDate.HasValue)
            transactions = transactions.Where(wt => wt.TransactionDate <= endDate.Value);

        var transactionsList = await transactions.ToListAsync(cancellationToken);

        var revenueByDay = Enum.GetValues(typeof(DayOfWeek))
               .Cast<DayOfWeek>()
               .ToDictionary(day => day.ToString(), day => new DashboarRevenue
               {
                   DaysOfWeeks = day.ToString(),
                   Progress = 0m
               });

        foreach (var groupedTransaction in transactionsList.GroupBy(wt => wt.TransactionDate.DayOfWeek))
        {
            revenueByDay[groupedTransaction.Key.ToString()].Progress = groupedTransaction.Sum(wt => wt.Amount);
        }

        return revenueByDay.Values.ToList();
    }

#if OTHER_PROGRAM // another program's wallet transaction sources; this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<ExpandoObject> GetKitchenRevenueGraphAsync(DashboardFilterDto dto, CancellationToken cancellationToken = default)
    {
        var transactions = await _context.WalletTransactions
            .AsNoTracking()
            .Where(wt => wt.TransactionDate >= dto.GetSevenDaysAgoStartOfDay() && wt.TransactionDate <= dto.GetCurrentDayEndOfDay())
            .ToListAsync(cancellationToken);

        var lastWeekRevenueByDay = Enum.GetValues(typeof(DayOfWeek))
               .Cast<DayOfWeek>()
               .ToDictionary(day => day.ToString(), day => new DashboarRevenue
               {
                   DaysOfWeeks = day.ToString(),
                   Progress = 0m
               });

        foreach (var groupedTransaction in transactions.GroupBy(wt => wt.TransactionDate.DayOfWeek))
        {
            lastWeekRevenueByDay[groupedTransaction.Key.ToString()].Progress = groupedTransaction.Sum(wt => wt.Amount);
        }

        var filterExpression = PredicateBuilder.True<WalletTransaction>();

        if (dto.StartDate.HasValue)
            filterExpression = filterExpression.And(wt => wt.TransactionDate >= dto.GetStartOfDay());

        if (dto.EndDate.HasValue)
            filterExpression = filterExpression.And(wt => wt.TransactionDate <= dto.GetEndOfDay());

        var response = await _context.WalletTransactions
           .AsNoTracking()
           .Where(filterExpression)
           .GroupBy(wt => wt.TransactionDate.Date)
           .Select(group => new
           {
               Date = group.Key,
               Progress = group.Sum(wt => wt.Amount),
               FromCustomerOrders = group.Where(wt => wt.TransactionSource == WalletTransactionSource.CustomerOrders).Sum(wt => wt.Amount),
               FromDeals = group.Where(wt => wt.TransactionSource == WalletTransactionSource.WalletBalanceDealRedeem).Sum(wt => wt.Amount) +
                           group.Where(wt => wt.TransactionSource == WalletTransactionSource.DealScanningRedeem).Sum(wt => wt.Amount),
               FromCustomCakeOrders = group.Where(wt => wt.TransactionSource == WalletTransactionSource.CustomOrders).Sum(wt => wt.Amount)
           })
           .ToListAsync(cancellationToken);

        var expando = new ExpandoObject();

        expando.TryAdd("LastWeekRevenue", lastWeekRevenueByDay.Values.ToList());

        expando.TryAdd("RevenueGraph", response);

        return expando;
    }
#endif

    public async Task<DealsViewModel> GetDealAsync(Guid DealId, string TimeZone, CancellationToken cancellationToken)
    {
        var query = _context.Deals
            .AsNoTracking()
            .AsQueryable()
            .Include(k => k.Kitchen)
            .Include(k => k.DealFoods)

            .Where(b => b.Id == DealId);


        var item = await query
            .ProjectToType<DealsViewModel>()
            .FirstOrDefaultAsync(cancellationToken);

        if (item?.ImagePath != null && item?.ImagePath != "")
        {
            item.ImagePath = _objectStorageService.GetObject(item.ImagePath);
        }
        if (item == null)
        {
            return item!;
        }
        item.StartDateTime = TimeZoneHelper.ConvertUtcToLocal(TimeZone, item.StartDateTime);
        item.EndDateTime = TimeZoneHelper.ConvertUtcToLocal(TimeZone, item.EndDateTime);


        return item!;

    }

    public async Task<bool> DealExistsAsync(Guid KitchenId, string DealName, CancellationToken cancellationToken)
    {
        var check = await _context.Deals
           .AsNoTracking()
           .AsQueryable().AnyAsync(d => d.KitchenId == KitchenId && d.Name == DealName, cancellationToken);

        return check;
    }

    public async Task<bool> FoodSizeVariantsExistsAsync(List<Guid> FoodSizeVariantIds, CancellationToken cancellationToken)
    {
        var Variants = await _context.SizeVariants
           .AsQueryable().AnyAsync(f => FoodSizeVariantIds.Contains(f.Id));

        return Variants;
    }

    public async Task<(List<AllDealsViewModel>, int)> GetDealsAsync(string TimeZone, Expression<Func<Deal, bool>> queryFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.Deals
           .Where(queryFilter)
           .ApplyTracking(asNoTracking)
           .Include(k => k.Kitchen)
           .AsQueryable();

        queryBuild = orderBy?.Invoke(queryBuild) ?? queryBuild.OrderByDescending(o => o.From);

        int count = await queryBuild.CountAsync(cancellationToken);

        var data = await queryBuild.ProjectToType<AllDealsViewModel>()
                    .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                    .Take(validFilter.PageSize)
                    .ToListAsync(cancellationToken);

        foreach (var item in data)
        {
            item.StartDateTime = TimeZoneHelper.ConvertUtcToLocal(TimeZone, item.StartDateTime);
            item.EndDateTime = TimeZoneHelper.ConvertUtcToLocal(TimeZone, item.EndDateTime);
        }

        return (data, count);
    }


    public async Task<Kitchen?> GetKitchenAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        Kitchen? kitchen;

        if (asNoTracking)
        {
            kitchen = await _context.Kitchens.AsNoTracking().FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }
        else
        {
            kitchen = await _context.Kitchens.FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }

        return kitchen;
    }

    public async Task<Kitchen?> GetUserWithKitchenAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        Kitchen? kitchen;

        if (asNoTracking)
        {
            kitchen = await _context.Kitchens.AsNoTracking().Include(u => u.User).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }
        else
        {
            kitchen = await _context.Kitchens.Include(u => u.User).FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }

        return kitchen;
    }

    public async Task<string?> GetDeviceTokenAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.Kitchens.AsNoTracking().Where(k => k.Id == KitchenId).Select(k => k.DeviceToken).FirstOrDefaultAsync(cancellationToken);

    public async Task AddKitchenNotificationAsync(AppKitchenNotification kitchenNotification, CancellationToken cancellationToken)
       => await _context.AppKitchenNotifications.AddAsync(kitchenNotification, cancellationToken);
    public async Task AddCustomerNotificationAsync(AppCustomerNotification customernNotification, CancellationToken cancellationToken)
        => await _context.AppCustomerNotifications.AddAsync(customernNotification, cancellationToken);

    public async Task AddRiderNotificationAsync(AppRiderNotification appNotification, CancellationToken cancellationToken)
        => await _context.AppRiderNotifications.AddAsync(appNotification, cancellationToken);

    public async Task<Kitchen?> GetKitchenWithUserAsync(Guid kitchenId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        Kitchen? kitchen;

        if (asNoTracking)
        {
            kitchen = await _context.Kitchens.AsNoTracking().Include(u => u.User).FirstOrDefaultAsync(k => k.Id == kitchenId, cancellationToken);
        }
        else
        {
            kitchen = await _context.Kitchens.Include(u => u.User).FirstOrDefaultAsync(k => k.Id == kitchenId, cancellationToken);
        }

        return kitchen;
    }

    public async Task<Kitchen?> GetKitchenWithImagesAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        Kitchen? kitchen;

        if (asNoTracking)
        {
            kitchen = await _context.Kitchens.AsNoTracking().FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }
        else
        {
            kitchen = await _context.Kitchens.FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }

        return kitchen;
    }

    public async Task<List<string>> GetKitchenImagesPathsAsync(Guid[] ImagesIds, CancellationToken cancellationToken = default)
    {
        var kitchenImages = await _context.KitchenImages
                               .Where(k => ImagesIds.Contains(k.Id))
                               .Select(i => i.Path)
                               .ToListAsync(cancellationToken);

        return kitchenImages;
    }
    public async Task<List<string>> GetKitchenDocumentsPathsAsync(Guid[] ImagesIds, CancellationToken cancellationToken = default)
    {
        var Documents = await _context.kitchenDocuments
                                .Where(k => ImagesIds.Contains(k.Id)).AsNoTracking()
                                .Select(i => i.Path)
                                .ToListAsync(cancellationToken);

        return Documents;
    }
    public async Task<Guid?> GetKitchenByUserIdAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        Guid? kitchenId = await _context.Kitchens
            .AsNoTracking()
            .Where(k => k.UserId == userId)
            .Select(k => (Guid?)k.Id)
            .FirstOrDefaultAsync(cancellationToken);

        return kitchenId;
    }
    public async Task<List<KitchenImagesViewModel>?> GetKitchenImagesAsync(Expression<Func<KitchenImage, bool>>? filter = null, Func<IQueryable<KitchenImage>, IOrderedQueryable<KitchenImage>>? orderBy = null, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        IQueryable<KitchenImage> query = _context.KitchenImages
            .ApplyTracking(asNoTracking)
            .Where(filter ?? (k => true));

        if (orderBy != null)
            query = orderBy(query);

        var items = await query
            .Select(img => new KitchenImagesViewModel
            {
                Id = img.Id,
                Image = !string.IsNullOrEmpty(img.Path)
                    ? _objectStorageService.GetObject(img.Path!)
                    : ""
            })
            .ToListAsync(cancellationToken);

        return items ?? [];

    }

    public async Task<string?> GetKitchenTimeZone(Guid UserId, CancellationToken cancellationToken)
        => await _context.Users.Where(u => u.Id == UserId)
                        .Select(u => u.TimeZone)
                        .FirstOrDefaultAsync(cancellationToken);

    public async Task<double> GetKitchenRatingAsync(Guid Id, CancellationToken cancellationToken)
    {

        var kitchen = await _context.CustomerOrderReviews
            .AsNoTracking()
            .Where(k => k.KitchenId == Id)
            .GroupBy(k => 1)
            .Select(g => g.Average(k => (double?)k.Rating))
            .FirstOrDefaultAsync(cancellationToken);

        return kitchen ?? 0;
    }

    public async Task<(List<KitchenReviewViewModel>, int)> GetKitchenOrderReviewsAsync(Expression<Func<CustomerOrderReview, bool>> queryFilter, Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.CustomerOrderReviews
            .Where(queryFilter)
            .ApplyTracking(asNoTracking)
            .Include(c => c.Customer)
            .Include(r => r.Order)
            .AsQueryable();

        queryBuild = orderBy?.Invoke(queryBuild) ?? queryBuild.OrderByDescending(o => o.CreatedAt);

        int count = await queryBuild.CountAsync(cancellationToken);

        var data = await queryBuild
                    .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                    .Take(validFilter.PageSize)
                    .ProjectToType<KitchenReviewViewModel>()
                    .ToListAsync(cancellationToken);

        return (data, count);
    }

#if OTHER_PROGRAM // another program's chat rooms (order tracking, message counters, media); this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<(List<ChatUsersViewModel>, int)> GetKitchenChatCustomers(Expression<Func<KitchenCustomerChat, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.KitchenCustomerChats.ApplyTracking(asNoTracking)
            .Where(queryFilter)
            .AsQueryable();

        int count = await queryBuild.CountAsync(cancellationToken);

        var records = await queryBuild
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .Select(c => new ChatUsersViewModel()
                                {
                                    Id = c.CustomerOrderReceivedTracking.CustomerOrder.Customer.Id,
                                    ChatId = c.Id,
                                    ChatName = $"{c.CustomerOrderReceivedTracking.CustomerOrder.Customer.FirstName} {c.CustomerOrderReceivedTracking.CustomerOrder.Customer.LastName}",
                                    LastMessageMedia = c.LastMessageMedia.ToString(),
                                    LastMessage = c.LastMessage,
                                    ProfileImage = c.CustomerOrderReceivedTracking.CustomerOrder.Customer.ProfileImagePath != null && c.CustomerOrderReceivedTracking.CustomerOrder.Customer.ProfileImagePath != ""
                                    ? _objectStorageService.GetObject(c.CustomerOrderReceivedTracking.CustomerOrder.Customer.ProfileImagePath)
                                    : "",
                                    MessageCount = c.KitchenMessageCount,
                                    LastMessageSource = c.LastMessageSource.ToString(),
                                    NewMessages = c.NewMessages,

                                })
                                  .ToListAsync(cancellationToken) ?? [];
        return (records, count);
    }
#endif

#if OTHER_PROGRAM // another program's chat rooms (order tracking, message counters, media); this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<(List<ChatUsersViewModel>, int)> GetKitchenChatRiders(Expression<Func<KitchenRiderChat, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.KitchenRiderChats
            .ApplyTracking(asNoTracking)
            .Where(queryFilter)
            .AsQueryable();

        int count = await queryBuild.CountAsync(cancellationToken);

        var records = await queryBuild
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .Select(c => new ChatUsersViewModel()
                                {
                                    Id = c.Rider.Id,
                                    ChatId = c.Id,
                                    ChatName = $"{c.Rider.FirstName} {c.Rider.LastName}",
                                    LastMessageMedia = c.LastMessageMedia.ToString(),
                                    LastMessage = c.LastMessage,
                                    ProfileImage = c.Rider.ProfileImagePath != null && c.Rider.ProfileImagePath != ""
                                    ? _objectStorageService.GetObject(c.Rider.ProfileImagePath)
                                    : "",
                                    MessageCount = c.MessageCount,
                                    NewMessages = c.NewMessages,
                                    LastMessageSource = c.LastMessageSource.ToString(),
                                })
                                  .ToListAsync(cancellationToken) ?? [];
        return (records, count);
    }
#endif

#if OTHER_PROGRAM // another program's chat rooms (order tracking, message counters, media); this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<(List<ChattingViewModel>, int)> GetKitchenChatCustomerHistory(Expression<Func<KitchenCustomerChatHistory, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.KitchenCustomerChatHistory.ApplyTracking(asNoTracking)
            .Where(queryFilter)
            .AsQueryable();

        int count = await queryBuild.CountAsync(cancellationToken);

        var records = await queryBuild
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .Select(c => new ChattingViewModel()
                                {
                                    AttchmentPath = c.AttchmentPath,
                                    Content = c.Content,
                                    MediaType = c.MessageType.ToString(),
                                    CreatedAt = c.CreatedOnUtc
                                })
                                  .ToListAsync(cancellationToken) ?? [];
        return (records, count);
    }
#endif

#if OTHER_PROGRAM // another program's chat rooms (order tracking, message counters, media); this program's version is in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<(List<ChattingViewModel>, int)> GetKitchenChatRiderHistory(Expression<Func<KitchenRiderChatHistory, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var queryBuild = _context.KitchenRiderChatHistory.ApplyTracking(asNoTracking)
            .Where(queryFilter)
            .AsQueryable();

        int count = await queryBuild.CountAsync(cancellationToken);

        var records = await queryBuild
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .Select(c => new ChattingViewModel()
                                {
                                    AttchmentPath = c.AttchmentPath,
                                    Content = c.Content,
                                    MediaType = c.MessageType.ToString(),
                                    CreatedAt = c.CreatedOnUtc
                                })
                                  .ToListAsync(cancellationToken) ?? [];
        return (records, count);
    }
#endif


}
