using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.TimeZoneHelper;
using DateTimeHelperTimeZoneHelper = Solvono.Shared.Helpers.TimeZoneHelper.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    private readonly ApplicationDbContext _context;
    private readonly IObjectStorageService _objectStorageService;
    private readonly ITimeZoneHelper _timeZoneHelper;

    public KitchenRepository(ApplicationDbContext context, IObjectStorageService objectStorageService, ITimeZoneHelper timeZoneHelper) : base(context)
    {
        _context = context;
        _objectStorageService = objectStorageService;
        _timeZoneHelper = timeZoneHelper;
    }
    
    
    public async Task<List<OrdersForSearchRidersViewModel>> GeTOrdersNeedRidersAsync(CancellationToken cancellationToken)
    {
        var dateTimeToday = DateTime.UtcNow.AddHours(-1);
        
        return await _context.OrderRiderSearches
            .Where(o=> o.CreatedAt >= dateTimeToday)
            .Select(o=>new OrdersForSearchRidersViewModel
            {
                OrderId = o.OrderId,
                DemandLevel = o.DemandLevel,
                RadiusInKm = o.RadiusInKm,
                MaxRiders = o.MaxRiders
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<(List<KitchenNotificationsViewModel>, int)> GetNotificationsAsync(
        Expression<Func<AppKitchenNotification, bool>> queryFilter, 
        Func<IQueryable<AppKitchenNotification>, IOrderedQueryable<AppKitchenNotification>> orderBy, 
        PaginationFilter validFilter, 
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<AppKitchenNotification> query = _context.AppKitchenNotifications.Where(queryFilter);

        int count = await query.CountAsync(cancellationToken);

        if (orderBy != null)
            query = orderBy(query);

        if (validFilter != null && validFilter.PageSize > 0)
        {
            query = query
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
        }
        

        var data = await query.Select(k=> new KitchenNotificationsViewModel
        {
            Id = k.Id,
            Title = k.Title,
            Description = k.Details,
            ImageUrl = k.ImageUrl,
            TargetUrl = k.TargetUrl,
            TargetId = k.TargetId,
            TargetType = k.TargetType,
            Url = k.Url,
            HasRead = k.Is_Read,
            Channel = k.Channel,
            DestinationType = k.DestinationType,
            DestinationId = k.DestinationId,
            CreatedAt = k.CreatedAt,
            ModifiedAt = k.ModifiedAt,
        }).ApplyTracking(asNoTracking).ToListAsync(cancellationToken);

        foreach (var notification in data)
        {
            notification.CreatedAt = _timeZoneHelper.ConvertoToSpecificTimeZone(notification.CreatedAt, validFilter.TimeZone);
            notification.ModifiedAt = _timeZoneHelper.ConvertoToSpecificTimeZone(notification.ModifiedAt, validFilter.TimeZone);
        }
        
        return (data, count);
    }
    
    public async Task<(IQueryable<CustomerOrderReview>, int)> GetCustomerReviewsListAsync(
        Expression<Func<CustomerOrderReview, bool>> queryFilter, 
        Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>> orderBy = null, 
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<CustomerOrderReview> query = _context.CustomerOrderReviews.Where(queryFilter ?? (k => true)).ApplyTracking(asNoTracking).Include(r => r.Order).Include(r => r.Customer).ThenInclude(r => r.User).Include(r => r.Customer).ThenInclude(r => r.CustomerReviewToOrder_Likes);

        if (orderBy != null)
            query = orderBy(query);
        else
            query = query.OrderByDescending(k=>k.CreatedAt);
       
        int count = await query.CountAsync(cancellationToken);
        
        return (query, count);
    }
    
    
    public async Task<(List<WalletTransactionViewModel>, int)> GetWalletHistoryAsync(
        Expression<Func<WalletTransaction, bool>> queryFilter, 
        Func<IQueryable<WalletTransaction>, IOrderedQueryable<WalletTransaction>> orderBy, 
        PaginationFilter validFilter, 
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<WalletTransaction> query = _context.WalletTransactions.Where(queryFilter);

        int count = await query.CountAsync(cancellationToken);

        if (orderBy != null)
            query = orderBy(query);

        if (validFilter != null && validFilter.PageSize > 0)
        {
            query = query
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
        }
        

        var data = await query.Select(k=> new WalletTransactionViewModel
        {
            Id = k.Id,
            Type = k.TransactionType,
            Status = k.Status,
            Description = k.Description,
            Amount = k.Amount,
            BalanceUsed = k.BalanceUsed,
            CreatedAt = k.TransactionDate,
        }).ApplyTracking(asNoTracking).ToListAsync(cancellationToken);

        foreach (var transaction in data)
        {
            transaction.CreatedAt = _timeZoneHelper.ConvertoToSpecificTimeZone(transaction.CreatedAt, validFilter.TimeZone);
        }
        return (data, count);
    }
    
#if OTHER_PROGRAM // another program's order and food media, payment details and coupons, which this program does not have; this program's versions are in KitchenRepository.DashboardChatsAndReports.cs
    public async Task<(List<DashboardNewOrActiveOrdersViewModel>, int)> GetAllNewOrActiveOrdersAsync(
        Expression<Func<Order, bool>> queryFilter,
        Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
       PaginationFilter validFilter,
        bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        var baseQuery = _context.Orders.AsNoTracking()
            .Where(k => k.PaymentStatus == 2 && k.KitchenClosedBy == null);

        var query = queryFilter != null 
            ? baseQuery.Where(queryFilter)
            : baseQuery;

        if (orderBy != null)
            query = orderBy(query);
        
        var offset = DateTimeHelperTimeZoneHelper.GetUtcOffset(validFilter.TimeZone);

        var pagedQuery = query.Select(order => new DashboardNewOrActiveOrdersViewModel
        {
            OrderId = order.Id,
            DeliveryOption = order.DeliveryOption,
            TargetTime = DateTime.SpecifyKind(order.TargetTime.Add(offset), DateTimeKind.Unspecified),
            InvoiceNo = order.InvoiceNo,
            OrderStatus = order.OrderStatus,
            EstimatedTimeArrivalForCustomer = order.EstimatedTimeArrivalForCustomer,
            customerLatitude = order.customerLatitude,
            customerLongitude = order.customerLongitude,
            Chef = new ChefViewModel
            {
                Id = order.Kitchen.Id,
                LogoUrl = order.Kitchen.LogoUrl,
                LogoThumbnailsUrl = order.Kitchen.LogoThumbnailsUrl,
                KitchenName = order.Kitchen.KitchenName,
                LocationName = order.Kitchen.LocationName,
                LocationDescription = order.Kitchen.LocationDescription,
                Latitude = order.Kitchen.Latitude,
                Longitude = order.Kitchen.Longitude,
            },
            CustomerName = order.Customer.User.Name,
            SubTotal = order.SubTotal,
            OrderItemsCount = order.OrderFoodItems.Count,
            DeliveryFees = order.DeliveryFees,
            Vat = order.Vat,
            VatRate = order.VatRate,
            FinalPrice = order.Total,
            OrderFoodItems = order.OrderFoodItems.Select(orderFoodItem => new OrderFoodItemsViewModel
            {
                OrderFoodItemId = orderFoodItem.Id,
                FoodItemId = orderFoodItem.FoodItem.Id!=null? orderFoodItem.FoodItem.Id :  orderFoodItem.FoodItemId,
                Name = orderFoodItem.FoodItem.Name,
                FoodItemCurrentPosterUrl = orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) != null ? orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1).FileUrl : null, 
                FoodItemCurrentPosterThumbnailsUrl = orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) != null ? orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1).ThumbnailsUrl : null,
                MediaType = orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) != null ? orderFoodItem.FoodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1)!.MediaType.GetValueOrDefault() : null,
                Category = orderFoodItem.FoodItem.Category!=null? new Category()
                {
                    Id = orderFoodItem.FoodItem.Category.Id,
                    Name = orderFoodItem.FoodItem.Category.Name,
                    MediaUrl = orderFoodItem.FoodItem.Category.MediaUrl,
                    ThumbnailsUrl = orderFoodItem.FoodItem.Category.ThumbnailsUrl,
                    MediaType = orderFoodItem.FoodItem.Category.MediaType,
                }: null,
                SizeVariant = orderFoodItem.SizeVariant != null? new FoodItemSizeVariantViewModel()
                {
                    Id = orderFoodItem.SizeVariant.Id,
                    Name = orderFoodItem.SizeVariant.Name,
                    Description = orderFoodItem.SizeVariant.Description,
                } : null,
                Quantity = orderFoodItem.Quantity,
                Total = orderFoodItem.Total,
                SpecialInstruction = orderFoodItem.SpecialInstruction,
                OrderFoodItemSectionOptions = orderFoodItem.OrderFoodItemSectionOptions.Select(
                    ofs => new OrderFoodItemSectionOptionsViewModel
                    {
                        OrderFoodItemSectionOptionId = ofs.Id,
                        FoodItemSectionOptionId = ofs.FoodItemSectionOptionId != null? ofs.FoodItemSectionOptionId : ofs.FoodItemSectionOption.Id ,
                        FoodItemSection = ofs.FoodItemSectionOption != null?
                        new FoodItemOptionSectionViewModel()
                        {
                            Id = ofs.FoodItemSectionOption.FoodItemSection.Id,
                            Title = ofs.FoodItemSectionOption.FoodItemSection.Title,
                            Type = ofs.FoodItemSectionOption.FoodItemSection.Type,
                            FoodItemSectionOption = (ofs.FoodItemSectionOption != null)
                            ? new List<FoodItemSectionOptionDto>
                            {
                                new FoodItemSectionOptionDto
                                {
                                    Id = ofs.FoodItemSectionOption.Id,
                                    Name = ofs.FoodItemSectionOption.Name,
                                    Price = ofs.FoodItemSectionOption.Price
                                }
                            }
                            : null
                        } : null,
                        SectionName = ofs.SectionName,
                        Name = ofs.Name,
                        Price = ofs.Price,
                    }).ToList(),
            }).ToList(),
            OrderPaymentDetails = new OrderPaymentDetailsViewModel()
            {
                CoveredByCoupon = order.OrderPaymentDetails.CoveredByCoupon != null? new ReferralCouponCardViewModel()
                {
                    CreditedAmount = order.OrderPaymentDetails.CoveredByCoupon.CreditedAmount,
                    RemainingAmount = order.OrderPaymentDetails.CoveredByCoupon.RemainingAmount,
                    ExpirationDate = order.OrderPaymentDetails.CoveredByCoupon.ExpiryDate,
                    RedeemCode = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.RedeemCode,
                    CreatedAt = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.CreatedAt,
                } : null,
                CoveredByDiscount = order.OrderPaymentDetails.CoveredByCoupon != null? new ReferralCouponCardViewModel()
                {
                    CreditedAmount = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.DiscountAmount,
                    RemainingAmount = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.DiscountAmount,
                    ExpirationDate = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.ExpiryDate,
                    RedeemCode = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.RedeemCode,
                    CreatedAt = order.OrderPaymentDetails.CoveredByCoupon.ReferralCodeDiscount.CreatedAt,
                } : null,
                PaymentMethodTotal = order.OrderPaymentDetails.PaymentMethodTotal,
                ProcessingFees = order.OrderPaymentDetails.ProcessingFees,
                PaymentMethodType = order.OrderPaymentDetails.PaymentMethodType,
                PaymentType = order.OrderPaymentDetails.PaymentType,
                CreditedDiscountAmount = order.OrderPaymentDetails.CreditedDiscountAmount,
                CreditedBalanceAmount = order.OrderPaymentDetails.CreditedBalanceAmount,
                PaymentMethodTransaction = order.OrderPaymentDetails.PaymentMethodTransaction != null ? new PaymentMethodViewModel()
                {
                    BankId = order.OrderPaymentDetails.PaymentMethodTransaction.BankId,
                    AccountId = order.OrderPaymentDetails.PaymentMethodTransaction.AccountId,
                    AmountInWallet = order.OrderPaymentDetails.PaymentMethodTransaction.AmountInWallet,
                    CardDigits = order.OrderPaymentDetails.PaymentMethodTransaction.CardDigits,
                    PaymentMethodToken = order.OrderPaymentDetails.PaymentMethodTransaction.CardToken,
                    PaymentMethodType = order.OrderPaymentDetails.PaymentMethodTransaction.PaymentMethodType,
                    IsDefaultForApplePay = order.OrderPaymentDetails.PaymentMethodTransaction.IsDefaultForApplePay,
                    IsDefaultForOtherPaymentMethods = order.OrderPaymentDetails.PaymentMethodTransaction.IsDefaultForOtherPaymentMethods,
                    PaymentMethodId = order.OrderPaymentDetails.PaymentMethodTransaction.PaymentMethodId,
                } : null,
            },
        });

        // Apply default ordering when no order by is provided
        if (orderBy == null)
            pagedQuery = pagedQuery.OrderBy(k=>k.EstimatedTimeArrivalForCustomer);


        int totalCount = await pagedQuery.CountAsync(cancellationToken);

        if (validFilter.PageSize >= 0)
        {
            pagedQuery = pagedQuery
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
        }


        var data = await pagedQuery.ToListAsync(cancellationToken);

        foreach (var order in data)
        {
            var foodItemMedias = await _context.FoodItemMedias.AsNoTracking().Where(k => k.SignedUrl == false  && k.FoodPosterFileName != null && order.OrderFoodItems.Select(m=>m.FoodItemId).ToList().Contains(k.FoodItemId)).ToListAsync(cancellationToken);
            foreach (var media in foodItemMedias)
            {
                if (media.FoodPosterFolderPath != null)
                    media.FoodPosterSignedUrl = _objectStorageService.GenerateSignedUrl(media.FoodPosterFolderPath, media.FoodPosterFileName);
                if (media.ThumbnailsFolderPath != null)
                    media.ThumbnailsSignedUrl = _objectStorageService.GenerateSignedUrl(media.ThumbnailsFolderPath, Path.GetFileName(media.ThumbnailsUrl));
            }

            await _context.FoodItemMedias.Where(k => k.SignedUrl == false  && k.FoodPosterFileName != null && order.OrderFoodItems.Select(m=>m.FoodItemId).ToList().Contains(k.FoodItemId)).ExecuteUpdateAsync(m=>m.SetProperty(e => e.SignedUrl, true), cancellationToken);
            
            if (order.Chef.LogoUrl !=null && order.Chef.LogoThumbnailsUrl != null)
            {
                order.Chef.LogoUrl = _objectStorageService.GenerateSignedUrl(
                    Path.Combine(Directory.GetCurrentDirectory(), "wwwroot/kitchens/20240514-agweq/logo"),
                    Path.GetFileName(order.Chef.LogoUrl));
            
                order.Chef.LogoThumbnailsUrl = _objectStorageService.GenerateSignedUrl(
                    Path.Combine(Directory.GetCurrentDirectory(), "wwwroot/kitchens/20240514-agweq/logo/thumbnails"),
                    Path.GetFileName(order.Chef.LogoThumbnailsUrl));
                
            }
            
            foreach (var foodItemGroup in order.OrderFoodItems.GroupBy(k => k.FoodItemCurrentPosterUrl))
            {
                var foodItemCurrentPosterUrl = foodItemGroup.First().FoodItemCurrentPosterUrl;
                
                if (!string.IsNullOrEmpty(foodItemCurrentPosterUrl))
                {
                    var directory = Path.GetDirectoryName(foodItemCurrentPosterUrl);
                    var fileName = Path.GetFileName(foodItemCurrentPosterUrl);

                    var signedPosterUrl = _objectStorageService.GenerateSignedUrl(directory, fileName);
                    
                    foreach (var foodItem in foodItemGroup)
                    {
                        foodItem.FoodItemCurrentPosterUrl = signedPosterUrl;
                    }
                }
                
                var foodItemCurrentPosterThumbnailsUrl = foodItemGroup.First().FoodItemCurrentPosterThumbnailsUrl;
                
                if (!string.IsNullOrEmpty(foodItemCurrentPosterThumbnailsUrl))
                {
                    var thumbnailsDirectory = Path.GetDirectoryName(foodItemCurrentPosterThumbnailsUrl);
                    var thumbnailsFileName = Path.GetFileName(foodItemCurrentPosterThumbnailsUrl);
                    
                    var signedThumbnailsUrl = _objectStorageService.GenerateSignedUrl(thumbnailsDirectory, thumbnailsFileName);
                    
                    foreach (var foodItem in foodItemGroup)
                    {
                        foodItem.FoodItemCurrentPosterThumbnailsUrl = signedThumbnailsUrl;
                    }
                }
            }
        }

        return (data, totalCount);
    }

    public async Task<(List<KitchenTopPicksViewModel>, int)> GetKitchensPopularFoodsAsync(
        KitchenDashboardFilterDto kitchenDashboardFilterDto,
        Expression<Func<FoodItem, bool>>? queryFilter,
        Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>>? orderBy,
        PaginationFilter validFilter,
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        var baseQuery = _context.FoodItems.AsNoTracking()
            .Where(
                k => k.KitchenId == kitchenDashboardFilterDto.KitchenId &&
                     k.OrderFoodItems.Any(o => 
                         o.Order.CreatedAt.AddDays(kitchenDashboardFilterDto.DaysFilter) >= DateTime.UtcNow && o.Order.OrderStatus == OrderStatus.Delivered && o.Order.Total > 0 ));
        
        var query = queryFilter != null 
            ? baseQuery.Where(queryFilter)
            : baseQuery;

        if (orderBy != null)
            query = orderBy(query);
        
        var offset = DateTimeHelperTimeZoneHelper.GetUtcOffset(validFilter.TimeZone);

        var pagedQuery = query.Select(foodItem => new KitchenTopPicksViewModel
        {
            FoodItemId = foodItem.Id,
            Name = foodItem.Name,
            FoodItemSizeVariants = foodItem.SizeVariants.Select(sizeVariant => new FoodItemSizeVariantViewModel()
            {
                Id = sizeVariant.Id,
                Name = sizeVariant.Name,
                Description = sizeVariant.Description,
            }).ToList(),
            FoodItemSections = foodItem.FoodItemSections.Select(foodItemSection => new FoodItemSectionViewModel()
            {
                Id = foodItemSection.Id,
                Title = foodItemSection.Title,
                Options = foodItemSection.Options.Select(foodItemOption => new FoodItemSectionOptionDto()
                {
                    Id = foodItemOption.Id,
                    Name = foodItemOption.Name,
                    Price = foodItemOption.Price,
                }).ToList()
            }).ToList(),
            FoodItemCurrentPosterUrl = foodItem.FoodItemMedias!.Count(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) > 0 ? foodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1).FileUrl : null, 
            FoodItemCurrentPosterThumbnailsUrl = foodItem.FoodItemMedias!.Count(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) > 0 ? foodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1).ThumbnailsUrl : null,
            MediaType = foodItem.FoodItemMedias!.Count(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1) > 0 ? foodItem.FoodItemMedias!.FirstOrDefault(k => k.FoodItemMediaType == FoodItemMediaType.Poster && k.IsActive == true && k.MediaIndex == 1)!.MediaType.GetValueOrDefault() : null,
        });

        // Apply default ordering when no order by is provided
        if (orderBy == null)
            pagedQuery = pagedQuery.OrderBy(k=>k.Name);


        int totalCount = await pagedQuery.CountAsync(cancellationToken);

        if (validFilter.PageSize >= 0)
        {
            pagedQuery = pagedQuery
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
        }
        
        var data = await pagedQuery.ToListAsync(cancellationToken);

        foreach (var foodItem in data)
        {
            await _context.FoodItemMedias.Where(k => k.SignedUrl == false  && k.FoodPosterFileName != null && data.Select(f => f.FoodItemId).Contains(k.FoodItemId)).ExecuteUpdateAsync(m=>m.SetProperty(e => e.SignedUrl, true), cancellationToken);
            if (foodItem.FoodItemCurrentPosterUrl !=null && foodItem.FoodItemCurrentPosterThumbnailsUrl != null)
            {
                foodItem.FoodItemCurrentPosterUrl = _objectStorageService.GenerateSignedUrl(
                    Path.GetDirectoryName(foodItem.FoodItemCurrentPosterUrl)!,
                    Path.GetFileName(foodItem.FoodItemCurrentPosterUrl));
            
                foodItem.FoodItemCurrentPosterThumbnailsUrl = _objectStorageService.GenerateSignedUrl(
                    Path.GetDirectoryName(foodItem.FoodItemCurrentPosterThumbnailsUrl)!,
                    Path.GetFileName(foodItem.FoodItemCurrentPosterThumbnailsUrl));

            }
        }

        return (data, totalCount);
    }
