using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Customer;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<(List<PopularFoodsViewModel>, int)> PopularFoodsAsync()
        {
            return default;
        }

        public async Task<VariantDetailsViewModel> GetVariantPriceAsync(Guid kitchenId, Guid foodId, Guid sizeVariantId, CancellationToken cancellationToken)
        {
            return await _context.SizeVariants
            .Where(s => s.FoodItem.Category.KitchenId == kitchenId && s.FoodItemId == foodId && s.Id == sizeVariantId)
            .Select(s => new VariantDetailsViewModel
            {
                FoodName = s.FoodItem.Name,
                DiscountType = s.FoodItem.DiscountType,
                Discount = s.FoodItem.Discount,
                GstTaxPercentage = s.FoodItem.GstTaxPercentage,
                Is_FreeDelivery = s.FoodItem.Is_FreeDelivery,
                SizeVariantName = s.Name,
                Amount = s.Amount,
                Images = s.FoodItem.FoodItem_Images.Any() ?
                s.FoodItem.FoodItem_Images.Where(img => !_context.OrderFoodItemImages.Any(fi => fi.FoodItemId == img.FoodItemId && fi.Path == img.Path)).Select(img => new VariantDetailsImagesViewModel
                {
                    Image = img.Path

                }).ToList() : new List<VariantDetailsImagesViewModel>()
            })
            .FirstOrDefaultAsync(cancellationToken);

        }

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        public async Task<(List<CustomerSideDealsViewModel>, int)> GetCustomerSideAssignedDeal(bool asNoTracking, Expression<Func<Deal, Boolean>> queryFilter, CancellationToken cancellationToken, Func<IQueryable<Deal>, IOrderedQueryable<Deal>>? orderBy = null, PaginationFilter validFilter = null)
        {
            var response = GetActiveDealQuery(asNoTracking);

            if (queryFilter != null)
            {
                response = response.Where(queryFilter);
            }

            var skip = (validFilter.PageNumber - 1) * validFilter.PageSize;

            var TotalRecords = await response.GroupBy(d => d.Id)
                                .CountAsync(cancellationToken);

            if (orderBy != null)
            {
                var deals = await orderBy(response)
                    .GroupBy(d => d.Id)
                    .Select(g => g.First())
                    .Skip(skip)
                    .Take(validFilter.PageSize)
                    .ToListAsync(cancellationToken);

                List<CustomerSideDealsViewModel> viewModels = await ProcessCustomerDealQuery(deals);

                return (viewModels, TotalRecords);
            }

            else
            {
                var deals = await response.OrderByDescending(d => d.Id)
                   .GroupBy(d => d.Id)
                   .Select(g => g.First())
                   .Skip(skip)
                   .Take(validFilter.PageSize)
                   .ToListAsync(cancellationToken);

                List<CustomerSideDealsViewModel> viewModels = await ProcessCustomerDealQuery(deals);

                return (viewModels, TotalRecords);

            }
        }
#endif

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        public async Task<(List<CustomerSideDealsViewModel> viewModels, int TotalRecords)> GetRecommendedDeals(bool asNoTracking, CancellationToken cancellationToken, PaginationFilter validFilter)
        {
            var response = GetActiveDealQuery(asNoTracking);

            var skip = (validFilter.PageNumber - 1) * validFilter.PageSize;

            var TotalRecords = await response.GroupBy(d => d.Id)
                                .CountAsync(cancellationToken);

            var recommendedDeals = await response.Where(d => d.Deal_MenuItems.SelectMany(d => d.Deal_MenuItem_SizeVariants).Average(avg => avg.Discount) > 25
            && d.DealRedeems.Count() > 10)
            .OrderByDescending(d => d.DealRedeems.Count())
            .GroupBy(d => d.Id)
            .Select(g => g.First())
            .Skip(skip)
            .Take(validFilter.PageSize)
            .ToListAsync(cancellationToken);

            if (recommendedDeals.Count == 0)
            {
                recommendedDeals = await response.OrderByDescending(d => d.DealRedeems.Count())
                .GroupBy(d => d.Id)
                .Select(g => g.First())
                .Skip(skip)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);

                var viewmodelForDeal_1 = await ProcessCustomerDealQuery(recommendedDeals);

                return (viewmodelForDeal_1, TotalRecords);

            }

            var viewmodelForDeal = await ProcessCustomerDealQuery(recommendedDeals);

            return (viewmodelForDeal, TotalRecords);

        }
