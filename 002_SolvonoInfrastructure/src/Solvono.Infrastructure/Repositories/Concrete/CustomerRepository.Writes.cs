using Solvono.Infrastructure.Data;
using Solvono.DataObject.Entities;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using System.Linq.Expressions;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Customer;
using Microsoft.Extensions.Logging;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Order;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
#if OTHER_PROGRAM // stays out: another program's (DealDetails, DealTags, FoodItemTags, CategoryVatTaxings, VatTaxings, FoodItem set); built from backend/.../CustomerRepository.cs
        public async Task<ReOrderViewModel> GetReOrderFoodsDetailsAsync(List<PreviousOrderSizeVariantsViewModel> orderData, CancellationToken cancellationToken)
        {
            var result = new ReOrderViewModel();

            var allSectionIds = orderData
                .SelectMany(o => o.Sections ?? new List<ReOrderSectionsViewModel>())
                .Where(s => s.SectionsOptionIds != null)
                .Select(s => s.SectionsId)
                .Distinct()
                .ToList();

            var allOptionIds = orderData
                .SelectMany(o => o.Sections ?? new List<ReOrderSectionsViewModel>())
                .SelectMany(s => s.SectionsOptionIds ?? new List<ReOrderFoodSectionOptionIdAndCountViewModel>())
                .Select(opt => opt.SectionsOptionId)
                .Distinct()
                .ToList();
            var dealTags = orderData
            .Where(d => d.OrderDealTags != null && d.OrderDealTags.Any())
            .SelectMany(d => d.OrderDealTags)
            .Select(d => d.DealTagId)
            .Distinct()
            .ToList();
            var foodItemTags = orderData
           .Where(d => d.FoodItemTagViewModels != null && d.FoodItemTagViewModels.Any())
           .SelectMany(d => d.FoodItemTagViewModels)
           .Select(d => d.Id)
           .Distinct()
           .ToList();
            var allFoodItemIds = orderData.Select(f => f.ProductId)
                         .Cast<Guid?>()
                         .ToList();

            var allDealIds = orderData.Select(f => f.DealId).Where(id => id.HasValue)
                               .Cast<Guid>()
                               .ToList();
            var sectionsTask =  _context.FoodItemSections
                .AsNoTracking()
                .Where(s => allSectionIds.Contains(s.Id))
                .ToListAsync(cancellationToken);
            var optionsTask =  _context.FoodItemSectionOptions
                .AsNoTracking()
                .Where(opt => allOptionIds.Contains(opt.Id))
                .Select(opt => new
                {
                    Option = opt,
                    SectionPlan = opt.SectionCount == opt.Section.CustomerSelectionCount
                 ? "Free"
                 : opt.SectionCount == opt.Section.RestaurantSelectionCount
                             ? "Plus"
                             : opt.SectionCount == opt.Section.BronzeSelectionCount
                                 ? "Pro"
                                 : "others"
                     }).Where(opt=>opt.SectionPlan== "Free" || opt.SectionPlan == "Plus" || opt.SectionPlan == "Pro")
                .ToListAsync(cancellationToken);
            var dealVariantTask = _context.DealDetails
                .Include(d=>d.Meal)
                .AsNoTracking().Where(d =>  allDealIds.Contains(d.DealId))
                .Select(d=>new ReOrderDealsVariantsViewModel
                {
                    DealId = d.DealId,
                    DealName = d.Deal.DealName,
                    Quantity = d.Quantity,
                    MealId = d.Meal != null ? d.Meal!.Id : null,
                    MealImageUrl = d.Meal != null ? d.Meal.ImageUrl : null,
                    MealSizeVariant = d.Meal != null ? d.Meal.SizeVariant : null,
                }
                ).ToListAsync(cancellationToken);
            var dealTagsTask = _context.DealTags.AsNoTracking().Where(d => dealTags.Contains(d.Id))
                .Select(d=>new FoodItemTagViewModel
                {
                    Id = d.Id,
                    TagName = d.TagName,
                    Color = d.Color,
                    Icon = d.Icon,
                }).ToListAsync(cancellationToken);
            var foodItemTagsTask = _context.FoodItemTags.AsNoTracking().Where(d => foodItemTags.Contains(d.Id))
               .Select(d => new FoodItemTagViewModel
               {
                   Id = d.Id,
                   TagName = d.TagName,
                   Color = d.Color,
                   Icon = d.Icon,
               }).ToListAsync(cancellationToken);

            var foodItemsTask = _context.FoodItem.AsNoTracking()
                 .Where(n => allFoodItemIds.Contains(n.Id))
                 .Select(n => new ReOrderFoodItemsViewModel
                 {
                     FoodName = n.FoodName,
                     ImageUrl = n.ImageUrl,
                     ProductId = n.Id,
                     Type = n.Type,
                     RestaurantId = n.RestaurantId,
                     BasePrice = n.BasePrice,
                     // taxing with Vat
                     FoodItemTaxingViewModel = new ReOrderFoodItemTaxingViewModel
                     {
                         CategoryId = _context.CategoryVatTaxings.Where(t => t.VatTaxingType == n.VatTaxingType && t.CountryId == n.CountryId).Select(s => s.Id).FirstOrDefault(),
                         IsExclusive = n.VatTaxingType == VatTaxingType.Exclusive,
                         VatPercentage = _context.VatTaxings.Where(t => t.VatTaxingType == n.VatTaxingType && t.CountryId == n.CountryId).Select(s => s.Percentage).FirstOrDefault(),
                         VatAmmount = 0
                     },
                     KitchenSideDiscount = n.KitchenSideDiscount, // part of base price
                     Sections = n.FoodItemSections != null && n.FoodItemSections.Any()
                     ? n.FoodItemSections.Where(item => allSectionIds.Contains(item.Id))
                         .Select(section => new ReOrderFoodItemSectionViewModel
                         {
                             Id = section.Id,
                             FoodItemId = n.Id,
                             SectionTitle = section.SectionTitle,
                             IsOptional = section.IsOptional,
                             CustomerSelectionCount = section.CustomerSelectionCount,
                             RestaurantSelectionCount = section.RestaurantSelectionCount ?? 0,
                             BronzeSelectionCount = section.BronzeSelectionCount,
                             SectionOptions = section.FoodItemSectionOptions != null && section.FoodItemSectionOptions.Any()
                                  ? section.FoodItemSectionOptions.Where(opt => allOptionIds.Contains(opt.Id))
                                      .Select(opt => new ReOrderSectionOptionsViewModel
                                      {
                                          Id = opt.Id,
                                          SectionId = section.Id,
                                          OptionName = opt.OptionName,
                                          Price = opt.Price,
                                          CreditValue = opt.CreditValue,
                                          CreditType = opt.CreditType,
                                          IsDefaultSelected = opt.IsDefaultSelected,
                                          IsDeleted = opt.IsDefaultSelected,
                                          CreatedOn = opt.CreatedOn,
                                          SectionCount = opt.SectionCount,
                                          // constructing kitchen side discount for free, plus, and pro users
                                          DiscountValue = (opt.DiscountValue != null)
                                          ? new FoodItemSectionOptionDiscountViewModel
                                          {
                                              BadgeName = opt.DiscountValue.DiscountBadgeName,

                                              DiscountValue = opt.SectionCount == opt.Section.CustomerSelectionCount
                                                 ? opt.DiscountValue.FreeUsersDiscount
                                                 : opt.SectionCount == opt.Section.RestaurantSelectionCount
                                                     ? opt.DiscountValue.PlusUsersDiscount
                                                     : opt.SectionCount == opt.Section.BronzeSelectionCount
                                                         ? opt.DiscountValue.ProUsersDiscount
                                                         : null,

                                              IsPercentage = opt.DiscountValue.IsPercentage
                                          }
                                        : null,
                                          // taxing with Vat
                                          FoodItemTaxingViewModel = new ReOrderFoodItemTaxingViewModel
                                          {
                                              CategoryId = _context.CategoryVatTaxings.Where(t => t.VatTaxingType == opt.VatTaxingType && t.CountryId == n.CountryId).Select(s => s.Id).FirstOrDefault(),
                                              IsExclusive = opt.VatTaxingType == VatTaxingType.Exclusive,
                                              VatPercentage = _context.VatTaxings.Where(t => t.VatTaxingType == opt.VatTaxingType && t.CountryId == n.CountryId).Select(s => s.Percentage).FirstOrDefault(),
                                              VatAmmount = 0
                                          },
                                          // Determine the plan
                                          OptionPlan = opt.SectionCount == opt.Section.CustomerSelectionCount
                                                 ? "Free"
                                                 : opt.SectionCount == opt.Section.RestaurantSelectionCount
                                                     ? "Plus"
                                                     : opt.SectionCount == opt.Section.BronzeSelectionCount
                                                         ? "Pro"
                                                         : "others",
                                          AvailableCustomersViewModel = new ReOrderAvailableCustomersViewModel
                                          {
                                              freeUsers = opt.AvailableCustomersViewModel.freeUsers,
                                              plusUsers = opt.AvailableCustomersViewModel.plusUsers,
                                              proUsers = opt.AvailableCustomersViewModel.proUsers,
                                          },
                                      }).ToList() : null
                         }).ToList() : null,
                 }).ToListAsync(cancellationToken);
          
            await Task.WhenAll(sectionsTask, optionsTask, foodItemsTask, dealVariantTask, dealTagsTask, foodItemTagsTask);

            var sections = sectionsTask.Result;
            var options = optionsTask.Result;
            var foodItems = foodItemsTask.Result;
            var dealVariants = dealVariantTask.Result;
            var dealTagsList = dealTagsTask.Result;
            var foodItemsTag = foodItemTagsTask.Result;

            foreach (var item in orderData)
            {
                foreach (var section in item.Sections ?? new List<ReOrderSectionsViewModel>())
                {
                    section.OptionsName = sections
                     .Where(s => s.Id == section.SectionsId)
                     .Select(s => s.SectionTitle)
                     .FirstOrDefault() ?? string.Empty;

                    foreach (var opt in section.SectionsOptionIds ?? new List<ReOrderFoodSectionOptionIdAndCountViewModel>()) {

                        opt.OptionPlan = options
                     .Where(o => o.Option.Id == opt.SectionsOptionId).Select(d=>d.SectionPlan).FirstOrDefault();
                        opt.OptionsName = options
                     .Where(o => o.Option.Id == opt.SectionsOptionId)
                     .Select(o => o.Option.OptionName)
                     .FirstOrDefault() ?? string.Empty;

                        opt.Price = options
                     .Where(o => o.Option.Id == opt.SectionsOptionId)
                     .Select(o => o.Option.Price)
                     .FirstOrDefault();

                        opt.CreditValue = options
                    .Where(o => o.Option.Id == opt.SectionsOptionId)
                     .Select(o => o.Option.CreditValue)
                     .FirstOrDefault();
                        opt.CreditType = options
                    .Where(o => o.Option.Id == opt.SectionsOptionId)
                     .Select(o => o.Option.CreditType)
                     .FirstOrDefault();
                    }
                }
                if (item.DealId != null)
                {
                    ReOrderFoodItemsViewModel? check = new ReOrderFoodItemsViewModel();
                    if (item.LatestPrice != null)
                    {
                        check = foodItems
                   .Where(f => f.ProductId == item.ProductId && f.BasePrice == item.LatestPrice)
                   .Select(s => s).FirstOrDefault();
                    }
                    else if (item.LatestPrice == null)
                    {
                        check = foodItems
                   .Where(f => f.ProductId == item.ProductId)
                   .Select(s => s).FirstOrDefault();
                    }

                    if (check == null || check?.CountryId != item.CountryId)
                    {
                        item.IsDeleted = true;
                    }
                 }

                if (item.DealId == null)
                {
                    ReOrderFoodItemsViewModel? check = new ReOrderFoodItemsViewModel();
                    if (item.LatestPrice != null)
                    {
                        check = foodItems
                    .Where(f => f.ProductId == item.ProductId && f.BasePrice == item.LatestPrice)
                    .Select(s => s).FirstOrDefault();
                    }
                    else if (item.LatestPrice == null)
                    {
                        check = foodItems
                   .Where(f => f.ProductId == item.ProductId)
                   .Select(s => s).FirstOrDefault();
                    }

                    if (check == null || check?.CountryId != item.CountryId)
                    {
                        item.IsDeleted = true;
                    }
                } 

            }
            var reOrderItems = new List<ReOrderFoodItemsViewModel>();
            var quantityCheck = new QuantityViewModel();
            quantityCheck.Count = orderData.Count;
            quantityCheck.OrderKitchenIds = orderData.Where(o=>o.IsDeleted==false).Select(s => s.KitchenId).ToList();
            quantityCheck.OrderKitchen = orderData.Where(o => o.IsDeleted == false).Select(s => s.RestaurantNames).ToList();
            quantityCheck.IsAvailable = orderData.Where(o => o.IsDeleted == false && o.DealId == null)
                    .Any(r => r.LatestPrice == 0);
            if (quantityCheck.OrderKitchenIds.Distinct().Count() > 1 || quantityCheck.OrderKitchen.Distinct().Count() > 1)
            {
                quantityCheck.IsAvailable = true;
            }
            var dealsReOrder = new List<ReOrderDealsViewModel>();
            var dealitems = orderData.Where(o => o.IsDeleted == false && o.DealId != null).Select(d => d.DealId!.Value).Distinct().ToList();
            foreach (var item in dealitems)
            {
                var singleDeal = orderData
             .Where(o => o.DealId == item)
             .Select(o => new ReOrderDealsViewModel
             {
                DealId = o.DealId,
                 BasePrice = o.BasePrice,
                 DealtaxingViewModel = new ReOrderFoodItemTaxingViewModel
                 {
                     CategoryId = o.DealtaxingViewModel.CategoryId,
                     IsExclusive = o.DealtaxingViewModel.IsExclusive,
                     VatPercentage = o.DealtaxingViewModel.VatPercentage,
                 },
                 DealDiscountAmmount = o.DiscountValue,
                 IsDeleted = o.IsDeleted,
                 DealName = o.FoodName,
                 DealImageUrl = o.DealImageUrl,
                 ExpectedPickUpTime = o.ExpectedPickUpTime ?? TimeSpan.Zero,
                 ProductId = o.ProductId ?? Guid.Empty,
                 KitchenSideDiscount = (o.LatestPrice - o.DiscountValue) ?? 0,
                 Quantity = o.OrderQuantity,
                 RestaurantId = o.KitchenId,
                 Deals = dealVariants.Where(meal => meal.DealId == item)?.Select(meal => new ReOrderDealTypeViewModel
                 {
                     MealId = meal.MealId,
                     Quantity = meal.Quantity,
                     MealImageUrl = meal.MealImageUrl,
                     MealName = meal.MealName,
                     MealSizeVariant = meal.MealSizeVariant
                 }).ToList(),
                 DealTag = o.OrderDealTags.Where(tag => tag.DealId == item).Select(tag => new FoodItemTagViewModel
                 {
                     Id = ((DealTagViewModel)tag.DealTag)!.Id,
                     TagName = ((DealTagViewModel)tag.DealTag)!.TagName,
                     Color = ((DealTagViewModel)tag.DealTag)!.Color,
                     Icon = ((DealTagViewModel)tag.DealTag)!.Icon,
                 }).ToList()
             }).FirstOrDefault();
                dealsReOrder.Add(singleDeal);
            }
            foreach (var item in orderData.Where(o=>o.IsDeleted==false && o.DealId == null)) {
                var singleOrder = orderData
             .Where(o => o.ProductId == item.ProductId)
             .Select(o => new ReOrderFoodItemsViewModel
             {  // initial fixed values 
                 FoodName = o.FoodName,
                 ProductId = o.ProductId ?? Guid.Empty,
                 Quantity = o.OrderQuantity,
                 FoodItemSize = o.FoodItemSize,
                 FoodItemTag = foodItemsTag.Where(tag => tag.Id == o.ProductTagId).FirstOrDefault(),
                 ImageUrl = o.ImageUrl,
                 RestaurantId = o.KitchenId,
                 BasePrice = o.BasePrice,
                 // taxing Viewmodel
                 FoodItemTaxingViewModel = o.FoodItemTaxingViewModel,
                 KitchenSideDiscount = o.KitchenSideDiscount, // part of base price
                 //section model map
                 Sections = o.Sections?.Where(item => allSectionIds.Contains(item.SectionsId))
                         .Select(section => new ReOrderFoodItemSectionViewModel
                         {
                             Id = section.SectionsId,
                             FoodItemId = o.ProductId,
                             SectionTitle = section.OptionsName,
                             IsOptional = section.Optional,
                             CustomerSelectionCount = section.CustomerSelectionCount,
                             RestaurantSelectionCount = section.RestaurantSelectionCount,
                             BronzeSelectionCount = section.BronzeSelectionCount,
                             SectionOptions = section.SectionsOptionIds != null
                                  ? section.SectionsOptionIds.Where(opt => allOptionIds.Contains(opt.SectionsOptionId))
                                      .Select(opt => new ReOrderSectionOptionsViewModel
                                      {
                                          Id = opt.SectionsOptionId,
                                          SectionId = section.SectionsId,
                                          OptionName = opt.OptionsName,
                                          Price = opt.Price,
                                          CreditValue = opt.CreditValue,
                                          CreditType = opt.CreditType,
                                          DiscountValue = opt.DiscountValue,

                                      }).ToList() : null
                         }).ToList(),
             }).FirstOrDefault(); ;

                reOrderItems.Add(singleOrder);
             }

            result.ReOrderDeals = dealsReOrder;
            result.ReOrderItems = reOrderItems;
            result.QuantityViewModel = quantityCheck;

            return result;
        }
