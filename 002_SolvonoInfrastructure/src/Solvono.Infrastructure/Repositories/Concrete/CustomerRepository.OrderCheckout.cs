using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Solvono.Infrastructure.Data;
using Solvono.DataObject.DTOs.Customer;
using Microsoft.Extensions.Options;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Notifcation;
using static System.Net.WebRequestMethods;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
#if OTHER_PROGRAM // stays out: another program's (Kitchen.KitchenSchedule, FoodItem.KitchenId, SizeVariant.Price/DiscountPrice/AddonPrice, ServiceFeesObject); built from CustomerRepository.VariantPrice.cs
        public async Task<VariantDetailsViewModel?> GetVariantPriceAsync(Guid kitchenId, Guid foodId, Guid sizeVariantId, CancellationToken cancellationToken = default)
        {
            // 1. Fetch Kitchen
            Kitchen? kitchen = await _context.Kitchens.Include(k => k.KitchenSchedule).FirstOrDefaultAsync(k => k.Id == kitchenId);
            if (kitchen is null)
                return new VariantDetailsViewModel { Status = ResponseMessage.Kitchen_NotFound };

            // 2. Prepare base query
            var query = from fi in _context.FoodItems
                        from sv in _context.SizeVariants
                        where fi.Id == foodId && sv.Id == sizeVariantId && fi.KitchenId == kitchenId
                        select new VariantDetailsViewModel
                        {
                            FoodItemId = fi.Id,
                            SizeVariantId = sv.Id,
                            VariantPrice = sv.Price,
                            VariantDiscountAmount = sv.DiscountPrice,
                            AddonPrice = sv.AddonPrice
                        };

            // 3. Get raw variant first (to check discount info in-memory)
            VariantDetailsViewModel? variant = await query.FirstOrDefaultAsync(cancellationToken);
            if (variant is null)
                return new VariantDetailsViewModel { Status = ResponseMessage.FoodItem_NotFoundInKitchen };

            // 4. Apply discount-derived values in memory
            variant.VariantDiscountAmount = (variant.VariantDiscountAmount == 0) ? variant.VariantPrice : variant.VariantDiscountAmount;
            variant.VariantDiscountPercentage = (variant.VariantPrice == 0) ? variant.VariantDiscountAmount : ((variant.VariantPrice - variant.VariantDiscountAmount) / variant.VariantPrice) * 100;
            variant.VariantTotalAmount = variant.VariantDiscountAmount + (variant.AddonPrice ?? 0);

            // 5. Kitchen latitude/longitude
            string? longitudeLatitude = await GetKitchenLocationAsync(kitchenId, cancellationToken);

            ServiceFeesObject serviceFee = await GetKitchenServiceFeesAsync(kitchenId);

            int prepTimeRequired = await GetKitchenPrepTimeAsync(kitchenId, cancellationToken);

            bool isKitchenCurrentlyOpen = HelperMethods.IsKitchenCurrentlyOpen(kitchen.KitchenSchedule);

            variant.KitchenOpenStatus = serviceFee.KitchenOpenStatus;
            variant.KitchenPrepTimeClose = serviceFee.KitchenPrepTimeClose;

            variant.ServiceFees = serviceFee.ServiceFeeDelivery;
            variant.AggregatorFees = serviceFee.ServiceFeeAggregator;
            variant.Status = ResponseMessage.Success;
            return variant;
        }
