using System.Dynamic;
using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    private readonly ApplicationDbContext _context;
    private readonly IObjectStorageService _objectStorageService;
    private readonly ITimeZoneHelper _timeZoneHelper;

    public CustomerRepository(ApplicationDbContext context, IObjectStorageService objectStorageService, ITimeZoneHelper timeZoneHelper) : base(context)
    {
        _context = context;
        _objectStorageService = objectStorageService;
        _timeZoneHelper = timeZoneHelper;
    }


#if OTHER_PROGRAM // stays out: another program's (reads Order.Status.Name; here Status is an enum); built from CustomerRepository.OrderGraph.cs
    public async Task<ExpandoObject> GetDateOrderGraphAsync(Guid customerId, GlobalEnums.TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default)
    {
        var endDate = DateTime.UtcNow;
        DateTime startDate;

        switch (timePeriodFilter)
        {
            case GlobalEnums.TimePeriodFilter.Day:
                startDate = endDate.AddDays(-7);
                break;
            case GlobalEnums.TimePeriodFilter.Month:
                startDate = endDate.AddMonths(-12);
                break;
            case GlobalEnums.TimePeriodFilter.Year:
                startDate = endDate.AddYears(-5);
                break;
            default:
                startDate = endDate.AddMonths(-12);
                break;
        }

        var completedOrders = await _context.Orders
                                   .Include(order => order.Status)
                                   .Where(order =>
                                            order.Status.Name == GlobalEnums.OrderStatus.Completed.ToString() &&
                                            order.CustomerId == customerId &&
                                            order.CreatedAt >= startDate)
                                   .ToListAsync(cancellationToken) ?? throw new InvalidOperationException("No Order Found");

        dynamic mergedObject = new ExpandoObject();
        switch (timePeriodFilter)
        {
            case GlobalEnums.TimePeriodFilter.Day:
            default:
                var groupedOrders = completedOrders
                    .GroupBy(order => new { order.CreatedAt.Date.Year, order.CreatedAt.Date.Month, order.CreatedAt.Date.Day })
                    .Select(group => new
                    {
                        Day = new DateTime(group.Key.Year, group.Key.Month, group.Key.Day),
                        TotalOrders = group.Count()
                    });


                var dailyOrders = Enumerable.Range(0, (endDate - startDate).Days + 1)
                    .Select(offset => startDate.Date.AddDays(offset))
                    .ToList();

                var formatedUpdatedDate = groupedOrders.Select(s => new { Day = s.Day.Date.ToString("dd-MM-yyyy"), TotalOrders = s.TotalOrders });
                var formatedDailyOrders = dailyOrders.Select(s => new { Day = s.Date.ToString("dd-MM-yyyy"), TotalOrders = 0 });

                var dailyMergedList = formatedUpdatedDate.Concat(formatedDailyOrders)
                                         .GroupBy(g => g.Day)
                                         .Select(g => new
                                         {
                                             Day = g.Key,
                                             TotalOrders = g.Sum(x => x.TotalOrders)
                                         })
                                         .ToList();
                mergedObject.Data = new List<dynamic>(dailyMergedList);
                break;

            case GlobalEnums.TimePeriodFilter.Month:
                var groupedMonthlyOrders = completedOrders
                    .GroupBy(order => new { order.CreatedAt.Date.Year, order.CreatedAt.Date.Month })
                    .Select(group => new
                    {
                        Month = new DateTime(group.Key.Year, group.Key.Month, 1),
                        TotalOrders = group.Count()
                    });


                var monthlyOrders = Enumerable.Range(0, 12)
                    .Select(offset => startDate.Date.AddMonths(offset))
                    .ToList();

                var formatedUpdatedMonthlyDate = groupedMonthlyOrders.Select(s => new { Month = s.Month.Date.ToString("MM-yyyy"), TotalOrders = s.TotalOrders });
                var formatedMonthlyOrders = monthlyOrders.Select(s => new { Month = s.Date.ToString("MM-yyyy"), TotalOrders = 0 });

                var monthlyMergedObject = formatedUpdatedMonthlyDate.Concat(formatedMonthlyOrders)
                    .GroupBy(g => g.Month)
                    .Select(g => new
                    {
                        Month = g.Key,
                        TotalOrders = g.Sum(x => x.TotalOrders)
                    })
                    .ToList();

                mergedObject.Data = new List<dynamic>(monthlyMergedObject);
                break;

            case GlobalEnums.TimePeriodFilter.Year:
                var groupedYearlyOrders = completedOrders
                    .GroupBy(order => new { order.CreatedAt.Date.Year })
                    .Select(group => new
                    {
                        Year = new DateTime(group.Key.Year, 1, 1),
                        TotalOrders = group.Count()
                    });

                var yearlyOrders = Enumerable.Range(0, 5)
                    .Select(offset => startDate.Date.AddYears(offset))
                    .ToList();

                var formatedUpdatedYearlyDate = groupedYearlyOrders.Select(s => new { Year = s.Year.Date.ToString("yyyy"), TotalOrders = s.TotalOrders });
                var formatedYearlyOrders = yearlyOrders.Select(s => new { Year = s.Date.ToString("yyyy"), TotalOrders = 0 });

                var yearlyMergedObject = formatedUpdatedYearlyDate.Concat(formatedYearlyOrders)
                    .GroupBy(g => g.Year)
                    .Select(g => new
                    {
                        Year = g.Key,
                        TotalOrders = g.Sum(x => x.TotalOrders)
                    })
                    .ToList();

                mergedObject.Data = new List<dynamic>(yearlyMergedObject);
                break;
        }

        return mergedObject;
    }