#endif
        public async Task<TopPicksLogs?>
             GetTopPickAsync(string Keyword, CancellationToken cancellationToken = default)
        {
            return await _context.TopPicksLogs.FirstOrDefaultAsync(
              cp => cp.Term == Keyword, cancellationToken);
        }
        public async Task<Deal?> GetDealAsync(Guid DealId, CancellationToken cancellationToken = default)
        {
           return await _context.Deals.Where(d=>d.Id== DealId).FirstOrDefaultAsync(cp => cp.Id == DealId, cancellationToken);
        }
#if OTHER_PROGRAM // stays out: another program's (OrderDeal.DealId/OrderDealDetails, Meal); built from CustomerRepository.OrderDealFoods.cs
        public async Task<OrderDealWithFoodsViewModel> GetOrderDealWithFoodsAsync(Guid DealId, CancellationToken cancellationToken = default)
        {
            var dealDetails = await _context.OrderDeals
                .Where(dd => dd.DealId == DealId)
                .Select(dd => new DealVariantDetailsViewModel
                {
                    DealId = (Guid)dd.DealId,
                    DealImageUrl = dd.ImageUrl,
                    DealName = dd.FoodName,
                    Deals = (List< DealTypeViewModel>?)dd.OrderDealDetails!.Select(d => new DealTypeViewModel
                    {
                        Meal = (MealViewModel)d.Meal,
                         MealName =d.Meal!.MealName,
                          MealSizeVariant = d.Meal.SizeVariant,
                           MealImageUrl = d.Meal.ImageUrl,
                        Set = d.Set,
                        Quantity = d.Quantity
                    }).ToList(),

                }).ToListAsync(cancellationToken);

            var orderFoodItems = await _context.OrderFoodItems
            .Where(f => f.OrderDealId == DealId)
            .Include(f => f.OrderFoodItemSections)
            .ThenInclude(f => f.OrderFoodItemSectionOptions)
            .Include(b => b.OrderDeal)
            .Select(foodItem => new FoodItemViewModel
            {
                FoodName = foodItem.FoodName,
                ImageUrl = foodItem.ImageUrl,
                ProductId = foodItem.FoodItemId,
                Type = foodItem.Type,
                BasePrice = foodItem.BasePrice,
                 KitchenSideDiscount  = foodItem.KitchenSideDiscount, // part of base price
                Sections = foodItem.OrderFoodItemSections != null && foodItem.OrderFoodItemSections.Any()
                    ? foodItem.OrderFoodItemSections
                     .Select(section => new SectionViewModel
                     {
                         Id = section.Id,
                         FoodItemId = foodItem.Id,
                         SectionTitle = section.SectionTitle,
                         IsOptional = section.IsOptional,
                         CustomerSelectionCount = section.CustomerSelectionCount,
                         RestaurantSelectionCount = 0,
                         BronzeSelectionCount = section.BronzeSelectionCount,
                         SectionOptions = section.OrderFoodItemSectionOptions != null && section.OrderFoodItemSectionOptions.Any()
                             ? section.OrderFoodItemSectionOptions.Select(opt => new SectionOptionViewModel
                             {
                                 Id = opt.Id,
                                 SectionId = opt.SectionId,
                                 OptionName = opt.OptionName,
                                 Price = opt.Price,
                                 CreditValue = opt.CreditValue,
                                 CreditType = opt.CreditType,
                                 IsDefaultSelected = opt.IsDefaultSelected,
                                 IsDeleted = opt.IsDefaultSelected,
                                 CreatedOn = DateTimeOffset.Now,
                                 AvailableCustomersViewModel = new AvailableCustomersViewModel
                                 {
                                    freeUsers = false,
                                    plusUsers = false,
                                    proUsers = false,
                                 },
                                 DiscountValue = opt.DiscountValue != null ? new SectionOptionDiscountViewModel
                                 {
                                     BadgeName = opt.DiscountValue.DiscountValue,
                                     DiscountValue = opt.DiscountValue.DiscountValue,
                                     IsPercentage = opt.DiscountValue.IsPercentage,
                                 } : null,
                                 OptionPlan = "",
                          
                             }).ToList()
                             : new List<SectionOptionViewModel>(),
                     }).ToList():null,
            })
            .ToListAsync(cancellationToken);
   
            var dealWithFoods = dealDetails
            .Select(dealDetail => new OrderDealWithFoodsViewModel
            {
                DealId = dealDetail.DealId,
                DealImageUrl = dealDetail.DealImageUrl,
                DealName = dealDetail.DealName,
                Deals = dealDetail.Deals,
                OrderFoodItems = orderFoodItems
            }).FirstOrDefault();

            return dealWithFoods;
        }