#endif

        public async Task<CreateOrderFoodItemSectionViewModel> GetFoodSectionWithOptionAsync(Guid FoodSectionOptionId, CancellationToken cancellationToken = default)
        {
            return await _context.FoodItemSectionOptions
                .Include(fso => fso.FoodItemSection)
                .Where(fso => fso.Id == FoodSectionOptionId)
                .Select(sec => new CreateOrderFoodItemSectionViewModel
                {
                    Id = sec.FoodItemSection.Id,
                    Title = sec.FoodItemSection.Title,
                    SectionType = sec.FoodItemSection.SectionType,
                    IsRequired = sec.FoodItemSection.IsRequired,
                    HasPrice = sec.FoodItemSection.HasPrice,
                    OptionTitle = sec.Title,
                    OptionAmount = sec.Amount
                })
                .FirstOrDefaultAsync(cancellationToken) ?? new CreateOrderFoodItemSectionViewModel();
        }

        public async Task<KitchenZoneDataViewModel> GetKitchenServiceFeesAsync(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            string? KitchenLongitudeLatitude = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => k.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);

            if (string.IsNullOrEmpty(KitchenLongitudeLatitude))
                return new KitchenZoneDataViewModel();

            KitchenZoneDataViewModel kitchenServiceFees = new KitchenZoneDataViewModel();

            string[] kitchenCoordinates = KitchenLongitudeLatitude.Trim().Split(',');
            double kitchenLatitude = double.Parse(kitchenCoordinates[0]);
            double kitchenLongitude = double.Parse(kitchenCoordinates[1]);

            var GeofenceValues = (await _context.Geofences.Include(k => k.Coordinates.OrderBy(c => c.Id)).Where(c => c.Status == Solvono.Shared.Enums.GlobalEnums.Status.Active).ToListAsync(cancellationToken)).Where(geofence => ZoneVerifyHelper.IsInsidePolygon(geofence.Coordinates.Select(cc => (cc.Lattitude, cc.Longitude)).ToList(), kitchenLatitude, kitchenLongitude)).Select(geofence =>
            {
                double geofenceLatitude = geofence.Coordinates.Average(c => c.Lattitude);
                double geofenceLongitude = geofence.Coordinates.Average(c => c.Longitude);

                return new
                {
                    GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                    GeofenceKitchenFeeCommission = geofence.KitchenCommission,
                    GeofenceRiderFeeCommission = geofence.RiderCommission,
                    Distance = ZoneVerifyHelper.HaversineDistance(kitchenLatitude, kitchenLongitude, geofenceLatitude, geofenceLongitude)
                };
            }).OrderBy(x => x.Distance).FirstOrDefault();

            if (GeofenceValues != null)
            {
                kitchenServiceFees.ServiceFeeCommission = GeofenceValues.GeofenceServiceFeeCommission;
                kitchenServiceFees.KitchenCommission = GeofenceValues.GeofenceKitchenFeeCommission;
                kitchenServiceFees.RiderCommission = GeofenceValues.GeofenceRiderFeeCommission;
            }

            return kitchenServiceFees;
        }

#if OTHER_PROGRAM // stays out: another program's (Kitchen.Geofence, DeliveryApproach, DeliveryApproachType); built from DorviVio.Infrastructure/.../CustomerRepository.cs
        public async Task<KitchenDeliveryTypeWithServiceFeeViewModel> GetKitchensDeliveryTypeWithServiceFeeAsync(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            string? KitchenLongitudeLatitude = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => k.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);
            KitchenDeliveryTypeWithServiceFeeViewModel kitchen = await _context.Kitchens.Include(k => k.Geofence).Where(k => k.Id == KitchenId).Select(k => new KitchenDeliveryTypeWithServiceFeeViewModel()
            {
                DeliveryApproach = k.DeliveryApproach
            }).FirstOrDefaultAsync(cancellationToken);

            if (string.IsNullOrEmpty(KitchenLongitudeLatitude))
                return new KitchenDeliveryTypeWithServiceFeeViewModel();

            string[] kitchenCoordinates = KitchenLongitudeLatitude.Trim().Split(',');
            double kitchenLatitude = double.Parse(kitchenCoordinates[0]);
            double kitchenLongitude = double.Parse(kitchenCoordinates[1]);

            var GeofenceValues = (await _context.Geofences.Include(k => k.Coordinates).Where(c => c.Status == Solvono.Shared.Enums.GlobalEnums.Status.Active && c.Coordinates.Any(cc => cc.Lattitude >= kitchenLatitude && cc.Longitude >= kitchenLongitude)).ToListAsync(cancellationToken)).Select(geofence =>
            {
                double geofenceLatitude = geofence.Coordinates.Average(c => c.Lattitude);
                double geofenceLongitude = geofence.Coordinates.Average(c => c.Longitude);

                return new
                {
                    GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                    GeofenceKitchenFeeCommission = geofence.KitchenCommission,
                    GeofenceRiderFeeCommission = geofence.RiderCommission,
                    Distance = ZoneVerifyHelper.HaversineDistance(kitchenLatitude, kitchenLongitude, geofenceLatitude, geofenceLongitude)
                };
            }).OrderBy(x => x.Distance).FirstOrDefault();

            if (GeofenceValues != null)
            {
                kitchen.ServiceFeeCollection = GeofenceValues.GeofenceKitchenFeeCommission;
                kitchen.ServiceFeeNonCollection = GeofenceValues.GeofenceServiceFeeCommission;
            }

            if (kitchen.DeliveryApproach == DeliveryApproachType.ShowCash)
            {
                kitchen.DeliveryApproachStr = "cash delivery";
            }
            else if (kitchen.DeliveryApproach == DeliveryApproachType.HideCash)
            {
                kitchen.DeliveryApproachStr = "card delivery";
            }
            else if (kitchen.DeliveryApproach == DeliveryApproachType.ShowAndHideCash)
            {
                kitchen.DeliveryApproachStr = "cash and card delivery";
            }
            return kitchen;
        }