#endif
#if OTHER_PROGRAM // stays out: another program's (Order.Source, OrderItems, OrderStatusHistories, FoodItem.Kitchen)
    public async Task<(List<CustomerOrderViewModel> Data, int RecordsFiltered)> GetCustomerOrdersAsync_previous(
    Expression<Func<Order, bool>> queryFilter,
    Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
    PaginationFilter validFilter,
    bool asNoTracking = true,
    CancellationToken cancellationToken = default)
    {
        var queryList = _context.Orders
            .AsNoTracking()
            .Include(o => o.Source)
            .Include(o => o.Status)
            .Include(o => o.Customer)
            .Include(o => o.OrderItems)
                .ThenInclude(oi => oi.FoodItem)
                .ThenInclude(fi => fi.Images)
            .Include(o => o.OrderItems)
                .ThenInclude(oi => oi.FoodItem)
                .ThenInclude(fi => fi.Kitchen)
            .Include(o => o.OrderStatusHistories)
                .ThenInclude(osh => osh.OrderStatus)
             .Include(o => o.OrderStatusHistories)
                .ThenInclude(osh => osh.Rider)
                .ThenInclude(osh => osh.User)
             .Include(o => o.OrderStatusHistories)
                .ThenInclude(osh => osh.Customer)
            .Where(queryFilter).ToList();

        var _orderList = orderBy(queryList.AsQueryable()).AsQueryable();

        var orderCount = _orderList.Count();

        var orderList = _orderList
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .ToList();

        var orderViewModels = orderList.Select(order => new CustomerOrderViewModel
        {
            OrderId = order.Id,
            OrderStatus = order.Status.Name != GlobalEnums.OrderStatus.Dispatched.ToString() ? order.Status.Name :
                            order.OrderType == GlobalEnums.FoodOrderType.Pickup.ToString() ? order.Status.Name : "FoodAtDoor",
            CreatedAt = _timeZoneHelper.ConvertToUserTimeZone(order.CreatedAt),
            KitchenCity = order.OrderItems.FirstOrDefault(s => s.FoodItem.Kitchen != null)?.FoodItem.Kitchen?.City ?? "",
            Source = new SourceViewModel
            {
                Id = order.Source.Id,
                Name = order.Source.Name
            },
            Customer = new CustomerViewModel
            {
                Customer = new UserViewModel
                {
                    Id = order.Customer.User.Id,
                    Name = order.Customer.User.Name,
                    PhoneNumber = order.Customer.User.PhoneNumber,
                    ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.UserImages.ToString(), storedObject: order.Customer.User.ImageUrl)
                }
            },
            OrderItems = order.OrderItems.Select(item => new OrderItemViewModel
            {
                Id = item.Id,
                OrderId = item.OrderId,
                FoodItem = new FoodItemViewModel
                {
                    Id = item.FoodItemId,
                    Name = item.FoodItem.Name,
                    Description = item.FoodItem.Description,
                    Price = item.FoodItem.Price,
                    Images = item.FoodItem.Images.Where(s => s.ImageNumber == 1).Select(image => new FoodItemImageViewModel
                    {
                        Id = image.Id,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: image.ImageUrl),
                    }).FirstOrDefault(),
                    Kitchen = item.FoodItem.Kitchen is not null ? new KitchenViewModel
                    {
                        Id = item.FoodItem.Kitchen.Id,
                        KitchenName = item.FoodItem.Kitchen.KitchenName,
                        ImageUrl = item.FoodItem.Kitchen.LogoUrl is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.KitchenLogos.ToString(), storedObject: item.FoodItem.Kitchen.LogoUrl) : item.FoodItem.Kitchen.LogoUrl
                    } : new KitchenViewModel() { }
                },
                FoodItemVariation = item.FoodItemVariationId is not null && item.FoodItemVariationOption is not null && item.FoodItemVariationValue is not null ? new FoodItemVariationViewModel
                {
                    FoodItemVariation = item.FoodItemVariationOption.Name + " " + item.FoodItemVariationValue.Value + "(" + item.FoodItemVariationValue.Measurement + ")",
                    ExtraPrice = (item.UnitPrice + (item.FoodItemVariationValue is not null ? item.FoodItemVariationValue.AdditionalPrice : 0)) - item.FoodItem.Price,
                } : null,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                TotalPrice = item.TotalPrice,
            }).ToList(),
            OrderStatusHistory = order.OrderStatusHistories.Select(s => new OrderStatusHistoryViewModel
            {
                StatusId = s.OrderStatusId,
                StatusName = s.OrderStatus.Name,
                DateStatus = _timeZoneHelper.ConvertToUserTimeZone(s.EventTime),
                Rider = s.Rider is not null ? new OrderStatusHistoryViewModel.RiderViewModel
                {
                    RiderName = s.Rider.User.Name,
                    RiderPhone = s.Rider.User.PhoneNumber
                } : null,
                Customer = s.Customer is not null ? new OrderStatusHistoryViewModel.CustomerViewModel
                {
                    CustomerName = s.Customer.User.Name,
                    CustomerPhone = s.Customer.User.PhoneNumber
                } : null,
                Comment = s.Comment,
            }).ToList(),
        }).ToList();

        return await Task.FromResult((orderViewModels, orderCount));
    }
#endif