#endif

    public async Task<Guid> GetUsersKitchenIdAsync(Guid userId, CancellationToken cancellationToken)
    {
        return await _context.Kitchens
            .Where(k => k.UserId == userId)
            .Select(k => k.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    
    public async Task<GetIdWithTimeZoneViewModel> GetUsersKitchenIdWithTimeZoneAsync(Guid userId, CancellationToken cancellationToken)
    {
        return await _context.Kitchens
            .Where(k => k.UserId == userId)
            .Select(k => new GetIdWithTimeZoneViewModel
            {
                Id = k.Id,
                TimeZone = k.User.TimeZone
            })
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    public async Task<bool> GetTimeRequestExistsAsync(Guid OrderId, CancellationToken cancellationToken)
    {
        var currentDateTime = DateTime.UtcNow;
        var query = _context.OrderTimeRequests
            .FromSqlRaw(
                "SELECT * FROM \"OrderTimeRequests\" WHERE \"OrderId\" = {0} AND \"Status\" = {1} AND \"CreatedAt\" + \"ExpiryTime\" >= {2}",
                OrderId, (int)Status.Pending, currentDateTime);
        return await query.AnyAsync(cancellationToken);
    }
    
    public async Task<OrderStatusViewModel> GetOrderStatusAsync(Guid OrderId, CancellationToken cancellationToken)
    {
        return await _context.Orders
            .AsNoTracking()
            .Include(o => o.Customer)
            .ThenInclude(o => o.User)
            .Where(o => o.Id == OrderId)
            .Select(o => new OrderStatusViewModel
            {
                InvoiceNo = o.InvoiceNo,
                status = o.Status,
                CustomerId = o.CustomerId,
                DeviceToken = o.Customer.DeviceToken,
                Send_Push = o.Customer.User.Send_Push,
            })
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    public async Task CreateOrderTimeRequestAsync(OrderTimeRequest orderTimeRequest, CancellationToken cancellationToken)
    {
        await _context.OrderTimeRequests.AddAsync(orderTimeRequest, cancellationToken);
    }
    
    public async Task<bool> CustomerExistsAsync(Guid CustomerId, CancellationToken cancellationToken)
    {
        return await _context.Customers.AnyAsync(k => k.UserId == CustomerId, cancellationToken);
    }
    
    public async Task<bool> CustomerChatExistsAsync(Guid KitchenId, Guid CustomerId, CancellationToken cancellationToken)
    {
        return await _context.KitchenCustomerChats.AnyAsync(k => k.KitchenId == KitchenId && k.CustomerId == CustomerId, cancellationToken);
    }
    
    public async Task<bool> CustomerChatForHistoryExistsAsync(Guid KitchenId, Guid ChatId, CancellationToken cancellationToken)
    {
        return await _context.KitchenCustomerChats.AnyAsync(k => k.Id == ChatId && k.KitchenId == KitchenId, cancellationToken);
    }
    
    public async Task<bool> CustomerChatIdsExistsAsync(Guid KitchenId, Guid[] chatIds, CancellationToken cancellationToken)
    {
        var count = await _context.KitchenCustomerChats.CountAsync(k => chatIds.Contains(k.Id) && k.KitchenId == KitchenId, cancellationToken);
        return count == chatIds.Length;
    }
    
    public async Task<bool> CustomerMessagesIdsExistsAsync(Guid[] MessagesIds, CancellationToken cancellationToken)
    {
        return await _context.KitchenCustomerChatHistories.CountAsync(k => MessagesIds.Contains(k.Id), cancellationToken) == MessagesIds.Distinct().Count();
    }
    
    public async Task<bool> RiderExistsAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        return await _context.Riders.AnyAsync(k => k.UserId == RiderId, cancellationToken);
    }
    
    public async Task<bool> RiderChatExistsAsync(Guid KitchenId, Guid RiderId, CancellationToken cancellationToken)
    {
        return await _context.KitchenRiderChats.AnyAsync(k => k.KitchenId == KitchenId && k.RiderId == RiderId, cancellationToken);
    }
    
    public async Task<bool> RiderChatForHistoryExistsAsync(Guid KitchenId, Guid ChatId, CancellationToken cancellationToken)
    {
        return await _context.KitchenRiderChats.AnyAsync(k => k.Id == ChatId && k.KitchenId == KitchenId, cancellationToken);
    }
    
    public async Task<bool> RiderChatIdsExistsAsync(Guid KitchenId, Guid[] chatIds, CancellationToken cancellationToken)
    {
        var count = await _context.KitchenRiderChats.CountAsync(k => chatIds.Contains(k.Id) && k.KitchenId == KitchenId, cancellationToken);
        return count == chatIds.Length;
    }
    
    public async Task<bool> RiderMessagesIdsExistsAsync(Guid[] MessagesIds, CancellationToken cancellationToken)
    {
      
        return await _context.KitchenRiderChatHistories.CountAsync(k => MessagesIds.Contains(k.Id), cancellationToken) == MessagesIds.Distinct().Count();
    }

    public async Task<AppKitchenNotification?> GetNotificationAsync(Guid notificationId,
        CancellationToken cancellationToken = default)
    {
        return await _context.AppKitchenNotifications.FirstOrDefaultAsync(n => n.Id == notificationId, cancellationToken);
    }

    public async Task<FoodItemSection?> GetFoodSectionAsync(Guid SectionId,
        CancellationToken cancellationToken = default)
    {
        return await _context.FoodItemSections.FirstOrDefaultAsync(n => n.Id == SectionId, cancellationToken);
    }

    public async Task<List<FoodItemSectionOption>> GetFoodSectionOptionsAsync(Guid SectionId,
        CancellationToken cancellationToken = default)
    {
        return await _context.FoodItemSectionOptions.Where(n => n.FoodItemSectionId == SectionId)
            .ToListAsync(cancellationToken);
    }
    
    
    public async Task<FoodItemSectionOption?> GetFoodSectionOptionAsync(Guid SectionOptionId,
        CancellationToken cancellationToken = default)
    {
        return await _context.FoodItemSectionOptions.FirstOrDefaultAsync(n => n.Id == SectionOptionId, cancellationToken);
    }

    public async Task<SizeVariant?> GetSizeVariantAsync(Guid SizeVariantId,
        CancellationToken cancellationToken = default)
    {
        return await _context.SizeVariants.FirstOrDefaultAsync(n => n.Id == SizeVariantId, cancellationToken);
    }

    public async Task<bool> HasSizeVariantOrderdAsync(Guid SizeVariantId,
        CancellationToken cancellationToken = default)
    {
        return await _context.OrderFoodItems.AnyAsync(n => n.SizeVariantId == SizeVariantId, cancellationToken);
    }
    
    public async Task<(SizeVariant?, int)> GetSizeVariantWithCountAsync(Guid SizeVariantId, CancellationToken cancellationToken = default)
    {
        var query = _context.SizeVariants
            .Where(n => n.Id == SizeVariantId);

        var count = await _context.SizeVariants.CountAsync(n => query.Any(s => s.FoodItemId == n.FoodItemId), cancellationToken);

        var sizeVariant = await query.FirstOrDefaultAsync(cancellationToken);

        return (sizeVariant, count);
    }

    public async Task<bool> HasSectionOptionsOrderdAsync(Guid SectionId,
        CancellationToken cancellationToken = default)
    {
        return await _context.FoodItemSectionOptions.AnyAsync(
            n => n.FoodItemSectionId == SectionId && _context.OrderFoodItemSectionOptions.Any(o => o.FoodItemSectionOptionId == n.Id), cancellationToken);
    }

    public async Task<bool> HasSectionOptionOrderdAsync(Guid SectionOptionId,
        CancellationToken cancellationToken = default)
    {
        return await _context.OrderFoodItemSectionOptions.AnyAsync(
            n => n.FoodItemSectionOptionId == SectionOptionId, cancellationToken);
    }
}
