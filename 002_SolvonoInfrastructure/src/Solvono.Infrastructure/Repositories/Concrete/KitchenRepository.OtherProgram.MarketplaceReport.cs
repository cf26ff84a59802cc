/*
 * Builds a kitchen's report and a deal's results view for KitchenRepository, reading through the
 * shared _context with tracking turned off. The kitchen report first loads one projected row of
 * profile, media, location and branding data. It then uses the isMarketPlace flag to count the
 * kitchen's orders in a date window, work out delivered and canceled shares, revenue, ticket
 * counts and a rating breakdown, and packs everything into a dynamic ExpandoObject. On the
 * non-marketplace path the rating breakdown comes from the private helper
 * GetKitchenRatingsAnalysisAsync. The deal method loads a deal and its kitchen's desk orders,
 * splits purchase points into paid and unpaid totals, and maps the figures onto a DealsViewModel.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Kitchen.Deal;
using Solvono.DataObject.DTOs.Kitchen.Drawer;
using Solvono.DataObject.DTOs.Payment_Payout;
using Solvono.DataObject.DTOs.SuperAdmin.AssignRole;
using Solvono.DataObject.DTOs.SuperAdmin.Dishes;
using Solvono.DataObject.DTOs.SuperAdmin.KitchenAdmin;
using Solvono.DataObject.DTOs.SuperAdmin.KitchenOrder;
using Solvono.DataObject.DTOs.SuperAdmin.Order;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Marketplace.Entities;
using Solvono.DataObject.Shared;
using Solvono.Infrastructure.Context;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Dynamic;
using System.Linq.Expressions;
using static Solvono.DataObject.Shared.Enums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Returns an empty ExpandoObject when no kitchen has the given id; otherwise the result
        /// carries Info, Assets, Location, OpeningFormat, OrdersSummary and RatingsOrders. Both
        /// branches build the same shape and differ only in how requestId narrows orders, how
        /// ratings are gathered and which complaints are counted.
        /// </summary>
        public async Task<ExpandoObject> GetKitchenReportAnalysisAsync(Guid id, Guid? requestId, DateTime? start, DateTime? end, bool isMarketPlace, CancellationToken cancellationToken = default)
        {
            // 1️⃣ Kitchen info
            var kitchenRow = await _context.Kitchens
                .AsNoTracking()
                .Include(k => k.JoinRequest)
                .Where(k => k.Id == id)
                .Select(k => new
                {
                    Info = new
                    {
                        k.Id,
                        k.Name,
                        k.Description,
                        k.TotalCommissionRate,
                        k.Type,
                        k.JoinRequest.User.Email,
                        k.JoinRequest.User.PhoneNumber,
                        k.JoinRequest.ProvinceId,
                        k.JoinRequest.RegionId,
                        // ── New location fields ──────────────────────────────────
                        k.JoinRequest.City,
                        k.JoinRequest.Country,
                        k.JoinRequest.Street,
                        k.JoinRequest.BuildingNumber,
                        k.JoinRequest.ApartmentNumber,
                        k.JoinRequest.PostalCode,
                        k.JoinRequest.Latitude,
                        k.JoinRequest.Longitude,
                        // ── Opening format ───────────────────────────────────────
                        k.JoinRequest.KitchenProfile.OpeningFormat,
                        // ── Legacy / extended fields ─────────────────────────────
                        k.JoinRequest.KitchenProfile.DeliveryRadiusKm,
                        k.JoinRequest.KitchenProfile.StreetAddress,
                        k.JoinRequest.KitchenProfile.YearsExperience,
                        k.IsVerified,
                        k.JoinRequest.CreatedAt,

                        // Profile / company fields from JoinRequest.KitchenProfile
                        CompanyProfile_ManagerName = k.JoinRequest.KitchenProfile.ManagerName,
                        CompanyProfile_ManagerNumber = k.JoinRequest.KitchenProfile.ManagerNumber,
                        CompanyProfile_ResponsiblePerson = k.JoinRequest.KitchenProfile.ResponsiblePerson,
                        CompanyProfile_Region = k.JoinRequest.KitchenProfile.Region,
                    },
                    Media = new
                    {
                        k.JoinRequest.KitchenProfile.LogoUrl,
                        k.JoinRequest.KitchenProfile.CoverImageUrl,
                        k.JoinRequest.KitchenProfile.IntroVideoUrl
                    },
                    Location = new
                    {
                        Country = k.JoinRequest.Country != null ? k.JoinRequest.Country.Name : null,
                        Province = k.JoinRequest.Province != null ? k.JoinRequest.Province.Name : null,
                        Region = k.JoinRequest.Region != null ? k.JoinRequest.Region.Name : null
                    },
                    Branding = (from kb in _context.KitchenBranding
                                where kb.KitchenId == k.Id
                                select new
                                {
                                    // Branding is a correlated subquery. It is null when the
                                    // kitchen has no KitchenBranding row, and when several exist
                                    // FirstOrDefault picks one with no ordering applied. Reels and
                                    // AboutUsImages are URL lists from the branding's child
                                    // tables, and AsSplitQuery lets such collections load in
                                    // separate SQL statements instead of one joined result.
                                    Menu = kb.MenuUrl,
                                    AboutUsVideo = kb.AboutUsVideoUrl,
                                    Reels = _context.KitchenBrandingReels
                                    .Where(r => r.BrandingId == kb.Id)
                                    .Select(r => r.ReelUrl)
                                    .ToList(),
                                    AboutUsImages = _context.KitchenBrandingImages
                                    .Where(r => r.BrandingId == kb.Id)
                                    .Select(r => r.ImageUrl)
                                    .ToList(),
                                    Logo = kb.LogoUrl
                                }).FirstOrDefault()
                }).AsSplitQuery()
                .FirstOrDefaultAsync(cancellationToken);

            // Returning here means no order, rating or complaint queries run for an unknown
            // kitchen.
            if (kitchenRow == null)
                return new ExpandoObject();

            // 2️⃣ Orders
            if(isMarketPlace)
            {
                // Queries are composed as IQueryable and only reach the database at each
                // CountAsync or SumAsync below, so every filter added before then is part of the
                // executed SQL.
                var ordersQuery = _context.KitchenMarketPlaceOrders
                   .AsNoTracking()
                   .Include(x => x.Reports)
                   .Where(x => x.KitchenId == id);
                if (requestId != null)
                {
                    // In the marketplace path the ticket match goes through the linked customer
                    // order's reports rather than the kitchen order's own Reports.
                    ordersQuery = ordersQuery.Where(k => k.CustomerOrder.Reports.Any(k => k.TicketId == requestId));
                }

                // With no start date the window is the current UTC calendar month, matched on
                // month and year; otherwise it runs from start to end inclusive on CreatedAt. For
                // example, an end of 31 March 00:00 leaves out orders created later that day.
                ordersQuery = start == null
                    ? ordersQuery.Where(x => x.CreatedAt.Month == DateTime.UtcNow.Month && x.CreatedAt.Year == DateTime.UtcNow.Year)
                    : ordersQuery.Where(x => x.CreatedAt >= start &&
                                             x.CreatedAt <= end);

                // total is the size of the filtered window and is the denominator for both
                // percentages; the delivered and canceled queries reuse the same filters.
                var total = await ordersQuery.CountAsync(cancellationToken);

                // Status is compared through its integer value against
                // KitchenOrderStatus.Completed; orders in any other status count toward total but
                // not toward Delivered.
                var deliveredQuery = ordersQuery.Where(x =>
                    (int)x.Status == (int)KitchenOrderStatus.Completed);

                var canceledQuery = ordersQuery.Where(x =>
                    (int)x.Status == (int)KitchenOrderStatus.Canceled);

                // GroupBy(_ => 1) puts every matching review in one group so the average, the
                // count and the per-star counts come from a single query. With no reviews there is
                // no group, FirstOrDefaultAsync yields null and the zero-filled DTO with all five
                // star keys is used instead. Reviews here are matched on the marketplace order's
                // kitchen and are not narrowed by the date window or requestId.
                var ratingsAnalysis = await _context.CustomerOrderReviews
                    .AsNoTracking()
                    .Where(r => r.MarketPlaceOrder.KitchenId == id)
                    .GroupBy(_ => 1)
                    .Select(group => new AverageRatingDto
                    {
                        AverageRating = group.Average(r => r.Rating),
                        TotalReviews = group.Count(),
                        RatingStars = new Dictionary<string, int>
                        {
                            { "TotalOne", group.Count(r => r.Rating == 1) },
                            { "TotalTwo", group.Count(r => r.Rating == 2) },
                            { "TotalThree", group.Count(r => r.Rating == 3) },
                            { "TotalFour", group.Count(r => r.Rating == 4) },
                            { "TotalFive", group.Count(r => r.Rating == 5) },
                        },
                    })
                   .FirstOrDefaultAsync(cancellationToken) ?? new AverageRatingDto
                   {
                       AverageRating = 0,
                       TotalReviews = 0,
                       RatingStars = new Dictionary<string, int>
                       {
                           { "TotalOne", 0 }, { "TotalTwo", 0 },
                           { "TotalThree", 0 }, { "TotalFour", 0 },
                           { "TotalFive", 0 }
                       }
                   };

                // Each await runs its own query in turn on the same context, which does not allow
                // parallel operations. Percentages are rounded to two places: 13 delivered out of
                // 40 gives 13 / 40 × 100 = 32.5. AverageOrderValue is delivered revenue divided by
                // delivered count, so 650 over 13 orders gives 50, and it is 0 when nothing was
                // delivered. The ticket count ignores the date window and counts complaints whose
                // marketplace order belongs to this kitchen and is in Paid status.
                var ordersSummary = new
                {
                    Total = total,
                    Delivered = await deliveredQuery.CountAsync(cancellationToken),
                    DeliverdPercentage = total == 0 ? 0 : Math.Round(((double)await deliveredQuery.CountAsync(cancellationToken) / total) * 100, 2),
                    Canceled = await canceledQuery.CountAsync(cancellationToken),
                    CanceledPercentage = total == 0 ? 0 : Math.Round(((double)await canceledQuery.CountAsync(cancellationToken) / total) * 100, 2),
                    Revenue = await deliveredQuery.SumAsync(k => k.TotalPrice, cancellationToken),
                    totalTicketIssued = await _context.Complaints.AsNoTracking().CountAsync(k => k.KitchenMarketPlaceOrder.KitchenId == id && k.Status != null && k.KitchenMarketPlaceOrder.Status == KitchenOrderStatus.Paid, cancellationToken),
                    AverageOrderValue = await deliveredQuery.CountAsync(cancellationToken) == 0 ? 0 : (await deliveredQuery.SumAsync(k => k.TotalPrice, cancellationToken) / deliveredQuery.Count())
                };

                // 3️⃣ Final Expando
                dynamic result = new ExpandoObject();
                // Info is the projected anonymous object itself, so its property names, including
                // the CompanyProfile_ prefixed ones, become the keys callers read.
                result.Info = kitchenRow.Info;
                result.Assets = new
                {
                    Logo = kitchenRow.Media.LogoUrl,
                    CoverImage = kitchenRow.Media.CoverImageUrl,
                    IntroVideo = kitchenRow.Media.IntroVideoUrl,
                    Branding = kitchenRow.Branding
                };
                result.Location = kitchenRow.Location;
                // OpeningFormat also stays inside Info; this line copies it to the top level of
                // the result.
                result.OpeningFormat = kitchenRow.Info.OpeningFormat;
                result.OrdersSummary = ordersSummary;
                result.RatingsOrders = ratingsAnalysis;
                return result;
            }
            else
            {
                // This branch queries the same KitchenMarketPlaceOrders set. It differs in
                // matching requestId against the order's own Reports, in where ratings come from
                // and in the complaint filter.
                var ordersQuery = _context.KitchenMarketPlaceOrders
                  .AsNoTracking()
                  .Include(x => x.Reports)
                  .Where(x => x.KitchenId == id);
                if (requestId != null)
                {
                    ordersQuery = ordersQuery.Where(k => k.Reports.Any(k => k.TicketId == requestId));
                }

                ordersQuery = start == null
                    ? ordersQuery.Where(x => x.CreatedAt.Month == DateTime.UtcNow.Month && x.CreatedAt.Year == DateTime.UtcNow.Year)
                    : ordersQuery.Where(x => x.CreatedAt >= start &&
                                             x.CreatedAt <= end);
                var total = await ordersQuery.CountAsync(cancellationToken);

                var deliveredQuery = ordersQuery.Where(x =>
                    (int)x.Status == (int)KitchenOrderStatus.Completed);

                var canceledQuery = ordersQuery.Where(x =>
                    (int)x.Status == (int)KitchenOrderStatus.Canceled);

                // Ratings come from the helper, which matches reviews on the review's own
                // KitchenId or, when that is null, on its order's kitchen.
                var ratingsAnalysis = await GetKitchenRatingsAnalysisAsync(id, cancellationToken);

                // Holds the same figures as the marketplace summary except totalTicketIssued. Here
                // that counts complaints filed directly against this kitchen with status
                // Submitted, again regardless of the date window.
                var ordersSummary = new
                {
                    Total = total,
                    Delivered = await deliveredQuery.CountAsync(cancellationToken),
                    DeliverdPercentage = total == 0 ? 0 : Math.Round(((double)await deliveredQuery.CountAsync(cancellationToken) / total) * 100, 2),
                    Canceled = await canceledQuery.CountAsync(cancellationToken),
                    CanceledPercentage = total == 0 ? 0 : Math.Round(((double)await canceledQuery.CountAsync(cancellationToken) / total) * 100, 2),
                    Revenue = await deliveredQuery.SumAsync(k => k.TotalPrice, cancellationToken),
                    totalTicketIssued = await _context.Complaints.AsNoTracking().CountAsync(k => k.KitchenId == id && k.Status != null && k.Status == TicketStatus.Submitted, cancellationToken),
                    AverageOrderValue = await deliveredQuery.CountAsync(cancellationToken) == 0 ? 0 : (await deliveredQuery.SumAsync(k => k.TotalPrice, cancellationToken) / deliveredQuery.Count())
                };

                // 3️⃣ Final Expando
                dynamic result = new ExpandoObject();
                result.Info = kitchenRow.Info;
                result.Assets = new
                {
                    Logo = kitchenRow.Media.LogoUrl,
                    CoverImage = kitchenRow.Media.CoverImageUrl,
                    IntroVideo = kitchenRow.Media.IntroVideoUrl,
                    Branding = kitchenRow.Branding
                };
                result.Location = kitchenRow.Location;
                result.OpeningFormat = kitchenRow.Info.OpeningFormat;
                result.OrdersSummary = ordersSummary;
                result.RatingsOrders = ratingsAnalysis;
                return result;
            }
        }

        /// <summary>
        /// Aggregates every review tied to the kitchen, with no date filter, into one
        /// AverageRatingDto. Because of the conditional in Where, a review's own KitchenId takes
        /// precedence, so a review whose KitchenId names another kitchen is excluded even if its
        /// order belongs to this one. With no reviews the result has AverageRating 0, TotalReviews
        /// 0 and each star key at 0.
        /// </summary>
        private async Task<AverageRatingDto> GetKitchenRatingsAnalysisAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerOrderReviews
                .AsNoTracking()
                .Where(r => r.KitchenId != null ? r.KitchenId == id : r.Order.KitchenId == id)
                .GroupBy(_ => 1)
                .Select(group => new AverageRatingDto
                {
                    AverageRating = group.Average(r => r.Rating),
                    TotalReviews = group.Count(),
                    RatingStars = new Dictionary<string, int>
                    {
                        { "TotalOne", group.Count(r => r.Rating == 1) },
                        { "TotalTwo", group.Count(r => r.Rating == 2) },
                        { "TotalThree", group.Count(r => r.Rating == 3) },
                        { "TotalFour", group.Count(r => r.Rating == 4) },
                        { "TotalFive", group.Count(r => r.Rating == 5) },
                    },
                })
               .FirstOrDefaultAsync(cancellationToken) ?? new AverageRatingDto
               {
                   AverageRating = 0,
                   TotalReviews = 0,
                   RatingStars = new Dictionary<string, int>
                   {
                       { "TotalOne", 0 }, { "TotalTwo", 0 },
                       { "TotalThree", 0 }, { "TotalFour", 0 },
                       { "TotalFive", 0 }
                   }
               };
        }

        /// <summary>
        /// Builds the results view for one deal and converts its daily time window into the
        /// TimeZone passed in. The deal is looked up by DealId with no null check, so the later
        /// member access on deal relies on the id existing.
        /// </summary>
        public async Task<DealsViewModel> GetKitchenDealResultsAsync(Guid DealId, string TimeZone, CancellationToken cancellationToken = default)

        {
            var deal = await _context.KitchenDesksDeals
    .Include(k => k.Kitchen).ThenInclude(k => k.Branding)
    .AsNoTracking()
    .FirstOrDefaultAsync(k => k.Id == DealId, cancellationToken);


            // The filter matches on the deal's kitchen, so every desk order of that kitchen is
            // loaded, and only while the deal's status is Active. For any other status the list is
            // empty and the sold count and both point totals are 0.
            var dealOrders = await _context.KitchenDeskOrders
    .Include(o => o.Kitchen)
    .ThenInclude(o => o.Branding)
    .Where(o => o.KitchenId == deal.KitchenId && deal.Status == DealStatus.Active)
    .ToListAsync(cancellationToken);

            // soldCount sums quantities, so one order of 3 items counts as 3.
            var soldCount = dealOrders.Sum(o => o.Quantity);
            decimal bookedForDealPoints = 0;
            decimal pendingForDealPoints = 0;

            foreach (var order in dealOrders)
            {
                // Points for one unit depend on the order's operating model, passed as its integer
                // value, and on the kitchen's TotalCommissionRate. Multiplying by Quantity gives
                // the order's total, which goes to the booked sum when ISPaid is true and to the
                // pending sum otherwise.
                decimal points = PointsCalculations.CalculatePurchasePoints((int)order.OperatingModel, order.Kitchen.TotalCommissionRate);
                points *= order.Quantity;
                if (order.ISPaid)
                    bookedForDealPoints += points;
                else
                    pendingForDealPoints += points;
            }
            // Remaining points subtract both paid and unpaid points from the deal's point price
            // and can go negative: a price of 500 with 120 booked and 30 pending leaves 500 − 120
            // − 30 = 350.
            decimal remainingPoints = deal.PricePerDealInPoints - bookedForDealPoints - pendingForDealPoints;
            // platformCharge and vatAmount are fixed values here and only feed totalPrice.
            var platformCharge = 10;
            var vatAmount = 12;
            var totalPrice = bookedForDealPoints + platformCharge + vatAmount;
            // totalPrice is bookedForDealPoints plus both fixed values, so remainingCurrency
            // always comes out as 10 + 12 = 22, whatever was booked.
            decimal remainingCurrency = totalPrice - bookedForDealPoints;
            var dealItemHidden = bookedForDealPoints;
            // dealItemHidden ends up as the smaller of booked points and remaining points. With
            // 120 booked and 350 remaining it stays 120; with 400 booked and 100 remaining it
            // becomes 100.
            if (dealItemHidden > remainingPoints)
            {
                dealItemHidden = remainingPoints;
            }

            // Price, DealServiceCharges and DealVat are literal values, not derived from the deal.
            // FromTime and ToTime treat the stored times as UTC and convert them via
            // FindSystemTimeZoneById, which throws for an unknown TimeZone id. RemainingCount
            // subtracts sold from CountOfDealItems and may be negative, while RemainedForDeal
            // shows "Sold Out" at zero or below and otherwise a text such as "Left 13" for 20
            // items with 7 sold. RecurrenceDays are joined with '-'.
            return new DealsViewModel
            {
                Price = "5 SAR",
                DealType = deal.isMystery ? Solvono.DataObject.Shared.Enums.MealsDealType.Mystery.ToString() : Solvono.DataObject.Shared.Enums.MealsDealType.Classic.ToString(),
                KitchenBranding = (from kb in _context.KitchenBranding
                                   where kb.KitchenId == deal.KitchenId
                                   select new
                                   {

                                       // KitchenBranding is an anonymous object from a query that
                                       // runs synchronously at FirstOrDefault, and it is null when
                                       // the kitchen has no branding row. Because deal is already
                                       // loaded, deal.Kitchen.Name and deal.NameEn enter the query
                                       // as plain values alongside the branding's reels, images
                                       // and logo.
                                       Reels = _context.KitchenBrandingReels
                                       .Where(r => r.BrandingId == kb.Id)
                                       .Select(r => r.ReelUrl)
                                       .ToList(),
                                       AboutUsImages = _context.KitchenBrandingImages
                                       .Where(r => r.BrandingId == kb.Id)
                                       .Select(r => r.ImageUrl)
                                       .ToList(),
                                       Logo = kb.LogoUrl,
                                       Name = deal.Kitchen.Name,
                                       DealName = deal.NameEn
                                   }).FirstOrDefault(),
                PricePerDealInPoints = deal.PricePerDealInPoints,
                Id = deal.Id,
                StartDate = deal.StartDate,
                EndDate = deal.EndDate,
                FromTime = TimeZoneInfo.ConvertTimeFromUtc(deal.FromTime, TimeZoneInfo.FindSystemTimeZoneById(TimeZone)),
                ToTime = TimeZoneInfo.ConvertTimeFromUtc(deal.ToTime, TimeZoneInfo.FindSystemTimeZoneById(TimeZone)),
                RecurrenceDays = string.Join('-', deal.RecurrenceDays),
                KitchenId = deal.KitchenId,
                SoldCount = soldCount,
                RemainingCount = deal.CountOfDealItems - soldCount,
                KitchenName = deal.Kitchen.Name,
                BookedForDealPoints = bookedForDealPoints,
                PendingForDealPoints = pendingForDealPoints,
                RemainingPoints = remainingPoints,
                DealPointsHidden = dealItemHidden,
                DealServiceCharges = 10,
                DealVat = 1.2,
                DealImage = deal.Picture,
                RemainedForDeal = deal.CountOfDealItems - soldCount <= 0 ? "Sold Out" : $"Left {deal.CountOfDealItems - soldCount}",
                RemainingDealCurrency = remainingCurrency
            };

        }
    }
}