#if OTHER_PROGRAM // stays out: another program's (Order.Source, OrderItems, OrderStatusHistories); built from CustomerRepository.Orders.cs
    public async Task<(List<CustomerOrderViewModel> Data, int RecordsFiltered)> GetCustomerOrdersAsync(
    Expression<Func<Order, bool>> queryFilter,
    Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
    PaginationFilter validFilter,
    bool asNoTracking = true,
    CancellationToken cancellationToken = default)
    {
        var queryList = await orderBy(_context.Orders
            .AsNoTracking()
            .Where(queryFilter))
            .Select(order => new
            {
                order.Id,
                order.Status.Name,
                order.OrderType,
                order.CreatedAt,
                KitchenCity = order.OrderItems
                    .Where(s => s.FoodItem.Kitchen != null)
                    .Select(s => s.FoodItem.Kitchen.City)
                    .FirstOrDefault() ?? "",
                Source = new { order.Source.Id, order.Source.Name },
                Customer = new
                {
                    Id = order.Customer.User.Id,
                    order.Customer.User.Name,
                    order.Customer.User.PhoneNumber,
                    order.Customer.User.ImageUrl
                },
                OrderItems = order.OrderItems.Select(item => new
                {
                    item.Id,
                    item.OrderId,
                    item.FoodItemId,
                    item.FoodItem.Name,
                    item.FoodItem.Description,
                    item.FoodItem.Price,
                    Images = item.FoodItem.Images.Where(img => img.ImageNumber == 1).Select(img => img.ImageUrl).FirstOrDefault(),
                    KitchenImage = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.LogoUrl : null,
                    KitchenId = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.Id : Guid.Empty,
                    KitchenName = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.KitchenName : null,
                    FoodItemVariation = item.FoodItemVariationId != null ? new
                    {
                        FoodItemVariation = item.FoodItemVariationOption.Name + " " + item.FoodItemVariationValue.Value + "(" + item.FoodItemVariationValue.Measurement + ")",
                        ExtraPrice = (item.UnitPrice + (item.FoodItemVariationValue.AdditionalPrice)) - item.FoodItem.Price
                    } : null,
                    item.Quantity,
                    item.UnitPrice,
                    item.TotalPrice
                }),
                OrderStatusHistory = order.OrderStatusHistories.Select(s => new
                {
                    s.OrderStatusId,
                    s.OrderStatus.Name,
                    s.EventTime,
                    Rider = s.Rider != null ? new { RiderName = s.Rider.User.Name, RiderPhone = s.Rider.User.PhoneNumber } : null,
                    Customer = s.Customer != null ? new { CustomerName = s.Customer.User.Name, CustomerPhone = s.Customer.User.PhoneNumber } : null,
                    s.Comment
                })
            })
            .ToListAsync();
        var _orderList = queryList.AsQueryable();

        var orderCount = _orderList.Count();

        var orderList = _orderList
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .ToList();

        var orderViewModels = orderList.Select(order => new CustomerOrderViewModel
        {
            OrderId = order.Id,
            OrderStatus = order.Name != GlobalEnums.OrderStatus.Dispatched.ToString() ? order.Name :
                            order.OrderType == GlobalEnums.FoodOrderType.Pickup.ToString() ? order.Name : GlobalEnums.FoodOrderType.FoodAtDoor.ToString(),
            CreatedAt = _timeZoneHelper.ConvertToUserTimeZone(order.CreatedAt),
            KitchenCity = order.KitchenCity,
            Source = new SourceViewModel
            {
                Id = order.Source.Id,
                Name = order.Source.Name
            },
            Customer = new CustomerViewModel
            {
                Customer = new UserViewModel
                {
                    Id = order.Customer.Id,
                    Name = order.Customer.Name,
                    PhoneNumber = order.Customer.PhoneNumber,
                    ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.UserImages.ToString(), storedObject: order.Customer.ImageUrl)
                }
            },
            OrderItems = order.OrderItems.Select(item => new OrderItemViewModel
            {
                Id = item.Id,
                OrderId = item.OrderId,
                FoodItem = new FoodItemViewModel
                {
                    Id = item.FoodItemId,
                    Name = item.Name,
                    Description = item.Description,
                    Price = item.Price,
                    Images = new FoodItemImageViewModel
                    {
                        Id = item.FoodItemId,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: item.Images)
                    },
                    Kitchen = new KitchenViewModel
                    {
                        Id = item.KitchenId,
                        KitchenName = item.KitchenName,
                        ImageUrl = item.KitchenImage is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.KitchenLogos.ToString(), storedObject: item.KitchenImage) : item.KitchenImage
                    },
                },
                FoodItemVariation = item.FoodItemVariation is not null ? new FoodItemVariationViewModel
                {
                    FoodItemVariation = item.FoodItemVariation.FoodItemVariation,
                    ExtraPrice = item.FoodItemVariation.ExtraPrice,
                } : null,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                TotalPrice = item.TotalPrice,
            }).ToList(),
            OrderStatusHistory = order.OrderStatusHistory.Select(s => new OrderStatusHistoryViewModel
            {
                StatusId = s.OrderStatusId,
                StatusName = s.Name,
                DateStatus = _timeZoneHelper.ConvertToUserTimeZone(s.EventTime),
                Rider = s.Rider is not null ? new OrderStatusHistoryViewModel.RiderViewModel
                {
                    RiderName = s.Rider.RiderName,
                    RiderPhone = s.Rider.RiderPhone
                } : null,
                Customer = s.Customer is not null ? new OrderStatusHistoryViewModel.CustomerViewModel
                {
                    CustomerName = s.Customer.CustomerName,
                    CustomerPhone = s.Customer.CustomerPhone
                } : null,
                Comment = s.Comment,
            }).ToList(),
        }).ToList();

        return await Task.FromResult((orderViewModels, orderCount));
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (Order.Source, OrderItems, OrderStatusHistories); built from CustomerRepository.CompletedCancelledOrders.cs
    public async Task<(List<CustomerOrderKitchenViewModel> Data, int RecordsFiltered)> GetCustomerCompletedCancelledOrdersAsync(
        Expression<Func<Order, bool>> queryFilter,
        Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy,
        PaginationFilter validFilter,
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        var queryList = await orderBy(_context.Orders
            .AsNoTracking()
            .Where(queryFilter))
            .Select(order => new
            {
                order.Id,
                order.Status.Name,
                order.OrderType,
                order.CreatedAt,
                CompletedAt = order.OrderStatusHistories.Where(s => s.OrderStatus.Name == GlobalEnums.OrderStatus.Completed.ToString()).Select(s => (DateTime?)s.EventTime).FirstOrDefault(),
                CancelledAt = order.OrderStatusHistories.Where(s => s.OrderStatus.Name == GlobalEnums.OrderStatus.Cancelled.ToString()).Select(s => (DateTime?)s.EventTime).FirstOrDefault(),
                Source = new { order.Source.Id, order.Source.Name },
                Customer = new
                {
                    Id = order.Customer.User.Id,
                    order.Customer.User.Name,
                    order.Customer.User.PhoneNumber,
                    order.Customer.User.ImageUrl
                },
                OrderItems = order.OrderItems.Select(item => new
                {
                    item.Id,
                    item.OrderId,
                    item.FoodItemId,
                    item.FoodItem.Name,
                    item.FoodItem.Description,
                    item.FoodItem.Price,
                    Images = item.FoodItem.Images.Where(img => img.ImageNumber == 1).Select(img => img.ImageUrl).FirstOrDefault(),
                    EarnBack = item.FoodItem.Images.Where(img => img.ImageNumber == 1).Select(img => img.ImageUrl).FirstOrDefault(),
                    KitchenImage = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.LogoUrl : null,
                    KitchenId = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.Id : Guid.Empty,
                    KitchenName = item.FoodItem.Kitchen != null ? item.FoodItem.Kitchen.KitchenName : null,
                    FoodItemVariation = item.FoodItemVariationId != null ? new
                    {
                        FoodItemVariation = item.FoodItemVariationOption.Name + " " + item.FoodItemVariationValue.Value + "(" + item.FoodItemVariationValue.Measurement + ")",
                    } : null,
                    item.Quantity,
                    item.UnitPrice,
                    item.TotalPrice
                }),
                OrderStatusHistory = order.OrderStatusHistories.Where(s => s.OrderStatus.Name != GlobalEnums.OrderStatus.Assigned.ToString()).Select(s => new
                {
                    s.OrderStatusId,
                    s.OrderStatus.Name,
                    s.EventTime,
                    Rider = s.Rider != null ? new { RiderName = s.Rider.User.Name, RiderPhone = s.Rider.User.PhoneNumber } : null,
                    Customer = s.Customer != null ? new { CustomerName = s.Customer.User.Name, CustomerPhone = s.Customer.User.PhoneNumber } : null,
                    s.Comment
                })
            })
            .ToListAsync();

        var _orderList = queryList.AsQueryable();
        var orderCount = _orderList.Count();

        var orderList = _orderList
                                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                                .Take(validFilter.PageSize)
                                .ToList();

        var orderViewModels = orderList.Select(order => new CustomerOrderKitchenViewModel
        {
            OrderId = order.Id,
            OrderStatus = order.Name != GlobalEnums.OrderStatus.Dispatched.ToString() ? order.Name :
                            order.OrderType == GlobalEnums.FoodOrderType.Pickup.ToString() ? order.Name : GlobalEnums.FoodOrderType.FoodAtDoor.ToString(),
            CreatedAt = _timeZoneHelper.ConvertToUserTimeZone(order.CreatedAt),
            CompletedAt = order.CompletedAt != null ? _timeZoneHelper.ConvertToUserTimeZone((DateTime)order.CompletedAt) : order.CompletedAt,
            CancelledAt = order.CancelledAt != null ? _timeZoneHelper.ConvertToUserTimeZone((DateTime)order.CancelledAt) : order.CancelledAt,
            Source = new SourceViewModel
            {
                Id = order.Source.Id,
                Name = order.Source.Name
            },
            Customer = new CustomerViewModel
            {
                Customer = new UserViewModel
                {
                    Id = order.Customer.Id,
                    Name = order.Customer.Name,
                    PhoneNumber = order.Customer.PhoneNumber,
                    ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.UserImages.ToString(), storedObject: order.Customer.ImageUrl)
                }
            },
            OrderItems = order.OrderItems.Select(item => new OrderItemViewModel
            {
                Id = item.Id,
                OrderId = item.OrderId,
                FoodItem = new FoodItemViewModel
                {
                    Id = item.FoodItemId,
                    Name = item.Name,
                    Description = item.Description,
                    Price = item.Price,
                    Images = new FoodItemImageViewModel
                    {
                        Id = item.FoodItemId,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: item.Images)
                    },
                    Kitchen = new KitchenViewModel
                    {
                        Id = item.KitchenId,
                        KitchenName = item.KitchenName,
                        ImageUrl = item.KitchenImage is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.KitchenLogos.ToString(), storedObject: item.KitchenImage) : item.KitchenImage
                    },
                },
                FoodItemVariation = item.FoodItemVariation is not null ? new FoodItemVariationViewModel
                {
                    FoodItemVariation = item.FoodItemVariation.FoodItemVariation,
                    ExtraPrice = 0,
                } : null,
                Quantity = 0,
                UnitPrice = item.UnitPrice,
                TotalPrice = item.TotalPrice,
            }).ToList(),
            OrderStatusHistory = order.OrderStatusHistory.Select(s => new OrderStatusHistoryViewModel
            {
                StatusId = s.OrderStatusId,
                StatusName = s.Name,
                DateStatus = _timeZoneHelper.ConvertToUserTimeZone(s.EventTime),
                Rider = s.Rider is not null ? new OrderStatusHistoryViewModel.RiderViewModel
                {
                    RiderName = s.Rider.RiderName,
                    RiderPhone = s.Rider.RiderPhone
                } : null,
                Customer = s.Customer is not null ? new OrderStatusHistoryViewModel.CustomerViewModel
                {
                    CustomerName = s.Customer.CustomerName,
                    CustomerPhone = s.Customer.CustomerPhone
                } : null,
                Comment = s.Comment,
            }).ToList(),
        }).ToList();

        return await Task.FromResult((orderViewModels, orderCount));
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (Kitchen.KitchenName, LogoUrl, Timings, FoodItems); built from CustomerRepository.TopKitchens.cs
    public async Task<(List<KitchenWithOrderCountDto> Data, int RecordsFiltered)> GetTopKitchensAsync(
         PublicCustomerDto publicCustomerDto,
         Expression<Func<Kitchen, bool>> queryFilter,
         Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderBy,
         PaginationFilter validFilter,
         bool asNoTracking = true,
         CancellationToken cancellationToken = default)
    {
        var kitchens = await _context.Kitchens
                                    .Where(queryFilter)
                                    .Select(k => new
                                    {
                                        k.Id,
                                        k.KitchenName,
                                        k.LogoUrl,
                                        k.Address,
                                        k.LongitudeLatitude,
                                        OrderCount = k.Orders.Count,
                                        Coordinates = k.LongitudeLatitude,
                                        IsFavorite = publicCustomerDto.UserId == Guid.Empty
                                            ? false
                                            : k.FavouriteKitchens.Any(f => f.Customer.UserId == publicCustomerDto.UserId),
                                        KitchenTimings = k.Timings.Select(s => new
                                        {
                                            s.Id,
                                            s.KitchenId,
                                            s.CreatedAt,
                                            s.Day,
                                            s.ClosingTime,
                                            s.OpeningTime,
                                        }),
                                        KitchenFoods = k.FoodItems.Select(s => new
                                        {
                                            s.Id,
                                            s.Name,
                                            s.Description,
                                            s.Price,
                                            Images = s.Images.Select(img => new { img.ImageUrl }).FirstOrDefault()
                                        })
                                    })
                                    .OrderByDescending(s => s.OrderCount)
                                    .ThenByDescending(s => s.IsFavorite)
                                    .ToListAsync();


        var kitchenViewModels = kitchens.Select(kitchen => new KitchenWithOrderCountDto
        {
            Kitchen = new KitchenViewModel
            {
                Id = kitchen.Id,
                KitchenName = kitchen.KitchenName,
                Address = kitchen.Address,
                ImageUrl = kitchen.LogoUrl is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.KitchenLogos.ToString(), storedObject: kitchen.LogoUrl) : kitchen.LogoUrl,
                IsFavorite = kitchen.IsFavorite,
                Coordinates = kitchen.Coordinates,
                Timings = kitchen.KitchenTimings.Select(t => new KitchenTimingViewModel
                {
                    Id = t.Id,
                    KitchenId = t.KitchenId,
                    CreatedAt = t.CreatedAt,
                    Day = t.Day,
                    ClosingTime = t.ClosingTime,
                    OpeningTime = t.OpeningTime,
                }).ToList(),
                KitchenFoods = kitchen.KitchenFoods.Select(f => new KitchenFoodViewModel
                {
                    Id = f.Id,
                    Name = f.Name,
                    Description = f.Description,
                    Price = f.Price,
                    ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: f.Images.ImageUrl)
                }).Take(3).ToList()
            },
            OrderCount = kitchen.OrderCount
        }).ToList();

        return await Task.FromResult((kitchenViewModels, kitchenViewModels.Count()));
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (Kitchen.KitchenName, LogoUrl, Timings, FoodItems); built from CustomerRepository.KitchenDetails.cs
    public async Task<CustomerKitchenViewModel> GetKitchenDetailsAsync(Guid UserId, PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto, CancellationToken cancellationToken)
    {
        var infoOnly = false;
        var kitchen = await _context.Kitchens
            .Where(s => s.Id == publicCustomerKitchenVisitDto.KitchenId && publicCustomerKitchenVisitDto.UserId == Guid.Empty
                ? s.Timings.Any(s => s.OpeningTime <= publicCustomerKitchenVisitDto.customerTime && s.ClosingTime >= publicCustomerKitchenVisitDto.customerTime)
                : s.Id == publicCustomerKitchenVisitDto.KitchenId)
            .Select(k => new
            {
                k.Id,
                k.KitchenName,
                k.LogoUrl,
                k.Address,
                k.LongitudeLatitude,
                OrderCount = k.Orders.Count,
                Coordinates = k.LongitudeLatitude,
                IsFavorite = UserId == Guid.Empty
                            ? false
                            : k.FavouriteKitchens.Any(f => f.Customer.UserId == UserId),
                KitchenFoods = k.FoodItems.Select(s => new
                {
                    s.Id,
                    s.Name,
                    s.Description,
                    s.Price,
                    ImageUrl = s.Images.Where(s => s.ImageNumber == 1).Select(s => new { s.ImageUrl }).FirstOrDefault()
                })
            })
            .OrderByDescending(s => s.OrderCount)
            .ToListAsync();

        if (kitchen == null || !kitchen.Any())
        {
            return null;
        }

        var kitchenViewModels = new CustomerKitchenViewModel
        {
            Kitchen = new KitchenViewModel
            {
                Id = kitchen.FirstOrDefault().Id,
                KitchenName = kitchen.FirstOrDefault().KitchenName,
                Address = kitchen.FirstOrDefault().Address,
                ImageUrl = kitchen.FirstOrDefault().LogoUrl is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.KitchenLogos.ToString(), storedObject: kitchen.FirstOrDefault().LogoUrl) : kitchen.FirstOrDefault().LogoUrl,
                IsFavorite = kitchen.FirstOrDefault().IsFavorite,
                Coordinates = kitchen.FirstOrDefault().Coordinates,
                InfoOnly = infoOnly,
                KitchenFoods = kitchen.FirstOrDefault().KitchenFoods.Select(f => new KitchenFoodViewModel
                {
                    Id = f.Id,
                    Name = f.Name,
                    Description = f.Description,
                    Price = f.Price,
                    ImageUrl = f.ImageUrl is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: f.ImageUrl.ImageUrl) : null,
                }).ToList()
            },
        };

        return await Task.FromResult(kitchenViewModels);
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (FoodItem.OrderItems, Images, Discounts, Price); built from CustomerRepository.TopFoods.cs
    public async Task<(List<PopularFoodsViewModel> Data, int RecordsFiltered)> GetTopFoodsAsync(
         Guid? CustomerId,
         Expression<Func<FoodItem, bool>> queryFilter,
         Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy,
         PaginationFilter validFilter,
         bool asNoTracking = true,
         CancellationToken cancellationToken = default)
    {
        var foods = await _context.FoodItems
                                    .Where(queryFilter)
                                    .OrderByDescending(s => s.OrderItems.Count)
                                    .Select(k => new
                                    {
                                        k.Id,
                                        k.Name,
                                        k.OrderItems.Count,
                                        KitchenId = k.KitchenId,
                                        IsFavorite = CustomerId == Guid.Empty
                                            ? false
                                            : k.FavouriteFoods.Any(f => f.Customer.UserId == CustomerId),
                                        FoodDetails = new
                                        {
                                            k.Id,
                                            k.Name,
                                            k.Description,
                                            k.Measurement,
                                            k.Price,
                                            k.DisplayOrder,
                                            k.IsMinQuantity,
                                            k.UpdateBy,
                                            k.UpdatedAt,
                                            k.CreatedBy,
                                            k.CreatedAt,
                                            k.AvailableStocks,
                                            k.FoodStatusId,
                                            k.EarnPoints,
                                            k.IsOrderClosed,
                                            k.KitchenId,
                                        },
                                        Images = k.Images.Select(img => new
                                        {
                                            img.Id,
                                            img.ImageUrl
                                        }).FirstOrDefault(),
                                        Discounts = k.Discounts.Select(d => new
                                        {
                                            d.Id,
                                            d.FoodItemId,
                                            d.Amount,
                                            d.Description,
                                            d.Title,
                                            d.DiscountStatusType,
                                            d.DiscountType,
                                            d.ValidFrom,
                                            d.Validto,
                                        })
                                    })
                                    .ToListAsync();


        var foodViewModels = foods.Select(food => new PopularFoodsViewModel
        {
            FoodItem = new FoodItemPopularViewModel
            {
                Id = food.Id,
                Name = food.Name,
                IsFavorite = food.IsFavorite,
                FoodDetails = new FoodItemViewModel
                {
                    Id = food.FoodDetails.Id,
                    Name = food.FoodDetails.Name,
                    Description = food.FoodDetails.Description,
                    Measurement = food.FoodDetails.Measurement,
                    Price = food.FoodDetails.Price,
                    DisplayOrder = food.FoodDetails.DisplayOrder,
                    IsMinQuantity = food.FoodDetails.IsMinQuantity,
                    UpdateBy = food.FoodDetails.UpdateBy,
                    UpdatedAt = food.FoodDetails.UpdatedAt,
                    CreatedBy = food.FoodDetails.CreatedBy,
                    CreatedAt = food.FoodDetails.CreatedAt,
                    AvailableStocks = food.FoodDetails.AvailableStocks,
                    FoodStatusId = food.FoodDetails.FoodStatusId,
                    EarnPoints = food.FoodDetails.EarnPoints,
                    IsOrderClosed = food.FoodDetails.IsOrderClosed,
                    KitchenId = food.FoodDetails.KitchenId,
                    Images = new FoodItemImageViewModel()
                    {
                        Id = food.Images.Id,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: food.Images.ImageUrl),
                    },
                    Discount = food.Discounts.Select(d => new DiscountFoodViewModel
                    {
                        Id = d.Id,
                        FoodItemId = d.FoodItemId,
                        Amount = d.Amount,
                        Description = d.Description,
                        Title = d.Title,
                        DiscountStatusType = d.DiscountStatusType,
                        DiscountType = d.DiscountType,
                        ValidFrom = d.ValidFrom,
                        Validto = d.Validto
                    }).ToList(),
                },
            },
            OrderCount = food.Count,
        }).ToList();

        return await Task.FromResult((foodViewModels, foodViewModels.Count()));
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (FoodItem.OrderItems, Images, Discounts, Price); built from CustomerRepository.FreeDeliveryFoods.cs
    public async Task<(List<FreeDeliveryFoodsViewModel> Data, int RecordsFiltered)> GetFreeDeliveryFoodsAsync(
        Guid? CustomerId,
        Expression<Func<FoodItem, bool>> queryFilter,
        Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>> orderBy,
        PaginationFilter validFilter,
        bool asNoTracking = true,
        CancellationToken cancellationToken = default)
    {
        var foods = await _context.FoodItems
                                    .Where(queryFilter)
                                    .Select(k => new
                                    {
                                        k.Id,
                                        hasFreeDelivery = k.Discounts.Any(s => s.DiscountType == GlobalEnums.DiscountType.FreeDelivery.ToString() &&
                        s.DiscountFoodItems.Any(d => d.FoodItemId == k.Id)),
                                        k.OrderItems.Count,
                                        KitchenId = k.KitchenId,
                                        IsFavorite = CustomerId == Guid.Empty
                                            ? false
                                            : k.FavouriteFoods.Any(f => f.Customer.UserId == CustomerId),
                                        FoodDetails = new
                                        {
                                            k.Id,
                                            k.Name,
                                            k.Description,
                                            k.Measurement,
                                            k.Price,
                                            k.DisplayOrder,
                                            k.IsMinQuantity,
                                            k.UpdateBy,
                                            k.UpdatedAt,
                                            k.CreatedBy,
                                            k.CreatedAt,
                                            k.AvailableStocks,
                                            k.FoodStatusId,
                                            k.EarnPoints,
                                            k.IsOrderClosed,
                                            k.KitchenId,
                                        },
                                        Images = k.Images.Select(img => new
                                        {
                                            img.Id,
                                            img.ImageUrl
                                        }).FirstOrDefault(),
                                        Discounts = k.Discounts.Select(d => new
                                        {
                                            d.Id,
                                            d.FoodItemId,
                                            d.Amount,
                                            d.Description,
                                            d.Title,
                                            d.DiscountStatusType,
                                            d.DiscountType,
                                            d.ValidFrom,
                                            d.Validto,
                                        })
                                    })
                                    .Where(k => k.hasFreeDelivery)
                                    .OrderByDescending(s => s.Count)
                                    .ToListAsync();


        var foodViewModels = foods.Select(food => new FreeDeliveryFoodsViewModel
        {
            FoodItem = new FoodItemPopularViewModel
            {
                Id = food.Id,
                IsFavorite = food.IsFavorite,
                FoodDetails = new FoodItemViewModel
                {
                    Id = food.FoodDetails.Id,
                    Name = food.FoodDetails.Name,
                    Description = food.FoodDetails.Description,
                    Measurement = food.FoodDetails.Measurement,
                    Price = food.FoodDetails.Price,
                    DisplayOrder = food.FoodDetails.DisplayOrder,
                    IsMinQuantity = food.FoodDetails.IsMinQuantity,
                    UpdateBy = food.FoodDetails.UpdateBy,
                    UpdatedAt = food.FoodDetails.UpdatedAt,
                    CreatedBy = food.FoodDetails.CreatedBy,
                    CreatedAt = food.FoodDetails.CreatedAt,
                    AvailableStocks = food.FoodDetails.AvailableStocks,
                    FoodStatusId = food.FoodDetails.FoodStatusId,
                    EarnPoints = food.FoodDetails.EarnPoints,
                    IsOrderClosed = food.FoodDetails.IsOrderClosed,
                    KitchenId = food.FoodDetails.KitchenId,
                    Images = new FoodItemImageViewModel()
                    {
                        Id = food.Images.Id,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: food.Images.ImageUrl),
                    },
                    Discount = food.Discounts.Select(d => new DiscountFoodViewModel
                    {
                        Id = d.Id,
                        FoodItemId = d.FoodItemId,
                        Amount = d.Amount,
                        Description = d.Description,
                        Title = d.Title,
                        DiscountStatusType = d.DiscountStatusType,
                        DiscountType = d.DiscountType,
                        ValidFrom = d.ValidFrom,
                        Validto = d.Validto
                    }).ToList(),
                },
            },
        }).ToList();

        return await Task.FromResult((foodViewModels, foodViewModels.Count()));
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (FoodItem.OrderItems, Images, Discounts, Price); built from CustomerRepository.TopPicks.cs
    public async Task<(List<PopularFoodsViewModel> Data, int RecordsFiltered)> GetTopPicksFoodsBySearchAsync(
        Guid? CustomerId,
        PaginationFilter validFilter,
        CancellationToken cancellationToken)
    {
        var queryList = (await _context.FoodItems
                               .OrderByDescending(s => s.OrderItems.Count)
                                    .Select(k => new
                                    {
                                        k.Id,
                                        k.Name,
                                        k.OrderItems.Count,
                                        KitchenId = k.KitchenId,
                                        IsFavorite = CustomerId == Guid.Empty
                                            ? false
                                            : k.FavouriteFoods.Any(f => f.Customer.UserId == CustomerId),
                                        FoodDetails = new
                                        {
                                            k.Id,
                                            k.Name,
                                            k.Description,
                                            k.Measurement,
                                            k.Price,
                                            k.DisplayOrder,
                                            k.IsMinQuantity,
                                            k.UpdateBy,
                                            k.UpdatedAt,
                                            k.CreatedBy,
                                            k.CreatedAt,
                                            k.AvailableStocks,
                                            k.FoodStatusId,
                                            k.EarnPoints,
                                            k.IsOrderClosed,
                                            k.KitchenId,
                                        },
                                        Images = k.Images.Select(img => new
                                        {
                                            img.Id,
                                            img.ImageUrl
                                        }).FirstOrDefault(),
                                        Discounts = k.Discounts.Where(d => d.ValidFrom <= DateTime.Now && d.Validto >= DateTime.Now).Select(d => new
                                        {
                                            d.Id,
                                            d.FoodItemId,
                                            d.Amount,
                                            d.Description,
                                            d.Title,
                                            d.DiscountStatusType,
                                            d.DiscountType,
                                            d.ValidFrom,
                                            d.Validto,
                                        })
                                    })
            .ToListAsync());

        var foodViewModels = queryList.Select(food => new PopularFoodsViewModel
        {
            FoodItem = new FoodItemPopularViewModel
            {
                Id = food.Id,
                Name = food.Name,
                IsFavorite = food.IsFavorite,
                FoodDetails = new FoodItemViewModel
                {
                    Id = food.FoodDetails.Id,
                    Name = food.FoodDetails.Name,
                    Description = food.FoodDetails.Description,
                    Measurement = food.FoodDetails.Measurement,
                    Price = food.FoodDetails.Price,
                    DisplayOrder = food.FoodDetails.DisplayOrder,
                    IsMinQuantity = food.FoodDetails.IsMinQuantity,
                    UpdateBy = food.FoodDetails.UpdateBy,
                    UpdatedAt = food.FoodDetails.UpdatedAt,
                    CreatedBy = food.FoodDetails.CreatedBy,
                    CreatedAt = food.FoodDetails.CreatedAt,
                    AvailableStocks = food.FoodDetails.AvailableStocks,
                    FoodStatusId = food.FoodDetails.FoodStatusId,
                    EarnPoints = food.FoodDetails.EarnPoints,
                    IsOrderClosed = food.FoodDetails.IsOrderClosed,
                    KitchenId = food.FoodDetails.KitchenId,
                    Images = new FoodItemImageViewModel()
                    {
                        Id = food.Images.Id,
                        ImageUrl = _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.FoodiesProductImages.ToString(), storedObject: food.Images.ImageUrl),
                    },
                    Discount = food.Discounts.Select(d => new DiscountFoodViewModel
                    {
                        Id = d.Id,
                        FoodItemId = d.FoodItemId,
                        Amount = d.Amount,
                        Description = d.Description,
                        Title = d.Title,
                        DiscountStatusType = d.DiscountStatusType,
                        DiscountType = d.DiscountType,
                        ValidFrom = d.ValidFrom,
                        Validto = d.Validto
                    }).ToList(),
                }
            },
            OrderCount = food.Count,
        }).ToList();

        return await Task.FromResult((foodViewModels, foodViewModels.Count()));
    }