#endif
#if OTHER_PROGRAM // stays out: another program's (OrderDeal.OrderDealDetails, Meal); built from CustomerRepository.OrderDealVariants.cs
        public async Task<List<DealVariantDetailsViewModel>> GetOrderDealFoodsVariantDeatailAsync(Guid DealId, CancellationToken cancellationToken=default)
        {
            return await _context.OrderDeals
                .Where(d => d.DealId == DealId)
                .Select(d => new DealVariantDetailsViewModel
                {
                    DealId = d.DealId,
                    DealImageUrl = d.ImageUrl,
                    DealName = d.FoodName,
                    Deals = (List<DealTypeViewModel>?)d.OrderDealDetails.Select(m => new DealTypeViewModel
                    {
                         Meal = (MealViewModel)m.Meal,
                        MealName = m.MealName,
                        MealSizeVariant = m.Meal.SizeVariant,
                        MealImageUrl = m.Meal.ImageUrl,
                        Set = m.Set, 
                        Quantity = m.Quantity
                    }).ToList() 
                })
                .ToListAsync(cancellationToken);
        }
#endif
#if OTHER_PROGRAM // stays out: another program's (Deal.DealDetails, DealTags, DealAccessibilities, DealPricings); built from CustomerRepository.DealDetails.cs
        public async Task<DealsViewModel?> GetDealDetailsAsync(Guid DealId, CancellationToken cancellationToken = default)
        {
            return await _context.Deals.Where(d => d.Id == DealId)
                .Include(f => f.DealDetails)
                .Include(t=>t.DealTags)!
                .ThenInclude(t => t.DealTag)
               .Include(d => d.DealAccessibilities)
                .Include(d=>d.DealPricings)
                .Select(d => new DealsViewModel
                {
                    Id = d.Id,
                    DealImageUrl = d.ImageUrl,
                    DealName = d.DealName,
                    NonMemberPrice = d.DealPricings!.Select(x => new DealPricingPlatformDto
                    {
                        PricingPlatform = x.PricingPlatform,
                        DealPrice = x.DealPrice
                    }).ToList(),
                    PricingPlatform = d.PricingPlatform,
                    Type = d.Type,
                    Tag = new DealTagViewModel
                    {
                        TagName = d.DealTags.Select(tag=>tag.DealTag.TagName).FirstOrDefault()!,
                        Id = d.DealTags.Select(tag => tag.DealTag.Id).FirstOrDefault(),
                        Icon = d.DealTags.Select(tag => tag.DealTag.Icon).FirstOrDefault(),
                        Color = d.DealTags.Select(tag => tag.DealTag.Color).FirstOrDefault()!, 
                    },
                    DealDetails = d.DealDetails.Select(fi => new DealDetailsViewModel
                    {
                        FoodItemId = (Guid)fi.FoodItemId!,
                        SizeVariantMealCategory = (int)fi.SizeVariantMealCategory!,
                        Meal = new MealViewModel
                        {
                            Id = (Guid)fi.MealId!,
                            SizeVariant = fi.Meal!.SizeVariant,
                            MealCategory = fi.Meal.MealCategory,
                            MealName = fi.Meal!.MealName,
                            ImageUrl = fi.Meal.ImageUrl,
                            ImageName = fi.Meal.ImageName,
                            CreatedOnUtc = fi.Meal.CreatedOnUtc,
                            MealDescription = fi.Meal.MealDescription,
                            MealItemPerPerson = fi.Meal.MealItemPerPerson,
                            MealServieceType = fi.Meal.MealServieceType,
                            MealValidityPeriod = fi.Meal.MealValidityPeriod,
                            MealCalories = fi.Meal.MealCalories,
                        },
                        Set = fi.Set,
                        Quantity = fi.Quantity,
                        KitchenSideDiscount = fi.KitchenSideDiscount,
                        VatAmount = fi.VatAmount,
                        VatPercentage = fi.VatPercentage,
                    }).ToList(),
                    Status = d.Status,
                    TagLabel = d.TagLabel,
                    MaximumOrder = d.MaximumOrder,
                     ReminingRadius = d.ReminingRadius,
                      PriceBeforeDealDiscount = d.PriceBeforeDealDiscount,
                      RegualarDealPrice=d.RegualarDealPrice,
                      PercentDealPrice=d.PercentDealPrice,
                    Availability = d.Availability,
                    Delivery = d.Delivery,
                    TermsandCondition = d.TermsandCondition,
                    IsRequestedPriceGreater = d.IsRequestedPriceGreater,
                    CityAssignment  =d.CityAssignment,
                     DealAccessibility = new DealAccessibilityViewModel
                     {
                         AccessibilitySelection = d.DealAccessibilities.Select(a => a.AccessibilitySelection).FirstOrDefault(),
                         FreeUsersDiscount = d.DealAccessibilities.Select(a => a.FreeUsersDiscount).FirstOrDefault(),
                         PlusUsersDiscount = d.DealAccessibilities.Select(a => a.PlusUsersDiscount).FirstOrDefault(),
                         ProUsersDiscount = d.DealAccessibilities.Select(a => a.ProUsersDiscount).FirstOrDefault(),
                     }
                }).FirstOrDefaultAsync();
                    
        }