#endif

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        public async Task<(List<CustomerSideDealsViewModel>, int)> GetAvailableDeals(bool asNoTracking, Expression<Func<Deal, Boolean>> queryFilter, CancellationToken cancellationToken, Func<IQueryable<Deal>, IOrderedQueryable<Deal>>? orderBy = null, PaginationFilter validFilter = null)
        {
            var dealSource = _context.Deals.AsQueryable();

            if (queryFilter != null)
            {
                dealSource = dealSource.Where(queryFilter);
            }

            var query = from deal in dealSource
                        join kitchen in _context.Kitchens on deal.KitchenId equals kitchen.Id
                        join user in _context.Users on kitchen.UserId equals user.Id
                        join menuItem in _context.Deal_MenuItems on deal.Id equals menuItem.DealId
                        join sizeVariant in _context.Deal_MenuItem_SizeVariants on menuItem.Id equals sizeVariant.DealMenuItemId
                        where deal.EndDate >= DateTime.UtcNow && user.KitchenCustomer.BlockStatus == BlockStatus.Available && kitchen.IsDelete == false
                        select new
                        {
                            deal.Id,
                            deal.DiscountType,
                            deal.Discount,
                            deal.StartDate,
                            deal.EndDate,
                            deal.IsTemporary,
                            deal.IsFreeDelivery,
                            deal.KitchenId,
                            KitchenName = kitchen.Name,
                            Is_Default = kitchen.Default,
                            deal.Image_Path,
                            AverageRating = deal.DealRatings.Any() ? Math.Round(deal.DealRatings.Select(dr => dr.Rating).Average(), 1) : 0.0,
                            IsReated = _context.DealRatings.Any(dr => dr.DealId == deal.Id && dr.CustomerId == user.KitchenCustomer.Id),
                            DealRedeemCount = deal.DealRedeems.Count,
                            DealAmount = menuItem.DealAmount,
                            Discount_Pct_Total = menuItem.Deal_MenuItem_SizeVariants.Count > 0
                    ? Math.Round((menuItem.Deal_MenuItem_SizeVariants.Sum(s => s.Amount - (s.Amount * s.Discount) / 100)) / menuItem.Deal_MenuItem_SizeVariants.Count, 2)
                    : 0m,
                            deal.CreatedDate
                        };

            var totalRecords = await query.GroupBy(d => d.Id)
                                .CountAsync(cancellationToken);

            var skip = (validFilter.PageNumber - 1) * validFilter.PageSize;

            if (orderBy != null)
            {
                var result = orderBy(query.Select(s => new Deal { Id = s.Id, CreatedDate = s.CreatedDate })).AsQueryable();
                var filterResult = result.Join(
                                                        query,
                                                        r => r.Id,
                                                        q => q.Id,
                                                        (r, q) => new
                                                        { CreatedDate = r.CreatedDate, Data = q }
                                                         ).Skip(skip)
                                                        .Take(validFilter.PageSize);

                var deals = await filterResult
                    .Select(g => new CustomerSideDealsViewModel
                    {
                        DealId = g.Data.Id,
                        DiscountType = g.Data.DiscountType,
                        DiscountValue = g.Data.Discount,
                        StartDate = g.Data.StartDate,
                        EndDate = g.Data.EndDate,
                        IsTemporary = g.Data.IsTemporary,
                        Is_FreeDelivery = g.Data.IsFreeDelivery,
                        KitchenId = g.Data.KitchenId,
                        KitchenName = g.Data.KitchenName,
                        Is_Default = g.Data.Is_Default,
                        AverageRating = g.Data.AverageRating,
                        IsRated = g.Data.IsReated,
                        RedeemCount = g.Data.DealRedeemCount,
                        TotalDealPrice = g.Data.DealAmount,
                        DiscountPercentage = g.Data.Discount_Pct_Total,
                        DealImage = g.Data.Image_Path != null ? _cloudStorage.CreateSignedUrl(PathingUrlOptions.CompletePath(_systemConfigSetting.AzureBucketDealsBasePath, g.Data.Image_Path), _systemConfigSetting) : string.Empty,
                    })
                    .ToListAsync(cancellationToken);

                return (deals, totalRecords);
            }
            else
            {
                var deals = await query.OrderByDescending(c => c.Id)
                           .Skip(skip)
                           .Take(validFilter.PageSize)
                           .Select(s => new CustomerSideDealsViewModel
                           {
                               DealId = s.Id,
                               DiscountType = s.DiscountType,
                               DiscountValue = s.Discount,
                               StartDate = s.StartDate,
                               EndDate = s.EndDate,
                               IsTemporary = s.IsTemporary,
                               Is_FreeDelivery = s.IsFreeDelivery,
                               KitchenId = s.KitchenId,
                               KitchenName = s.KitchenName,
                               Is_Default = s.Is_Default,
                               AverageRating = s.AverageRating,
                               IsRated = s.IsReated,
                               RedeemCount = s.DealRedeemCount,
                               TotalDealPrice = s.DealAmount,
                               DiscountPercentage = s.Discount_Pct_Total,
                               DealImage = s.Image_Path != null ? _cloudStorage.CreateSignedUrl(PathingUrlOptions.CompletePath(_systemConfigSetting.AzureBucketDealsBasePath, s.Image_Path), _systemConfigSetting) : string.Empty,
                           })
                           .ToListAsync(cancellationToken);

                return (deals, totalRecords);
            }
        }