#endif
#if OTHER_PROGRAM // stays out: another program's (User.UserName, DOB, PhoneNumberConfirmed, Customer.GenderType, Wallet.WalletBalance); this program's is in CustomerRepository.Helpers.cs
    public async Task<CustomerMeViewModel> GetCustomerMeAsync(Guid UserId, CancellationToken cancellationToken)
    {
        var user = await _context.Customers
            .Where(c => c.UserId == UserId)
            .Select(customer => new
            {
                Customer = new
                {
                    UserId = customer.User.Id,
                    customer.Id,
                    customer.User.Name,
                    customer.User.PhoneNumber,
                    customer.User.UserName,
                    customer.User.Email,
                    customer.User.ImageUrl,
                    customer.User.PhoneNumberConfirmed,
                    customer.User.DOB,
                    customer.GenderType,
                    DefaultAddress = customer.CustomerAddresses.Where(ca => ca.IsDefault).Select(ca => new { ca.Id, ca.Address }).FirstOrDefault(),
                    customer.User.Wallet.WalletBalance
                },
                CustomerAddresses = customer.CustomerAddresses.Select(ca => new
                {
                    ca.Id,
                    ca.Address,
                    ca.LongitudeLatitude,
                    ca.Street,
                    ca.Apartment,
                    ca.PostCode,
                    ca.City,
                    ca.State,
                    ca.Country,
                })
            })
        .FirstOrDefaultAsync(cancellationToken);

        return await Task.FromResult(
            new CustomerMeViewModel()
            {
                Id = user.Customer.Id,
                UserId = user.Customer.UserId,
                Name = user.Customer.Name,
                PhoneNumber = user.Customer.PhoneNumber,
                UserName = user.Customer.UserName,
                Email = user.Customer.Email,
                ImageUrl = user.Customer.ImageUrl is not null ? _objectStorageService.SignedStorageUrl(bucketType: GlobalEnums.GCPBucketsType.UserImages.ToString(), storedObject: user.Customer.ImageUrl) : user.Customer.ImageUrl,
                PhoneNumberConfirmed = user.Customer.PhoneNumberConfirmed,
                DOB = user.Customer.DOB,
                GenderType = user.Customer.GenderType.ToString(),
                DefaultAddress = user.Customer.DefaultAddress is not null && user.CustomerAddresses.Any() ? new CustomerMeAddressVeiwModel
                {
                    Id = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).Id,
                    Address = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).Address,
                    LongitudeLatitude = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).LongitudeLatitude,
                    Street = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).Street,
                    Apartment = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).Apartment,
                    PostCode = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).PostCode,
                    City = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).City,
                    State = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).State,
                    Country = user.CustomerAddresses.FirstOrDefault(ca => ca.Id == user.Customer.DefaultAddress.Id).Country,
                } : null,
                Addresses = user.CustomerAddresses.Select(ca => new CustomerMeAddressVeiwModel
                {
                    Id = ca.Id,
                    Address = ca.Address,
                    LongitudeLatitude = ca.LongitudeLatitude,
                    Street = ca.Street,
                    Apartment = ca.Apartment,
                    PostCode = ca.PostCode,
                    City = ca.City,
                    State = ca.State,
                    Country = ca.Country,
                }).ToList(),
                WalletBalance = user.Customer.WalletBalance ?? 0,
            }
        );
    }
