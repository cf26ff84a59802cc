using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Extensions;
using Solvono.Shared.Models.Pagination;
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using CustomerPromotionViewModel = Solvono.DataObject.DTOs.Customer.CustomerPromotionsDto.CustomerPromotionViewModel;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<(List<CustomerRiderReviewViewModel>, int)>
        GetPendingReviewsToRdersAsync(System.Linq.Expressions.Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<Order> query = _context.Orders.Where(queryFilter ?? (k=>true))
                                .ApplyTracking(asNoTracking)
                                .Include(r=>r.CustomerRiderReview)
                                    .Include(r=>r.Rider)
                                    .ThenInclude(r=>r.CustomerRiderReviews)
                                    .Include(r=>r.Rider)
                                    .ThenInclude(r=>r.User);

            query = orderBy != null ? orderBy(query) :
                                    query.OrderByDescending(k=>k.CreatedAt);

            int totalCount = await query.CountAsync(cancellationToken);

            if(totalCount == 0)
                return (new List<CustomerRiderReviewViewModel>(), totalCount);

            List<Order> orders =
                await query.ApplyPagination(validFilter)
                            .ToListAsync(cancellationToken);

            var riderIds = orders
                .Where(o => o.RiderId != null)
                .Select(o => o.RiderId!.Value)
                .Distinct()
                .ToList();

            var reviews = await _context.CustomerRiderReviews
                .Where(r => riderIds.Contains(r.RiderId))
                .ToListAsync(cancellationToken);

            var riderRatings = reviews
                .GroupBy(r => r.RiderId)
                .ToDictionary(g => g.Key, g => g.Average(x => (int)x.Rating));

            var riderRatedBy = reviews
                .GroupBy(r => r.RiderId)
                .ToDictionary(g => g.Key, g => g.Count());

            var list = orders.Select(order => order.Adapt<CustomerRiderReviewViewModel>()
                                                            .With(r => r.Rating = order.RiderId != null && 
                                                                                riderRatings.TryGetValue(order.RiderId.Value, out var avg) 
                                                                                ? (double?)avg 
                                                                                : null)
                                                            .With(r => r.RatedBy = order.RiderId != null && 
                                                                                riderRatedBy.TryGetValue(order.RiderId.Value, out var count) 
                                                                                ? count 
                                                                                : 0))
                                                    .ToList();

            return (list,totalCount);
        }
    
#if OTHER_PROGRAM // stays out: another program's (_customerPromotionRepository, EntityStatus, Kitchen.CoverPictureUri); called by nothing
        public async Task<(List<CustomerPromotionViewModel> Promotions ,int TotalCount)>
            GetCustomerPromotions(
                        Guid UserId,
                        Guid KithcenId,
                        PaginationFilter validFilter,
                        bool asNoTracking,
                        CancellationToken cancellationToken)
        {
            var CartPromotionsData = await
             _customerPromotionRepository.GetCartPromotionIds(UserId, KithcenId, cancellationToken);

            bool hasCart = CartPromotionsData != null;

            IQueryable<Promotion> query = _context.Promotions.Where(p => 
                                                        p.KitchenId == KithcenId &&
                                                        p.Status == EntityStatus.Active)
                                            .Include(p=>p.Kitchen);

            if (asNoTracking)
                query = query.AsNoTracking();


            if(hasCart) query = query.Where(p=>p.Id != CartPromotionsData.Item1);

            int TotalCount = await query.CountAsync(cancellationToken);

            List<CustomerPromotionViewModel> promotions =
                await query.Select(p => new CustomerPromotionViewModel 
                                        {
                                            Title = p.Title,
                                            PictureUri = p.PictureUri,
                                            EndDate = p.EndDate,
                                            DiscountPercentage = p.DiscountPercentage,
                                            KitchenName = p.Kitchen.Name,
                                            KitchenImageUri = p.Kitchen.CoverPictureUri,
                                        })
                            .Page(validFilter)
                            .ToListAsync(cancellationToken);

            return (promotions, TotalCount);
        }
#endif
    }
}
