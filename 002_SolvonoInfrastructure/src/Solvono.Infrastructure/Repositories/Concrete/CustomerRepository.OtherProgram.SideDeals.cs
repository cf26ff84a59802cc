/*
 * Read queries behind customer and admin screens: one order's full detail, a kitchen's delivery
 * deals with their food variants, a single deal, a paged customer list, deals from nearby open
 * kitchens, and nearby open kitchens with sales figures. Most methods run synchronous EF queries
 * and wrap the result in Task.FromResult. Several of them project in the database and then finish
 * grouping and filtering in memory after AsEnumerable. Image paths become links through
 * _objectStorageService.GetObject, and deal windows are shifted from UTC into the kitchen owner's
 * time zone by _timeZoneHelper. For a user without stored coordinates, the nearby searches use the
 * newest location of the kitchen from that user's first grouped order.
 */
using Google.Cloud.Storage.V1;
using Solvono.DataObject.DTOs.Auth.Queries;
using Solvono.DataObject.DTOs.Bot;
using Solvono.DataObject.DTOs.BusinessAppAndWeb;
using Solvono.DataObject.DTOs.BusinessAppAndWeb.Queries;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Customer.Queries;
using Solvono.DataObject.DTOs.Customer.Query;
using Solvono.DataObject.DTOs.General;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Kitchen.Queries;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.DTOs.SuperAdmin.Customer;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Helpers;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Each method reads through the shared _context, and none of them saves changes.
    /// </summary>
    public class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public Task<CustomerOrderDetailsViewModel> GetCustomerOrder(Guid orderId)
        {
            // One query builds the whole order view. The kitchen image is the earliest-created
            // non-empty path, and the location is the first kitchen location or an empty object.
            // Section options appear only when the order has no DealId, so deal orders show items
            // without sections. Customization stays null when the order has none.
            var order = _context.Orders
                .Include(o => o.OrderAudits)
                .Where(o => o.Id == orderId)
                .Select(o => new CustomerOrderDetailsViewModel
                {
                    KitchenId = o.Kitchen.Id,
                    KitchenName = o.Kitchen.Name,
                    Image = _objectStorageService.GetObject(_context.KitchenImages.Where(i => i.KitchenId == o.Kitchen.Id && !string.IsNullOrEmpty(i.Path)).OrderBy(i => i.CreatedAt).Select(i => i.Path).FirstOrDefault() ?? "", 30),
                    Location = _context.KitchenLocations.Where(k => k.KitchenId == o.KitchenId).Select(k => new CustomerKitchenLocation
                    {
                        Id = k.Id,
                        Address1 = k.Address1,
                        Address2 = k.Address2,
                        City = k.City
                    }).FirstOrDefault() ?? new(),
                    OrderGuid = o.OrderGuid,
                    CreatedAt = o.CreatedAt,
                    OrderType = o.OrderType,
                    SubTotal = o.SubTotal,
                    PackingCharges = o.PackingCharges,
                    Discount = o.Discount,
                    ChargeAfterDiscount = o.ChargeAfterDiscount,
                    StripeFee = o.StripeFee,
                    PlatformFee = o.PlatformFee,
                    GstTax = o.GstTax,
                    DeliveryPartnerCharges = o.DeliveryPartnerCharges,
                    DeliveryPartnerDistance = o.DeliveryPartnerDistance,
                    CustomerDeliveryCharges = o.CustomerDeliveryCharges,
                    DeliveryPartnerSet = o.DeliveryPartnerSet,
                    TotalAmount = o.TotalAmount,
                    OrderStatus = o.OrderStatus,
                    Customer = o.Customer,
                    OrderMode = o.OrderMode,
                    OrderFoodItems = _context.OrderFoodItems
                    .Where(food => food.OrderId == o.Id)
                    .Select(food => new CustomerOrderFoodItemsViewModel
                    {
                        Id = food.FoodItemId,
                        Name = food.FoodItemName,
                        GstTaxPercentage = food.GstTaxPercentage,
                        Image = _context.OrderFoodItemImages.Where(i => i.FoodItemId == food.FoodItemId && !string.IsNullOrEmpty(i.Path)).Select(fd => _objectStorageService.GetObject(fd.Path, 30)).FirstOrDefault() ?? "",
                        Size = food.SizeVariantName,
                        Price = food.UnitPrice,
                        Quantity = food.Quantity,
                        Sections = !o.DealId.HasValue ? _context.OrderFoodItemSectionOptions
                            .Where(of => of.OrderFoodItemSection.OrderFoodItemId == food.Id)
                            .Select(sec => new CustomerSectionsViewModel
                            {
                                Section = sec.OrderFoodItemSection.Title,
                                SectionOption = sec.Title
                            }).ToList() : new List<CustomerSectionsViewModel>()
                    }).ToList(),
                    Customization = o.Customization == null ? null : new Models.Customization.CustomCustomization()
                    {
                        AllowLeaveOrDeliver = o.Customization.AllowLeaveOrDeliver,
                        IdentifyingFeature = o.Customization.IdentifyingFeature,
                        LeftAt = o.Customization.LeftAt,
                        Note = o.Customization.Note,
                        SpecialisansOrForeign = o.Customization.SpecialisansOrForeign,
                        WarmOrCold = o.Customization.WarmOrCold,
                        WithColdware = o.Customization.WithColdware,
                    }
                }).FirstOrDefault();

            // If no order has the id, the result is null; the ! operator only silences the
            // nullable warning.
            return Task.FromResult(order!);
        }

        public Task<List<CustomerSideDealsViewModel>> GetAllSideDeals(Guid kitchenId, CancellationToken cancellationToken)
        {
            // The first step loads the kitchen's delivery-scope deals and keeps each deal's size
            // variant ids beside it. From and To are converted into the kitchen owner's time zone
            // when the kitchen row exists; otherwise the stored UTC values are kept.
            var deals = _context.Deals
            .Where(d => d.KitchenId == kitchenId && d.DealUsageScope == DealUsageScope.Delivery)
            .Select(d => new
            {
                Deal = new CustomerSideDealsViewModel
                {
                    Id = d.Id,
                    Name = d.Name,
                    DiscountType = d.DiscountType,
                    Discount = d.Discount,
                    ItemAvailability = d.ItemAvailability,
                    IsFreeDelivery = d.IsFreeDelivery,
                    From = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.From) : d.From,
                    To = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.To) : d.To,
                    SheduleFrom = d.SheduleFrom,
                    SheduleTo = d.SheduleTo,
                    KitchenId = kitchenId,
                    KitchenName = _context.Kitchens.Where(k => k.Id == kitchenId).Select(k => k.Name).FirstOrDefault() ?? "Kitchen",

                    Image = !String.IsNullOrEmpty(d.Image) ? _objectStorageService.GetObject(d.Image, 30) : "",
                },
                DealFoodIds = d.DealFoods.Select(f => f.KitchenFoodItemSizeVariantId).ToList()
            })
            .ToList();

            // Variants shared by several deals are collected once, so each is loaded only one
            // time.
            var allSizeVariantIds = deals.SelectMany(d => d.DealFoodIds).Distinct().ToList();

            // Variants are grouped by food name, upgrade price, variant name and unit price. Rows
            // that share all four values form one group that holds each of their ids and images.
            var foods = _context.KitchenFoodItemSizeVariants
                .Where(ks => allSizeVariantIds.Contains(ks.Id))
                .Select(ks => new
                {
                    Key = new
                    {
                        FoodItemName = ks.KitchenFoodItem.Name,
                        FoodItemupgradePrice = ks.KitchenFoodItem.UpgradePrice,
                        VariantName = ks.Name,
                        VariantAmount = ks.UnitPrice
                    },
                    Value = new
                    {
                        Id = ks.Id,
                        Image = ks.KitchenFoodItem.KitchenFoodItemImages.Select(i => _objectStorageService.GetObject(i.Path!, 30)).FirstOrDefault() ?? ""
                    }
                })
                .GroupBy(x => x.Key)
                .Select(g => new
                {
                    g.Key,
                    Values = g.Select(v => new
                    {
                        v.Value.Id,
                        v.Value.Image
                    }).ToList()
                })
                .ToList();

            // The groups are flattened back into one entry per variant id. Each id comes from a
            // distinct variant row, so dictionary keys don't repeat.
            var foodLookup = foods
                .SelectMany(f => f.Values.Select(v => new
                {
                    v.Id,
                    Food = new CustomerSideDealFoodsViewModel
                    {
                        Name = f.Key.FoodItemName,
                        GstTaxPercentage = f.Key.FoodItemupgradePrice,
                        Image = v.Image,
                        VariantName = f.Key.VariantName,
                        VariantAmount = f.Key.VariantAmount
                    }
                }))
                .ToDictionary(x => x.Id, x => x.Food);

            // Foods follow the deal's own variant id order. Any id missing from the lookup yields
            // a blank food entry, so the food count still matches the deal's variant count.
            var result = deals.Select(d => new CustomerSideDealsViewModel
            {
                Id = d.Deal.Id,
                Name = d.Deal.Name,
                DiscountType = d.Deal.DiscountType,
                Discount = d.Deal.Discount,
                ItemAvailability = d.Deal.ItemAvailability,
                From = d.Deal.From,
                To = d.Deal.To,
                SheduleFrom = d.Deal.SheduleFrom,
                SheduleTo = d.Deal.SheduleTo,
                IsFreeDelivery = d.Deal.IsFreeDelivery,
                KitchenId = d.Deal.KitchenId,
                KitchenName = d.Deal.KitchenName,
                Image = d.Deal.Image,
                Foods = d.DealFoodIds
                        .Select(fId => foodLookup.TryGetValue(fId, out var food) ? food : new CustomerSideDealFoodsViewModel())
                        .ToList()
            }).ToList();

            return Task.FromResult(result);
        }

        public Task<CustomerSideDealsViewModel> GetSelectedSideDeal(Guid DealId, CancellationToken cancellationToken)
        {
            // This loads the variants linked to the deal through DealFoods, each with its food
            // item's name, upgrade price and first image link.
            var sizeVariantsData = _context.KitchenFoodItemSizeVariants
                .Where(ss => _context.DealFoods
                    .Where(df => df.DealId == DealId)
                    .Select(df => df.KitchenFoodItemSizeVariantId)
                    .Contains(ss.Id))
                .Select(ss => new
                {
                    ss.Id,
                    ss.Name,
                    ss.UnitPrice,
                    FoodItem = new
                    {
                        ss.KitchenFoodItem.Name,
                        ss.KitchenFoodItem.UpgradePrice,
                        Image = ss.KitchenFoodItem.KitchenFoodItemImages.FirstOrDefault() != null ? _objectStorageService.GetObject(ss.KitchenFoodItem.KitchenFoodItemImages.FirstOrDefault().Path, 30) : ""
                    }
                })
                .ToList();


            var vsd = sizeVariantsData
                .Select(d => new
                {
                    d.Id,
                    d.Name,
                    d.UnitPrice,
                    Image = d.FoodItem.Image,
                    FoodName = d.FoodItem.Name,
                    GstTaxPresntage = d.FoodItem.UpgradePrice
                })
                .ToList();


            var foods = sizeVariantsData
                .Select(d => new
                {
                    d.FoodItem.Name,
                    d.FoodItem.UpgradePrice,
                })
                .Distinct()
                .FirstOrDefault();

            // The food list comes from the already-loaded vsd, so it includes every variant of the
            // deal. The deal window is shifted into the kitchen owner's time zone, in the same way
            // as in GetAllSideDeals.
            var deal = _context.Deals
             .Where(d => d.Id == DealId)
            .Select(d => new CustomerSideDealsViewModel
            {
                Id = d.Id,
                Name = d.Name,
                DiscountType = d.DiscountType,
                Discount = d.Discount,
                ItemAvailability = d.ItemAvailability,
                From = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.From) : d.From,
                To = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.To) : d.To,
                SheduleFrom = d.SheduleFrom,
                SheduleTo = d.SheduleTo,
                IsFreeDelivery = d.IsFreeDelivery,
                KitchenId = d.KitchenId,
                KitchenName = _context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.Name).FirstOrDefault() ?? "Kitchen",
                Image = !string.IsNullOrEmpty(d.Image) ? _objectStorageService.GetObject(d.Image, 30) : "",
                Foods = vsd.Select(ss => new CustomerSideDealFoodsViewModel
                {
                    Name = ss.FoodName,
                    GstTaxPercentage = ss.GstTaxPresntage,
                    VariantName = ss.Name,
                    VariantAmount = ss.UnitPrice,
                    Image = ss.Image
                }).ToList()
            })
            .FirstOrDefault();
            // If no deal has the id, the result is null.
            return Task.FromResult(deal!);
        }

        public async Task<(List<CustomerViewModel>, int)> GetAllFilteredCustomerAsync(
     bool asNoTracking,
     Expression<Func<Customer, bool>>? queryFilter,
     Func<IQueryable<Customer>, IOrderedQueryable<Customer>>? orderBy,
     CancellationToken cancellationToken,
     PaginationFilter validFilter)
        {
            // Only customers whose user holds the role named Role.Customer are kept. The role id
            // is looked up inside the query.
            var query = _context.Customers.Where(q => q.User.UserRoles.Any(r => r.RoleId == _context.Roles.Where(rr => rr.Name == Role.Customer).FirstOrDefault()!.Id));
            if (asNoTracking)
                query = query.AsNoTracking();

            // The caller's filter and ordering are applied only when they are given; with no
            // ordering, rows come in database order.
            if (queryFilter != null)
                query = query.Where(queryFilter);

            if (orderBy != null)
                query = orderBy(query);

            // The count covers every filtered record before paging.
            var totalRecords = await query.CountAsync();

            // Paging uses PageStart rather than a page number field. For PageStart 2 and size 20,
            // rows 21 to 40 are returned. CreatedAt is shown in the user's time zone as
            // dd/MM/yyyy-HH:mm:ss. The image is the profile image, else any plain image, else an
            // empty string. AverageRating is null for a customer with no ratings, because Average
            // over int? yields null instead of throwing.
            var customers = await query
     .Skip((validFilter.PageStart - 1) * validFilter.PageSize)
     .Take(validFilter.PageSize)
     .Select(f => new CustomerViewModel
     {
         CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(f.User.TimeZone!, f.CreatedAt)
             .ToString("dd/MM/yyyy-HH:mm:ss"),
         Email = f.User.Email,
         CustomerPhone = f.CustomerPhone!,
         FirstName = f.User.FirstName,
         Id = f.Id,
         Image = _objectStorageService.GetObject(
             _context.Images
                 .Where(i => i.UserImages.Any(u => u.UserId == f.User.Id) && i.ImageType == ImageType.ProfileImage)
                 .Select(i => i.Path)
                 .FirstOrDefault()
             ?? _context.Images
                 .Where(i => i.UserImages.Any(u => u.UserId == f.User.Id) && i.ImageType == ImageType.Image)
                 .Select(i => i.Path)
                 .FirstOrDefault()
             ?? "", 30),
         IsDisabled = f.User.IsDisabled,
         IsOpenOrderGuide = f.IsOpenOrderGuide,
         LastName = f.User.LastName,
         Phone = f.User.Phone,
         PlatformFee = f.PlatformFee,
         StripeFee = f.StripeFee,
         IsPhoneVerified = f.User.IsPhoneVerified,
         IsEmailVerified = f.User.IsEmailVerified,
         AverageRating = _context.CustomerOrderRatings
             .Where(s => s.CustomerId == f.Id)
             .Average(x => (int?)x.KitchenRating)
     }).ToListAsync(cancellationToken);

            // The total is the unpaged count, so it can exceed the number of returned customers.
            return (customers, totalRecords);
        }

        public Task<List<CustomerSideDealsViewModel>> GetAllworkingdealsViewsModel(Guid userid, CancellationToken cancellationToken)
        {
            // The search point stays null until one of the branches below sets it.
            decimal? userLat = null;
            decimal? userLon = null;
            var publicCustomerDto = _context.Customers
            .Where(c => c.User.Id == userid)
            .Select(c => new PublicCustomerDto
            {
                UserId = c.User.Id,
                CustomerEmail = c.User.Email,
                CustomerPhone = c.CustomerPhone,
                CustomerFirstName = c.User.FirstName,
                CustomerLastName = c.User.LastName,
                CustomerProfileImage = c.User.UserImages
                    .Where(ui => ui.Image.ImageType == ImageType.ProfileImage)
                    .Select(ui => ui.Image!.Path)
                    .FirstOrDefault()

            })
            .FirstOrDefault();
            // Orders are reduced to one row per kitchen the user ordered from. Grouping runs in
            // memory, so the first row keeps the kitchen met first in that grouping.
            var orders = _context.Orders
            .Where(o => o.Customer.User.Id == userid)
            .Select(o => new
            {
                o.KitchenId,
                o.Customer.User.Id,
                location = _context.KitchenLocations
                    .Where(k => k.KitchenId == o.KitchenId)
                    .AsEnumerable()
                    .Select(k => new
                    {
                        k.Id,
                        Address1 = k.Address1 ?? "",
                    }).FirstOrDefault() ?? new
                    {
                        Id = Guid.NewGuid(),
                        Address1 = ""
                    },
            }).AsEnumerable()
                      .OrderByDescending(o => o.Id)
            .GroupBy(o => new { o.KitchenId, o.Id })
           .Select(g => new
           {
               KitchenId = g.Key.KitchenId,
               UserId = g.Key.Id
           })
           .ToList();
            List<Guid> kitchenIds = orders.Select(o => o.KitchenId).ToList();
            // A missing customer or a null coordinate gives an empty string, which leads to the
            // kitchen-location fallback below.
            string? userLtt = publicCustomerDto?.Latitude?.ToString() ?? "";
            string userLongg = publicCustomerDto?.Longitude?.ToString() ?? "";
            // The fallback is used only when the user has orders. With empty coordinates and no
            // orders, the else branch runs instead: TryParse fails on an empty string and leaves
            // 0.
            if ((string.IsNullOrWhiteSpace(userLtt) || string.IsNullOrWhiteSpace(userLongg)) && orders.Any())
            {
                var kId = orders.FirstOrDefault()?.KitchenId;
                if (kId.HasValue)
                {
                    // The kitchen's newest location by CreatedAt is used as the user's position.
                    var kitchenLatLong = _context.Kitchens
                        .Where(k => k.Id == kId)
                        .Select(k => new
                        {
                            KitchenName = k.Name,
                            Latitude = k.KitchenLocations
                                .OrderByDescending(l => l.CreatedAt)
                                .Select(l => l.Latitude)
                                .FirstOrDefault(),
                            Longitude = k.KitchenLocations
                                .OrderByDescending(l => l.CreatedAt)
                                .Select(l => l.Longitude)
                                .FirstOrDefault()
                        })
                        .FirstOrDefault();

                    userLat = kitchenLatLong?.Latitude;
                    userLon = kitchenLatLong?.Longitude;
                }
            }
            else
            {
                // TryParse keeps a successful parse. A failed parse gives 0 rather than an
                // exception.
                decimal.TryParse(userLtt, out decimal v);
                decimal.TryParse(userLongg, out decimal bb);
                userLat = v;
                userLon = bb;
            }
            // This loads every delivery-scope deal in the system, not one kitchen's. CreatedAt
            // holds the time the query ran, not a stored value. Grouping by kitchen and deal id
            // happens in memory. Each deal id gives one group, whose food ids are merged and made
            // distinct.
            var deals = _context.Deals
                .Where(d => d.DealUsageScope == DealUsageScope.Delivery)
                .Select(d => new
                {
                    KitchenId = d.KitchenId,
                    CreatedAt = DateTime.Now,
                    Deal = new CustomerSideDealsViewModel
                    {
                        Id = d.Id,
                        Name = d.Name,
                        DiscountType = d.DiscountType,
                        Discount = d.Discount,
                        ItemAvailability = d.ItemAvailability,
                        From = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.From) : d.From,
                        To = _context.Kitchens.Any(k => k.Id == d.KitchenId) ? _timeZoneHelper.ConvertUtcToUserLocalTime(_context.Kitchens.Where(k => k.Id == d.KitchenId).Select(k => k.User.TimeZone).FirstOrDefault(), d.To) : d.To,
                        SheduleFrom = d.SheduleFrom,
                        SheduleTo = d.SheduleTo,
                        IsFreeDelivery = d.IsFreeDelivery,
                        KitchenId = d.KitchenId,
                        Image = !String.IsNullOrEmpty(d.Image) ? _objectStorageService.GetObject(d.Image, 30) : "",
                        KitchenName = _context.Kitchens
                            .Where(k => k.Id == d.KitchenId)
                            .Select(k => k.Name)
                            .FirstOrDefault() ?? " - ",
                    },
                    DealFoodIds = _context.DealFoods
                        .Where(fd => fd.DealId == d.Id)
                        .Select(df => df.KitchenFoodItemSizeVariantId)
                        .ToList()
                })
                       .AsEnumerable()
                       .OrderByDescending(d => d.Deal.Id)
                       .GroupBy(d => new { d.KitchenId, d.Deal.Id })
                       .Select(g => new
                       {
                           KitchenId = g.Key.KitchenId,
                           Id = g.Key.Id,
                           CreatedAt = g.First().CreatedAt,
                           Deal = new CustomerSideDealsViewModel
                           {
                               Id = g.First().Deal.Id,
                               Name = g.First().Deal.Name,
                               DiscountType = g.First().Deal.DiscountType,
                               Discount = g.First().Deal.Discount,
                               ItemAvailability = g.First().Deal.ItemAvailability,
                               From = g.First().Deal.From,
                               To = g.First().Deal.To,
                               SheduleFrom = g.First().Deal.SheduleFrom,
                               SheduleTo = g.First().Deal.SheduleTo,
                               IsFreeDelivery = g.First().Deal.IsFreeDelivery,
                               KitchenId = g.First().Deal.KitchenId,
                               KitchenName = g.First().Deal.KitchenName,

                               Image = g.First().Deal.Image,
                           },

                           DealFoodIds = g.Select(d => d.DealFoodIds)
                                  .SelectMany(ids => ids)
                                  .Distinct()
                                  .ToList()
                       })
                       .ToList();



            // For each deal, the kitchen is loaded with its timings and user in a separate query,
            // and deals without a kitchen are dropped. A deal stays only if the kitchen is within
            // 10 of the user point and open now. Openness uses the UTC weekday and time of day.
            // For example, Monday 14:30 UTC passes a Monday timing of 09:00 to 22:00.
            var distanceCheckedDeals = deals
                     .Select(d => new
                     {
                         Kitchen = _context.Kitchens
                                 .Include(k => k.KitchenTimings)
                                 .Include(x => x.User)
                                 .FirstOrDefault(k => k.Id == d.KitchenId),
                         KitchenDeal = d.Deal,
                         d.DealFoodIds,
                         d.CreatedAt
                     })
                     .Where(x => x.Kitchen != null)
                     .Select(x => new
                     {
                         x.Kitchen,
                         x.KitchenDeal,
                         x.DealFoodIds,
                         x.CreatedAt,
                         kitchenTime = _timeZoneHelper.ConvertUtcToUserLocalTime(x.Kitchen!.User.TimeZone, x.Kitchen!.CreatedAt)
                     })
                     .Where(x => CalculateDistanceChargesHelper.GetDistanceFromCoordinates(x.Kitchen!.LongitudeLatitude!, $"{userLat},{userLon}") <= 10)
                .Where(x => x.Kitchen.KitchenTimings!.Any(t =>
                               t.DayOfWeek == DateTime.UtcNow.DayOfWeek &&
                               t.OpeningTime <= DateTime.UtcNow.TimeOfDay &&
                               t.ClosingTime >= DateTime.UtcNow.TimeOfDay))
                     .ToList();

            // Only the variants of deals that passed the distance and opening checks are loaded.
            var allSizeVariantIds = distanceCheckedDeals.SelectMany(d => d.DealFoodIds).Distinct().ToList();

            // 3. Fetch size variants and food item info in one query
            var foods = _context.KitchenFoodItemSizeVariants
                .Where(ks => allSizeVariantIds.Contains(ks.Id))
                .Select(ks => new
                {
                    Key = new
                    {
                        FoodItemName = ks.KitchenFoodItem.Name,
                        FoodItemupgradePrice = ks.KitchenFoodItem.UpgradePrice,
                        VariantName = ks.Name,
                        VariantAmount = ks.UnitPrice
                    },
                    Value = new
                    {
                        Id = ks.Id,
                        Image = ks.KitchenFoodItem.KitchenFoodItemImages.Select(i => _objectStorageService.GetObject(i.Path!, 30)).FirstOrDefault() ?? ""
                    }
                })
                .GroupBy(x => x.Key)
                .Select(g => new
                {
                    g.Key,
                    Values = g.Select(v => new
                    {
                        v.Value.Id,
                        v.Value.Image
                    }).ToList()
                })
                .ToList();

            // 4. Map to DTOs
            var result = distanceCheckedDeals
                .Select(d => new CustomerSideDealsViewModel
                {
                    Id = d.KitchenDeal.Id,
                    Name = d.KitchenDeal.Name,
                    DiscountType = d.KitchenDeal.DiscountType,
                    Discount = d.KitchenDeal.Discount,
                    ItemAvailability = d.KitchenDeal.ItemAvailability,
                    From = d.KitchenDeal.From,
                    To = d.KitchenDeal.To,
                    SheduleFrom = d.KitchenDeal.SheduleFrom,
                    SheduleTo = d.KitchenDeal.SheduleTo,
                    IsFreeDelivery = d.KitchenDeal.IsFreeDelivery,
                    KitchenId = d.KitchenDeal.KitchenId,
                    KitchenName = d.KitchenDeal.KitchenName,

                    Image = d.KitchenDeal.Image,
                    // Filter and flatten Foods - for each selected variant Id in this deal
                    Foods = d.DealFoodIds
                        .SelectMany(fId =>
                        {
                            // Find food name and upgrade price along with variant details
                            var foodItemEntry = foods
                                .SelectMany(f => f.Values.Select(v => new
                                {
                                    f.Key,
                                    v.Id,
                                    v.Image,
                                }))
                                .FirstOrDefault(f => f.Id == fId);

                            // An id with no loaded variant still yields a blank entry, so each id
                            // in the deal keeps a slot in Foods.
                            if (foodItemEntry == null)
                                return new[] { new CustomerSideDealFoodsViewModel() };

                            // The food entry takes its names and amount from the group key and its
                            // image from that variant's own value.
                            return new[]{ new CustomerSideDealFoodsViewModel
                        {
                            Name = foodItemEntry.Key.FoodItemName,
                            GstTaxPercentage = foodItemEntry.Key.FoodItemupgradePrice,
                            Image = foodItemEntry.Image,
                            VariantName = foodItemEntry.Key.VariantName,
                            VariantAmount = foodItemEntry.Key.VariantAmount
                        }};
                        })
                        .ToList()
                }).ToList();

            // Deals come back in the grouped order, which is by descending deal id.
            return Task.FromResult(result);
        }

        public Task<PublicCustomerKitchenVisitDto> GetPublicCustomerKitchenVisit(Guid customerId, CancellationToken cancellationToken)
        {
            PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto = new PublicCustomerKitchenVisitDto();
            // These zeros remain the search point when the fallback kitchen has no location row.
            decimal userLat = 0;
            decimal userLon = 0;
            // With no customer row, the query returns Guid.Empty.
            var userId = _context.Customers.Where(c => c.Id == customerId)
                .Select(c => c.AppUserId).FirstOrDefault();
            DateTime userCreatedAt = new();
            var datetimenow = DateTime.Now;
            // With no customer row, customerId is treated as a visitor id and resolved through
            // _fingerPrintHasher. That lookup must return a value, or .Value throws.
            if (userId == Guid.Empty)
            {
                userId = _fingerPrintHasher.GetUserIdByVisitorId(customerId)!.Value;
                userCreatedAt = DateTime.Now.AddMinutes(-30);
            }
            else
                userCreatedAt = _context.AppUsers.Where(u => u.Id == userId).Select(u => u.CreatedAt).FirstOrDefault();
            // The customer lookup and order grouping repeat the steps in
            // GetAllworkingdealsViewsModel, keyed by the resolved user id.
            var publicCustomerDto = _context.Customers
           .Where(c => c.User.Id == userId)
           .Select(c => new PublicCustomerDto
           {
               UserId = c.User.Id,
               CustomerEmail = c.User.Email,
               CustomerPhone = c.CustomerPhone,
               CustomerFirstName = c.User.FirstName,
               CustomerLastName = c.User.LastName,
               CustomerProfileImage = c.User.UserImages
                   .Where(ui => ui.Image.ImageType == ImageType.ProfileImage)
                   .Select(ui => ui.Image!.Path)
                   .FirstOrDefault()

           })
           .FirstOrDefault();
            var orders = _context.Orders
            .Where(o => o.Customer.User.Id == userId)
            .Select(o => new
            {
                o.KitchenId,
                o.Customer.User.Id,
                location = _context.KitchenLocations
                    .Where(k => k.KitchenId == o.KitchenId)
                    .AsEnumerable()
                    .Select(k => new
                    {
                        k.Id,
                        Address1 = k.Address1 ?? "",
                    }).FirstOrDefault() ?? new
                    {
                        Id = Guid.NewGuid(),
                        Address1 = ""
                    },
            }).AsEnumerable()
                      .OrderByDescending(o => o.Id)
            .GroupBy(o => new { o.KitchenId, o.Id })
           .Select(g => new
           {
               KitchenId = g.Key.KitchenId,
               UserId = g.Key.Id,
           })
           .ToList();
            string? userLtt = publicCustomerDto?.Latitude?.ToString() ?? "";
            string userLongg = publicCustomerDto?.Longitude?.ToString() ?? "";
            // The fallback and parse rules match GetAllworkingdealsViewsModel, except that a
            // missing kitchen location gives 0 instead of null.
            if ((string.IsNullOrWhiteSpace(userLtt) || string.IsNullOrWhiteSpace(userLongg)) && orders.Any())
            {
                var kId = orders.FirstOrDefault()?.KitchenId;
                if (kId.HasValue)
                {
                    var kitchenLatLong = _context.Kitchens
                        .Where(k => k.Id == kId)
                        .Select(k => new
                        {
                            KitchenName = k.Name,
                            Latitude = k.KitchenLocations
                                .OrderByDescending(l => l.CreatedAt)
                                .Select(l => l.Latitude)
                                .FirstOrDefault(),
                            Longitude = k.KitchenLocations
                                .OrderByDescending(l => l.CreatedAt)
                                .Select(l => l.Longitude)
                                .FirstOrDefault()
                        })
                        .FirstOrDefault();

                    userLat = kitchenLatLong?.Latitude ?? 0;
                    userLon = kitchenLatLong?.Longitude ?? 0;
                }
            }
            else
            {
                decimal.TryParse(userLtt, out decimal v);
                decimal.TryParse(userLongg, out decimal bb);
                userLat = v;
                userLon = bb;
            }
            // Every verified kitchen is loaded with its newest location, and kitchens without a
            // location are dropped in memory. Grouping keeps one row per kitchen. Each row stores
            // its position as a "lat,lon" string and its total rating count.
            var query = _context.Kitchens
               .Where(k => k.KitchenStatus == KitchenStatus.Verified)
               .Select(k => new
               {
                   Kitchen = k,
                   KitchenId = k.Id,
                   KitchenName = k.Name,
                   CreatedAt = k.CreatedAt,
                   Location = _context.KitchenLocations
                        .Where(kl => kl.KitchenId == k.Id)
                        .OrderByDescending(kl => kl.CreatedAt)
                        .FirstOrDefault()
               })
               .AsEnumerable()
               .Where(kl => kl.Location != null)
               .GroupBy(k => new
               {
                   k.Kitchen,
                   k.KitchenId,
                   k.KitchenName,
                   k.CreatedAt
               })
               .Select(g => new
               {
                   Kitchen = g.Key.Kitchen,
                   KitchenId = g.Key.KitchenId,
                   KitchenName = g.Key.KitchenName,
                   CreatedAt = g.Key.CreatedAt,
                   LongLat = $"{g.First().Location?.Latitude},{g.First().Location?.Longitude}",
                   TotalRatings = g.First().Kitchen.CustomerOrderRatings!.Count()
               })
               .ToList();

            // Kitchens must be within 10 of the user point and open at the current UTC weekday and
            // time. TopFoods holds the name of the kitchen's best-seller by Sold plus Dilevered,
            // counting only available, undeleted items with sales above zero. Category names are
            // then merged without nulls or repeats.
            var kitchens = query
            .Select(x => new
            {
                x.Kitchen,
                x.KitchenId,
                x.KitchenName,
                x.CreatedAt,
                x.LongLat,
                x.TotalRatings,
                kitchenTime = _timeZoneHelper.ConvertUtcToUserLocalTime(x.Kitchen!.User.TimeZone, x.Kitchen!.CreatedAt)
            })
            .Where(x => CalculateDistanceChargesHelper.GetDistanceFromCoordinates(x.LongLat, $"{userLat},{userLon}") <= 10)
            .Where(x => x.Kitchen.KitchenTimings!.Any(t =>
                          t.DayOfWeek == DateTime.UtcNow.DayOfWeek &&
                          t.OpeningTime <= DateTime.UtcNow.TimeOfDay &&
                          t.ClosingTime >= DateTime.UtcNow.TimeOfDay))
            .Select(x => new
            {
                x.KitchenId,
                x.KitchenName,
                x.CreatedAt,
                x.LongLat,
                TopFoods = x.Kitchen.KitchenFoodItems!
                    .Where(f => (f.Sold! + f.Dilevered!) > 0 && f.IsAvailable == true && f.IsDeleted == false)
                    .OrderByDescending(f => f.Sold + f.Dilevered)
                    .Select(f => f.Name)
                    .FirstOrDefault(),
                x.TotalRatings,
                CategoryNames = x.Kitchen.KitchenKitchenCategories!.Select(im => im.KitchenCategory!.Name)
            })
            .AsEnumerable()
            .GroupBy(k => new
            {
                k.KitchenId,
                k.KitchenName,
                k.CreatedAt,
                k.LongLat
            })
            .Select(g => new
            {
                KitchenId = g.Key.KitchenId,
                KitchenName = g.Key.KitchenName,
                CreatedAt = g.Key.CreatedAt,
                LongLat = g.Key.LongLat,
                TopFoods = g.Select(x => x.TopFoods).ToList(),
                TotalRatings = g.First().TotalRatings,
                Categories = g.Select(x => x.CategoryNames)
                    .SelectMany(cat => cat)
                    .Where(name => name != null)
                    .Distinct()
                    .ToList()
            })
            .ToList();
            // The captured time is passed through the user's time zone before kitchen ages are
            // compared.
            datetimenow = _timeZoneHelper.ConvertUtcToUserLocalTime(_context.AppUsers.Where(u => u.Id == userId)
                .Select(u => u.TimeZone).FirstOrDefault(), datetimenow);
            // A kitchen is New when fewer than 7 whole days separate it from now; at 6 days 23
            // hours, Days is 6, so it counts as new. More than two top foods show the first two
            // and " + more", so ["A", "B", "C"] becomes "A, B + more". Sales sum UnitPrice times
            // Quantity, and ratings average KitchenRating, with 0 when there are no rows.
            publicCustomerKitchenVisitDto.Kitchen = kitchens
            .Select(k => new CustomerKitchenVisitKitchenDto
            {
                KitchenId = k.KitchenId,
                KitchenName = k.KitchenName,

                New = ((datetimenow - k.CreatedAt).Days < 7),

                TopFoodItemAvailable = k.TopFoods?.Any() == true ? true : false,
                TopFoodItem = !k.TopFoods?.Any() == true ? "" :
                (k.TopFoods!.Count() > 2 ? string.Join(", ", k.TopFoods!.Take(2)) + " + more" : string.Join(", ", k.TopFoods!)),

                TotalOrders = _context.Orders.Count(o => o.KitchenId == k.KitchenId),
                TotalRatings = k.TotalRatings,
                CategoryNames = k.Categories,

                TotalSales = _context.OrderFoodItems
                    .Where(fd => fd.Order.KitchenId == k.KitchenId)
                    .Sum(fd => (decimal?)fd.UnitPrice * (decimal)fd.Quantity) ?? 0m,

                Ratings = _context.CustomerOrderRatings.Where(co => co.KitchenId == k.KitchenId)
                                                      .Average(co => (int?)co.KitchenRating) ?? 0,

                Image = _objectStorageService.GetObject(
                    _context.KitchenImages
                        .Where(ki => ki.KitchenId == k.KitchenId)
                        .Select(ki => ki.Path)
                        .FirstOrDefault() ?? "", 15)
            })
            .ToList();
            // Only Kitchen and TotalNumbers are copied into the returned object.
            var result = new PublicCustomerKitchenVisitDto()
            {
                Kitchen = publicCustomerKitchenVisitDto.Kitchen,
                TotalNumbers = publicCustomerKitchenVisitDto.TotalNumbers
            };
            return Task.FromResult(result);
        }
    }
}