#endif

    public async Task<Customer> GetCustomerAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        if (asNoTracking)
            return await _context.Customers
                .Include(c => c.User)
                .ThenInclude(u => u.Wallet)
                .Include(c => c.CustomerAddresses)
                .AsNoTracking()
                .FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);

        return await _context.Customers
            .Include(c => c.User)
            .ThenInclude(u => u.Wallet)
            .Include(c => c.CustomerAddresses)
            .FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
    }

    public async Task<Customer> GetCustomerByOrderIdAsync(Guid orderId, CancellationToken cancellationToken)
    {
        return (await _context.Orders
            .Include(o => o.Customer)
            .Where(o => o.Id == orderId)
            .FirstOrDefaultAsync(cancellationToken))?.Customer;
    }

    public async Task<CustomerMeAddressVeiwModel> GetCustomerDefaultAddressAsync(Guid CustomerId, CancellationToken cancellationToken)
    {
        return await _context.CustomerAddresses
            .AsNoTracking()
            .Where(ca => ca.CustomerId == CustomerId && ca.IsDefault)
            .Select(ca => new CustomerMeAddressVeiwModel
            {
                Id = ca.Id,
                Address = ca.Address,
                LongitudeLatitude = ca.LongitudeLatitude,
                Street = ca.Street,
                Apartment = ca.Apartment,
                PostCode = ca.PostCode,
                City = ca.City,
                State = ca.State,
                Country = ca.Country,
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<CustomerAddress> GetDefaultAddressAsync(Guid customerId, bool asNoTracking, CancellationToken cancellationToken = default)
    {
        var query = _context.CustomerAddresses.Where(ca => ca.CustomerId == customerId && ca.IsDefault);

        if (asNoTracking)
        {
            query = query.AsNoTracking();
        }

        return await query.FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<CustomerAddress> GetCustomerAddressAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        if (asNoTracking)
            return await _context.CustomerAddresses.AsNoTracking()
                .Include(c => c.Customer)
                .FirstOrDefaultAsync(k => k.Customer.UserId == UserId, cancellationToken);

        return await _context.CustomerAddresses
            .Include(c => c.Customer)
            .FirstOrDefaultAsync(k => k.Customer.UserId == UserId, cancellationToken);
    }

    public async Task<Guid?> GetCustomerIdByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        var entity = (await _context.Customers
            .AsNoTracking()
            .Where(c => c.UserId == UserId)
            .Select(c => (Guid?)c.Id).FirstOrDefaultAsync(cancellationToken));

        return entity;
    }

    public async Task<Customer> GetCustomerByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        return (await _context.Customers
            .AsNoTracking()
            .Where(c => c.UserId == UserId)
            .FirstOrDefaultAsync(cancellationToken));
    }

#if OTHER_PROGRAM // stays out: another program's (Kitchen.RiderMinCost, KitchenPackagingRate); built from Implementation/.../CustomerRepository.cs
    public async Task<OrderKitchenCoordsAndChargesViewModel> GetKitchenCoordinatesWithChargesAsync(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        var entity = await _context.Kitchens
                            .Where(c => c.Id == KitchenId)
                            .Select(k => new OrderKitchenCoordsAndChargesViewModel
                            {
                                Coordinates = k.LongitudeLatitude,
                                RiderMinCost = k.RiderMinCost,
                                KitchenPackagingRate = k.KitchenPackagingRate,
                            })
                            .FirstOrDefaultAsync(cancellationToken);

        return entity;
    }
#endif

    public async Task<string> GetCustomerAddressCoordinatesAsync(Guid CustomerAddressId, CancellationToken cancellationToken = default)
    {
        var entity = (await _context.CustomerAddresses
            .AsNoTracking()
            .Where(c => c.Id == CustomerAddressId)
            .Select(c => c.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken));

        return entity;
    }

    public async Task<Guid?> GetRiderIdByUserIdAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        var entity = (await _context.Riders
            .AsNoTracking()
            .Where(c => c.UserId == UserId)
            .Select(c => (Guid?)c.Id).FirstOrDefaultAsync(cancellationToken));

        return entity;
    }

    public async Task<bool> GetVerifyCustomerAddressAsync(Guid CustomerAddressId, CancellationToken cancellationToken = default)
    {
        var entity = await _context.CustomerAddresses
            .AsNoTracking()
            .AnyAsync(c => c.Id == CustomerAddressId, cancellationToken);

        return entity;
    }

    public async Task<FavouriteKitchensFoodsViewModel> GetFavouriteKitchensFoodsAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        FavouriteKitchensFoodsViewModel favouriteKitchensFoodsViewModel = new()
        {
            FavouriteBucket = new Guid[] { }
        };

        var FavKitchens = await _context
            .FavouriteKitchens.Where(k => k.Customer.UserId == UserId)
            .Select(k => k.KitchenId)
            .Distinct()
            .ToArrayAsync(cancellationToken);

        var FavFood = await _context
            .FavouriteFoods.Where(f => f.Customer.UserId == UserId)
            .Select(f => f.FoodItemId)
            .ToArrayAsync(cancellationToken);

        var CombineFavKitchensFoods = FavKitchens.Concat(FavFood).ToArray();


        favouriteKitchensFoodsViewModel.FavouriteBucket = CombineFavKitchensFoods;

        return favouriteKitchensFoodsViewModel;
    }
}