#endif
#if OTHER_PROGRAM // stays out: another program's (Deal.DealDetails, DealTags, DealPricings, DxPlatformType); built from source/.../CustomerRepository.cs
        public async Task<(List<CustomerSideDealsViewModel> data, int TotalRecords)> KitchenDealsAsync(Expression<Func<Deal, bool>> queryFilter,
           Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {

            var kitchenDeals = await _context.Deals
                .Where(queryFilter)
                .Include(f => f.DealDetails)
                .Include(t => t.DealTags)!
                .ThenInclude(t => t.DealTag)
               .Include(d => d.DealAccessibilities)
               .Include(d => d.DealPricings)
                .Select(d => new CustomerSideDealsViewModel
                {
                    Id = d.Id,
                    DealImageUrl = d.ImageUrl,
                    DealName = d.DealName,
                    PricingPlatform = (DxPlatformType?)d.PricingPlatform,
                    Type = d.Type,
                    Status = d.Status,
                    TagLabel = d.TagLabel
                })
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .OrderByDescending(d => d.Id)
                .ToListAsync();

            var totalRecords = await _context.Deals
                .Where(queryFilter)
                .CountAsync();

            return (kitchenDeals!, totalRecords);
        }
#endif
        public async Task<PaymentTransaction?> GetOrdersPaymentTransactionAsync(Guid Orderid, CancellationToken cancellationToken = default)
        {
            return await _context.PaymentTransactions.FirstOrDefaultAsync(p=>p.OrderId==Orderid, cancellationToken);
        }
        public async Task AddFavouriteKitchenAsync(FavouriteKitchen favouriteKitchen, CancellationToken cancellationToken)
        {
            await _context.FavouriteKitchens.AddAsync(favouriteKitchen, cancellationToken);
        }
      
        public async Task AddFavouriteFoodAsync(FavouriteFood favouriteFood, CancellationToken cancellationToken)
        {
            await _context.FavouriteFoods.AddAsync(favouriteFood, cancellationToken);
        }

        public async Task AddOrderDealAsync(OrderDeal orderDeal, CancellationToken cancellationToken = default)
        {
            await _context.OrderDeals.AddAsync(orderDeal, cancellationToken);
        }

        public async Task AddOrderFoodItemAsync(OrderFoodItems orderFoodItems, CancellationToken cancellationToken = default)
        {
            await _context.OrderFoodItems.AddAsync(orderFoodItems, cancellationToken);
        }

        public async Task AddOrderFoodItemImageAsync(OrderFoodItemImage orderFoodItemImage, CancellationToken cancellationToken = default)
        {
            await _context.OrderFoodItemImages.AddAsync(orderFoodItemImage, cancellationToken);
        }

        public async Task AddOrderFoodItemSectionAsync(OrderFoodItemSection orderFoodItemSection, CancellationToken cancellationToken)
        {
            await _context.OrderFoodItemSections.AddAsync(orderFoodItemSection, cancellationToken);
        }

        public async Task AddOrderFoodItemSectionsOptionAsync(OrderFoodItemSectionOption orderFoodItemSectionOption, CancellationToken cancellationToken = default)
        {
            await _context.OrderFoodItemSectionOptions.AddAsync(orderFoodItemSectionOption, cancellationToken);
        }

        public async Task CreateOrderTransactionAsync(PaymentTransaction paymentTransaction, CancellationToken cancellationToken = default)
        {
            await _context.PaymentTransactions.AddAsync(paymentTransaction, cancellationToken);
        }

        public async Task AddKitchenNotificationAsync(AppKitchenNotification kitchenNotification, CancellationToken cancellationToken)
        {
            await _context.AppKitchenNotifications.AddAsync(kitchenNotification, cancellationToken);
        }

        public async Task AddCustomerNotificationAsync(AppCustomerNotification customernNotification, CancellationToken cancellationToken)
        {
            await _context.AppCustomerNotifications.AddAsync(customernNotification, cancellationToken);
        }

        public async Task AddOrderReviewAsync(CustomerOrderReview review, CancellationToken cancellationToken)
        {
            await _context.CustomerOrderReviews.AddAsync(review, cancellationToken);
        }

        public async Task AddRiderReviewAsync(CustomerRiderReview review, CancellationToken cancellationToken)
        {
           await _context.CustomerRiderReviews.AddAsync(review, cancellationToken);
        }

        public async Task AddKitchenComplaintAsync(KitchenComplaint complaint, CancellationToken cancellationToken)
        {
           await _context.KitchenComplaints.AddAsync(complaint, cancellationToken);
        }

        public async Task AddRiderComplaintAsync(RiderComplaint complaint, CancellationToken cancellationToken)
        {
            await _context.RiderComplaints.AddAsync(complaint, cancellationToken);
        }

        public async Task AddClaimedPromotionsAsync(ClaimedPromotions claimedPromotions, CancellationToken cancellationToken)
        {
           await _context.ClaimedPromotions.AddAsync(claimedPromotions, cancellationToken);
        }

        public async Task AddCustomerAddressAsync(CustomerAddress customerAddress, CancellationToken cancellationToken)
        {
           await _context.CustomerAddresses.AddAsync(customerAddress, cancellationToken);
        }

        public async Task AcceptOrderRequestTimeAsync(OrderTimeRequest orderTimeRequest, CancellationToken cancellationToken)
        {
           await _context.OrderTimeRequests.AddAsync(orderTimeRequest, cancellationToken);
        }

        public async Task AddInviteFriendAsync(InviteFriend inviteFriend, CancellationToken cancellationToken)
        {
            await _context.InviteFriends.AddAsync(inviteFriend, cancellationToken);
        }

        public async Task AddTopPicksLogsAsync(TopPicksLogs topPicks, CancellationToken cancellationToken)
        {
            await _context.TopPicksLogs.AddAsync(topPicks, cancellationToken);
        }

        public async Task UpdateReadAllNotificationsAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
            _context.AppCustomerNotifications
          .Where(i => i.CustomerId == CustomerId && i.IsRead == false).ExecuteUpdate(s => s.SetProperty(u => u.IsRead, u => true));
        }

        public void UpdateNotificationAsync(AppCustomerNotification appCustomerNotification)
        {
            _context.AppCustomerNotifications.Update(appCustomerNotification);
        }

        public void UpdateOrderReviewAsync(CustomerOrderReview review)
        {
            _context.CustomerOrderReviews.Update(review);
        }

        public void UpdateRiderReviewAsync(CustomerRiderReview review)
        {
            _context.CustomerRiderReviews.Update(review);
        }

        public void UpdateCustomerAddressAsync(CustomerAddress customerAddress)
        {
            _context.CustomerAddresses.Update(customerAddress);
        }

        public void UpdateTopPicksLogsAsync(TopPicksLogs topPicksLogs)
        {
            _context.TopPicksLogs.Update(topPicksLogs);
        }

        public async Task DeleteOrderDetails_ReviewDetailsAsync(Guid customerId, CancellationToken cancellationToken)
        {
            List<Guid> AllOrderIds = await _context.Orders
                .Where(o => o.CustomerId == customerId)
                .Select(s => s.Id)
                .ToListAsync(cancellationToken);

            if (AllOrderIds.Any())
            {
                List<OrderFoodItems> AllOrderFoodItem = await _context.OrderFoodItems
                    .Where(o => AllOrderIds.Contains(o.OrderId))
                    .ToListAsync(cancellationToken);

                var AllOrderFoodItemIds = AllOrderFoodItem
                    .Select(s => s.Id)
                    .ToArray();

                var FoodItem = AllOrderFoodItem
                    .Select(s => s.FoodItemId)
                    .ToArray();
                if (AllOrderFoodItemIds.Any())
                {
                    var FoodItemImage = await _context.OrderFoodItemImages
                    .Where(o => FoodItem
                    .Contains(o.FoodItemId))
                    .Select(s => s.Path)
                    .ToArrayAsync(cancellationToken);

                    var AllOrderFoodSectionIds = await _context.OrderFoodItemSections
                    .Where(s => AllOrderFoodItemIds.Contains(s.OrderFoodItemId))
                    .Select(s => s.Id)
                    .ToArrayAsync(cancellationToken);

                    if (AllOrderFoodSectionIds.Any())
                    {
                        var sectionOptionIds = await _context.OrderFoodItemSectionOptions
                        .Where(o => AllOrderFoodSectionIds.Contains(o.OrderFoodItemSectionId))
                        .Select(opt => opt.Id)
                        .ToArrayAsync(cancellationToken);
                        if (sectionOptionIds.Any())
                        {
                            await _context.OrderFoodItemSectionOptions
                                .Where(p => sectionOptionIds
                                .Contains(p.Id))
                                .ExecuteDeleteAsync(cancellationToken);
                        }
                        await _context.OrderFoodItemSections.Where(p => AllOrderFoodSectionIds
                            .Contains(p.Id))
                            .ExecuteDeleteAsync(cancellationToken);
                    }
                    await _context.OrderFoodItemSections
                    .Where(p => AllOrderFoodItemIds
                        .Contains(p.OrderFoodItemId))
                        .ExecuteDeleteAsync(cancellationToken);
                    await _context.OrderFoodItems
                        .Where(p => AllOrderFoodItemIds
                        .Contains(p.Id))
                        .ExecuteDeleteAsync(cancellationToken);

                }

                // delete Review and replies To Review and their likes
                var AllReviewIds = await _context.CustomerOrderReviews
                .Where(o => AllOrderIds.Contains((Guid)o.OrderId!))
                .Select(s => s.Id)
                .ToListAsync(cancellationToken);

                if(AllReviewIds.Any())
                {
                    var AllReviewLikesIds = await _context.CustomerReviewToOrder_Likes
                        .Where(o => AllReviewIds.Contains(o.CustomerOrderReviewId))
                        .Select(s => s.Id)
                        .ToArrayAsync(cancellationToken);
                    if(AllReviewLikesIds.Any())
                    {
                        await _context.CustomerReviewToOrder_Likes
                        .Where(p => AllReviewLikesIds
                        .Contains(p.Id))
                        .ExecuteDeleteAsync(cancellationToken);
                    }

                    var AllReviewReplyIds = await _context.ReplyTo_CustomerReviewToOrders
                        .Where(o => AllReviewIds.Contains(o.CustomerOrderReviewId))
                        .Select(s => s.Id)
                        .ToArrayAsync(cancellationToken);

                    if (AllReviewReplyIds.Any())
                    {
                        var AllrReviewReplyLikeIds = await _context.ReplyTo_CustomerReviewToOrder_Likes
                            .Where(o => AllReviewReplyIds.Contains(o.ReplyTo_CustomerReviewToOrderId))
                            .Select(s => s.Id)
                            .ToArrayAsync(cancellationToken);
                        if (AllrReviewReplyLikeIds.Any())
                        {
                            await _context.ReplyTo_CustomerReviewToOrder_Likes
                                .Where(p => AllrReviewReplyLikeIds.Contains(p.Id))
                                .ExecuteDeleteAsync(cancellationToken);
                        }

                        await _context.ReplyTo_CustomerReviewToOrders
                        .Where(p => AllReviewReplyIds.Contains(p.Id))
                        .ExecuteDeleteAsync(cancellationToken);
                    }

                    await _context.CustomerOrderReviews
                        .Where(p => AllReviewIds.Contains(p.Id))
                        .ExecuteDeleteAsync(cancellationToken);
                }

                await _context.PaymentTransactions
                    .Where(pt => AllOrderIds.Contains((Guid)pt.OrderId!))
                    .ExecuteDeleteAsync(cancellationToken);

                await _context.Orders
                    .Where(p => AllOrderIds.Contains(p.Id))
                    .ExecuteDeleteAsync(cancellationToken);
            }


        }

        public async Task DeleteCustomerAddressesAsync(Guid CustomerId, CancellationToken cancellationToken)
        {
           await _context.CustomerAddresses.Where(i => i.CustomerId == CustomerId)
                .ExecuteDeleteAsync(cancellationToken);
        }
    }
}