#endif

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        private async Task<List<CustomerSideDealsViewModel>> ProcessCustomerDealQuery(List<Deal> deals)
        {
            var viewmodelForDeal = new List<CustomerSideDealsViewModel>();
            foreach (var del in deals)
            {
                var d = await _context.Deals
                    .Where(s => s.Id == del.Id)
                    .Select(s => new CustomerSideDealsViewModel
                    {
                        DealId = s.Id,
                        DiscountType = s.DiscountType,
                        DiscountValue = s.Discount,
                        StartDate = s.StartDate,
                        EndDate = s.EndDate,
                        IsTemporary = s.IsTemporary,
                        Is_FreeDelivery = s.IsFreeDelivery,
                        KitchenId = s.KitchenId,
                        KitchenName = s.Kitchen.Name,
                        Is_Default = s.Kitchen.Default,
                        DealImage = s.Image_Path != null ? _cloudStorage.CreateSignedUrl(PathingUrlOptions.CompletePath(_systemConfigSetting.AzureBucketDealsBasePath, s.Image_Path), _systemConfigSetting) : string.Empty,
                        AverageRating = s.DealRatings.Any() ? Math.Round(s.DealRatings.Select(dr => dr.Rating).Average(), 1) : 0.0,
                        IsRated = _context.DealRatings.Any(dr => dr.DealId == s.Id && dr.CustomerId == s.CreatedBy),
                        RedeemCount = s.DealRedeems.Count,
                        TotalDealPrice = s.Deal_MenuItems.Select(s => s.DealAmount).FirstOrDefault(),
                        DiscountPercentage = s.Deal_MenuItems.SelectMany(s => s.Deal_MenuItem_SizeVariants).Average(avg => avg.Discount)
                    })
                    .FirstOrDefaultAsync();

                if (d != null)
                {
                    viewmodelForDeal.Add(d);
                }
            }

            return viewmodelForDeal;
        }
#endif

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        private async Task<List<CustomerSideDealsViewModel>> ProcessAnonymousCustomerDealQuery(IQueryable<Deal> deals)
        {

            var viewmodelForDeal = new List<CustomerSideDealsViewModel>();

            foreach (var del in deals)
            {
                var d = await _context.Deals
                    .Where(s => s.Id == del.Id)
                    .Select(s => new CustomerSideDealsViewModel
                    {
                        DealId = s.Id,
                        DiscountType = s.DiscountType,
                        DiscountValue = s.Discount,
                        StartDate = s.StartDate,
                        EndDate = s.EndDate,
                        IsTemporary = s.IsTemporary,
                        Is_FreeDelivery = s.IsFreeDelivery,
                        KitchenId = s.KitchenId,
                        KitchenName = s.Kitchen.Name,
                        Is_Default = s.Kitchen.Default,
                        DealImage = s.Image_Path != null ? _cloudStorage.CreateSignedUrl(PathingUrlOptions.CompletePath(_systemConfigSetting.AzureBucketDealsBasePath, s.Image_Path), _systemConfigSetting) : string.Empty,
                        AverageRating = s.DealRatings.Any() ? Math.Round(s.DealRatings.Select(dr => dr.Rating).Average(), 1) : 0.0,
                        IsRated = false,
                        RedeemCount = s.DealRedeems.Count,
                        TotalDealPrice = s.Deal_MenuItems.Select(s => s.DealAmount).FirstOrDefault(),
                        DiscountPercentage = s.Deal_MenuItems.SelectMany(s => s.Deal_MenuItem_SizeVariants).Average(avg => avg.Discount)
                    })
                    .FirstOrDefaultAsync();

                if (d != null)
                {
                    viewmodelForDeal.Add(d);
                }
            }

            return viewmodelForDeal;
        }
#endif

#if OTHER_PROGRAM // stays out: another program's deals (Deal_MenuItems, DealRedeems, DealRatings, _cloudStorage); called by nothing
        private IQueryable<Deal> GetActiveDealQuery(bool asNoTracking)
        {
            var currentDateTime = DateTime.UtcNow;

            var response = _context.Deals.Where(d => d.EndDate >= currentDateTime &&
                             d.Kitchen.IsDelete == false).AsQueryable();

            if (asNoTracking)
                response = response.AsNoTracking();

            return response;
        }
#endif
    }
}