#endif

        public async Task<OrderPromoViewModel> GetPromoAsync(Guid PromoId, CancellationToken cancellationToken = default)
        {
            return await _context.Promotions
                .Where(p => p.Id == PromoId)
                .Select(s => new OrderPromoViewModel()
                {
                    ForUsers = s.ForUsers,
                    StartDate = s.StartDate,
                    EndDate = s.EndDate,
                    Is_Percentage = s.Is_Percentage,
                    Discount = s.Discount,
                    MinBasketValue = s.MinBasketValue
                }).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<string> GetPreviousTransactionIncoiveId(CancellationToken cancellationToken = default)
        {

            var TransactionInvoice = await _context.PaymentTransactions.OrderByDescending(order => order.TransactionDate)
               .Select(order => order.InvoiceId).FirstOrDefaultAsync(cancellationToken);


            if (string.IsNullOrEmpty(TransactionInvoice))
                return "SOLVONO-TRN-INV-000";
            else
                return TransactionInvoice;

        }

        public async Task<string> GetPreviousOrderIncoiveId(CancellationToken cancellationToken = default)
        {

            var OrderInvoice = await _context.Orders.OrderByDescending(order => order.CreatedAt)
               .Select(order => order.InvoiceNo).FirstOrDefaultAsync(cancellationToken);


            if (string.IsNullOrEmpty(OrderInvoice))
                return "SOLVONO-ORDER-INV-000";
            else
                return OrderInvoice;


        }

        public async Task<AppPromotion_StatusViewModel> GetPromoAsync(string PromoCode, CancellationToken cancellationToken = default)
        {
            return await _context.Promotions.Include(p => p.ClaimedPromotions)
                .Where(r => r.PromoCode == PromoCode)
                .Select(p => new AppPromotion_StatusViewModel()
                {
                    Id = p.Id,
                    Is_Percentage = p.Is_Percentage,
                    Discount = p.Discount,
                    PromoQuantity = p.PromoQuantity,
                    MinBasketValue = p.MinBasketValue,
                    Status = p.Status,
                    ClaimsCount = p.ClaimedPromotions.Count()
                }).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<bool> GetPromoAppliedAsync(Guid userId, Guid promotionId, CancellationToken cancellationToken = default)
        {
            return await _context.ClaimedPromotions.AnyAsync(cp => cp.Customer.UserId == userId && cp.PromotionId == promotionId, cancellationToken);
        }

        public async Task<Order?> GetOrderAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            return await _context.Orders.FirstOrDefaultAsync(cp => cp.Id == OrderId, cancellationToken);
        }

        public async Task<OrderTimeRequest?> OrderTimeRequestAcceptAsync(Guid OrderTimeRequestId, CancellationToken cancellationToken = default)
        {
            return await _context.OrderTimeRequests.FirstOrDefaultAsync(cp => cp.Id == OrderTimeRequestId, cancellationToken);
        }

        public async Task<TimeReqeustAcceptKitchen?> GetOrderKitchenDetails(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            return await _context.Kitchens.Include(p => p.User)
                .Where(r => r.Id == KitchenId)
                .Select(p=>new TimeReqeustAcceptKitchen
                {
                    Send_Push=p.User.Send_Push,
                    DeviceToken=p.DeviceToken
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<ReviewNotificationViewModel?> GetKitchenDetailsByOrderIdAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            return await _context.Orders.Include(p => p.Kitchen.User)
                .Where(r => r.Id == OrderId)
                .Select(p => new ReviewNotificationViewModel
                {
                    Id = p.Id,
                    Send_Push = p.Kitchen.User.Send_Push,
                    DeviceToken = p.Kitchen.DeviceToken
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<ReviewNotificationViewModel?> GetRiderDetailsByOrderIdAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            return await _context.Orders.Include(p => p.Rider.User)
                .Where(r => r.Id == OrderId)
                .Select(p => new ReviewNotificationViewModel
                {
                    Id = p.Id,
                    Send_Push = p.Rider.User.Send_Push,
                    DeviceToken = p.Rider.DeviceToken
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<(List<CustomerPromotionViewModel>, int)> GetPromotionsAsync(Guid UserId, Guid KithcenId, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var decisionTable = _context.ClaimedPromotions
            .Where(cp => cp.Customer.UserId == UserId && cp.Promotion.KitchenId == KithcenId).Select(cp => cp.PromotionId);

            var promotions = _context.Promotions
            .Where(p => !decisionTable.Contains(p.Id) && p.StartDate <= DateTime.Today && p.EndDate >= DateTime.Today && p.Status == Solvono.Shared.Enums.GlobalEnums.OfferStatus.Active && p.KitchenId == KithcenId
            && ((p.ForUsers == Solvono.Shared.Enums.PromoForUsers.New && !decisionTable.Any()) ||
                            (p.ForUsers == Solvono.Shared.Enums.PromoForUsers.Existing && decisionTable.Any()) ||
                            p.ForUsers == Solvono.Shared.Enums.PromoForUsers.Both));
            List<CustomerPromotionViewModel> data = await promotions
            .Select(p => new CustomerPromotionViewModel
            {
                Id = p.Id,
                ImageUrl = p.PictureUri,
                PromoCode = p.PromoCode,
                Is_Percentage = p.Is_Percentage,
                Discount = p.Discount,
                MinBasketValue = p.MinBasketValue,
                Title = p.Title,
                Description = p.Description
            }).GetPagedAsync(validFilter.PageNumber, validFilter.PageSize, asNoTracking, cancellationToken);

            int previousClaimCount = await _context.ClaimedPromotions.AsNoTracking().CountAsync(cp => cp.Customer.UserId == UserId && cp.Promotion.KitchenId == KithcenId, cancellationToken);

            if (previousClaimCount > 0)
            {
                await _context.Promotions
                .Where(p => p.StartDate <= DateTime.Today
                            && p.EndDate >= DateTime.Today
                            && p.Status == Solvono.Shared.Enums.GlobalEnums.OfferStatus.Active
                            && p.KitchenId == KithcenId
                            && (p.ForUsers == Solvono.Shared.Enums.PromoForUsers.Existing || p.ForUsers == Solvono.Shared.Enums.PromoForUsers.Both)
                && decisionTable.Contains(p.Id))
                .Select(p => new CustomerPromotionViewModel
                {
                    Id = p.Id,
                    ImageUrl = p.PictureUri,
                    PromoCode = p.PromoCode,
                    Is_Percentage = p.Is_Percentage,
                    Discount = p.Discount,
                    MinBasketValue = p.MinBasketValue,
                    Title = p.Title,
                    Description = p.Description
                }).GetPagedAsync(validFilter.PageNumber, validFilter.PageSize, asNoTracking, cancellationToken);
            }

            return (data, await promotions.CountAsync(cancellationToken));
        }

        public async Task<List<PreviousOrderSizeVariantsViewModel>> GetSizeVariantsExistsAsync(Guid OrderId, CancellationToken cancellationToken)
        {   
            var sizeVariantIds = await _context.OrderFoodItems.Where(ofi => ofi.OrderId == OrderId)
            .Select(ofi => ofi.SizeVariantId)
            .Distinct().ToListAsync(cancellationToken);

            var sizeVariantAvailability = new HashSet<Guid>(
                await _context.SizeVariants
                .Where(sv => sizeVariantIds.Contains(sv.Id))
                .Select(sv => sv.Id)
                .ToListAsync(cancellationToken)
            );

            var foodItemSectionIds = new HashSet<Guid>(
               await _context.OrderFoodItems
               .Where(ofi => ofi.OrderId == OrderId)
               .SelectMany(ofi => ofi.OrderFoodItemSections)
               .Select(ofs => ofs.FoodItemSectionId).ToListAsync(cancellationToken)
            );

            var sectionAvailability = new HashSet<Guid>(
                await _context.FoodItemSections
                .Where(sec => foodItemSectionIds.Contains(sec.Id))
                .Select(sec => sec.Id)
                .ToListAsync(cancellationToken)
            );

            var optionAvailability = new HashSet<Guid>(
                 await _context.FoodItemSectionOptions
                .Where(opt => foodItemSectionIds.Contains(opt.FoodItemSectionId))
                .Select(opt => opt.Id)
                .ToListAsync(cancellationToken)
            );

            // Step 2: Fetch order food items + sections + options
            return await _context.OrderFoodItems
                .Where(ofi => ofi.OrderId == OrderId)
                .Select(ofi => new PreviousOrderSizeVariantsViewModel
                {
                    KitchenId = ofi.Order.KitchenId,
                    FoodItemId = ofi.FoodItemId,
                    SizeVariantId = ofi.SizeVariantId,
                    Quantity = ofi.Quantity,
                    SpecialInstructions = ofi.Notes,
                    IsAvailableNow = sizeVariantAvailability.Contains(ofi.SizeVariantId),
                    Sections = ofi.OrderFoodItemSections.Select(order_sec => new PrevOrderSectionViewModel
                    {
                        FoodItemSectionId = order_sec.FoodItemSectionId,
                        IsSectionAvailable = sectionAvailability.Contains(order_sec.FoodItemSectionId),
                        Options = order_sec.OrderFoodItemSectionOptions.Select(order_opt => new PrevOrderOptionViewModel
                        {
                            FoodItemSectionOptionId = order_opt.FoodItemSectionOptionId,
                            IsOptionAvailable = optionAvailability.Contains(order_opt.FoodItemSectionOptionId)
                        }).ToList()
                    }).ToList()
                }).ToListAsync(cancellationToken);
        }
    
    }
}
