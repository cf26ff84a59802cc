/*
 * Reads for public screens that join several tables at once, projecting straight into view models
 * inside the database query. The paged lists share one pattern: build a filtered, ordered query,
 * count it for the total, take one page with ApplyPagination, then pass each stored image path
 * through the object storage service's GetObject. The class extends GenericRepository over
 * SolvonoInfo, so the inherited SaveChangesAsync persists what the Update methods below stage.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Banner;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Faq;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    // Answers the public (signed-out) screens: combinations of several tables, not one
    public class PublicRepository(ApplicationDbContext context, IObjectStorageService objectStorageService) : GenericRepository<SolvonoInfo>(context), IPublicRepository
    {
        /// <summary>
        /// Kept as a separate field because the base class holds its context privately; both fields
        /// refer to the same instance.
        /// </summary>
        private readonly ApplicationDbContext _context = context;
        private readonly IObjectStorageService _objectStorageService = objectStorageService;

        #region Foods

        /// <summary>
        /// Returns one page of matching foods together with the count of all matches, so callers
        /// can work out how many pages there are.
        /// </summary>
        public async Task<(List<FindFoodsViewModel>, int)> FindFoodsAsync(FindFoodDto findFoodDto, PaginationFilter validFilter, CancellationToken cancellationToken = default)
        {
            // Only active items that are not out of stock are ever listed.
            var query = _context.FoodItems.AsNoTracking().Where(f => f.Status == Status.Active && !f.Is_OutofStock);
            if (!string.IsNullOrWhiteSpace(findFoodDto.Keyword))
            {
                // The keyword is trimmed and lowered, then compared against lowered columns, so "
                // Pizza " matches a name like "Veg PIZZA". A null description or null keywords are
                // skipped rather than lowered.
                var keyword = findFoodDto.Keyword.Trim().ToLower();
                query = query.Where(f => f.Name.ToLower().Contains(keyword)
                    || (f.Description != null && f.Description.ToLower().Contains(keyword))
                    || (f.Keywords != null && f.Keywords.ToLower().Contains(keyword)));
            }

            // Counted before paging, so the total covers every page.
            int totalRecords = await query.CountAsync(cancellationToken);
            // Sorting by name before Skip and Take gives the pages a defined order. Image is the
            // first image path returned, and Price is the lowest size-variant amount, or the
            // type's default when a food has no variants.
            var foods = await query.OrderBy(f => f.Name).ApplyPagination(validFilter)
                .Select(f => new FindFoodsViewModel
                {
                    Id = f.Id,
                    Name = f.Name,
                    Description = f.Description,
                    Image = f.FoodItem_Images.Select(i => i.Path).FirstOrDefault(),
                    Price = f.SizeVariants.OrderBy(s => s.Amount).Select(s => s.Amount).FirstOrDefault(),
                    KitchenId = f.Category.KitchenId,
                    KitchenName = f.Category.Kitchen.Name
                }).ToListAsync(cancellationToken);

            // Runs in memory after the query. Empty paths become "" and every other path goes
            // through GetObject, with one call per item.
            foods.ForEach(f => f.Image = string.IsNullOrEmpty(f.Image) ? "" : _objectStorageService.GetObject(f.Image, 30));
            return (foods, totalRecords);
        }

        /// <summary>
        /// Here orderBy is an already ordered query over FoodItems, not a function. When it is
        /// given, it replaces the default source, and the filter is applied on top of it.
        /// </summary>
        public async Task<(List<TopPicksViewModel>, int)> GeTopPicksAsync(Expression<Func<FoodItem, bool>> queryFilter, IOrderedQueryable<FoodItem> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // The default ranking counts the order-line rows that reference each food, with the
            // most ordered first. The default filter keeps active foods only.
            var query = (orderBy ?? _context.FoodItems.OrderByDescending(f => _context.OrderFoodItems.Count(o => o.FoodItemId == f.Id)))
                .Where(queryFilter ?? (f => f.Status == Status.Active))
                .ApplyTracking(asNoTracking);

            int totalRecords = await query.CountAsync(cancellationToken);
            // OrdersCount repeats the ranking subquery, so under the default ordering each pick
            // shows the number it was ranked by.
            var foods = await query.ApplyPagination(validFilter)
                .Select(f => new TopPicksViewModel
                {
                    Id = f.Id,
                    Name = f.Name,
                    Image = f.FoodItem_Images.Select(i => i.Path).FirstOrDefault(),
                    Price = f.SizeVariants.OrderBy(s => s.Amount).Select(s => s.Amount).FirstOrDefault(),
                    KitchenId = f.Category.KitchenId,
                    KitchenName = f.Category.Kitchen.Name,
                    OrdersCount = _context.OrderFoodItems.Count(o => o.FoodItemId == f.Id)
                }).ToListAsync(cancellationToken);

            foods.ForEach(f => f.Image = string.IsNullOrEmpty(f.Image) ? "" : _objectStorageService.GetObject(f.Image, 30));
            return (foods, totalRecords);
        }

        /// <summary>
        /// An overload of FindFoodsAsync for deals. It keeps only IsActive deals unless a filter is
        /// given, and puts the highest discount first unless orderBy is given. The filter and
        /// tracking are applied before the ordering.
        /// </summary>
        public async Task<(List<BigSaleViewModel>, int)> FindFoodsAsync(Expression<Func<Deal, bool>> queryFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<Deal> query = _context.Deals.Where(queryFilter ?? (d => d.IsActive)).ApplyTracking(asNoTracking);
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(d => d.Discount);

            int totalRecords = await query.CountAsync(cancellationToken);
            var deals = await query.ApplyPagination(validFilter)
                .Select(d => new BigSaleViewModel
                {
                    Id = d.Id,
                    Name = d.Name,
                    Image = d.Image,
                    Discount = d.Discount,
                    KitchenId = d.KitchenId,
                    KitchenName = d.Kitchen.Name
                }).ToListAsync(cancellationToken);

            deals.ForEach(d => d.Image = string.IsNullOrEmpty(d.Image) ? "" : _objectStorageService.GetObject(d.Image, 30));
            return (deals, totalRecords);
        }

        #endregion

        #region Kitchens, users, riders

        /// <summary>
        /// Reads the LongitudeLatitude text of the customer's default address, found through the
        /// customer's UserId. Returns null when there is no such address.
        /// </summary>
        public async Task<string> GetCustomerLongitudeLatitudeAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerAddresses.AsNoTracking()
                .Where(a => a.Customer.UserId == UserId && a.IsDefault)
                .Select(a => a.LongitudeLatitude)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Unlike the other reads, these three are tracked, so a returned entity can be changed and
        /// passed to the matching Update method.
        /// </summary>
        public async Task<User> GetUserAsync(Guid UserId, CancellationToken cancellationToken = default)
            => await _context.Users.FirstOrDefaultAsync(u => u.Id == UserId, cancellationToken);

        public async Task<Kitchen> GetKitchenAsync(Guid KitchenId, CancellationToken cancellationToken = default)
            => await _context.Kitchens.FirstOrDefaultAsync(k => k.Id == KitchenId, cancellationToken);

        public async Task<Rider> GetRiderAsync(Guid RiderId, CancellationToken cancellationToken = default)
            => await _context.Riders.FirstOrDefaultAsync(r => r.Id == RiderId, cancellationToken);

        /// <summary>
        /// Returns an anonymous object typed as dynamic, so callers reach its members by name at
        /// run time. Returns null for an unknown id.
        /// </summary>
        public async Task<dynamic> GetKitchenDetailsAsync(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            // Images, timings and categories are pulled in the same query as nested lists.
            var kitchen = await _context.Kitchens.AsNoTracking()
                .Where(k => k.Id == KitchenId)
                .Select(k => new
                {
                    k.Id,
                    k.Name,
                    k.Biography,
                    k.Image,
                    k.Address,
                    k.City,
                    k.Country,
                    k.LongitudeLatitude,
                    k.DeliveryType,
                    k.FreeDelivery,
                    k.DineIn,
                    k.IsAvailable,
                    Images = k.KitchenImages.Select(i => i.Path).ToList(),
                    Timings = k.KitchenTimings.Select(t => new { t.DayOfWeek, t.SpecificDate, t.OpeningTime, t.ClosingTime, t.Status }).ToList(),
                    Categories = k.Categories.Select(c => new { c.Id, c.Name }).ToList()
                })
                .FirstOrDefaultAsync(cancellationToken);
            if (kitchen == null) return null;

            // A with-expression copies the anonymous object with Image and Images replaced by
            // GetObject results, and carries every other member over. Unlike Image, the gallery
            // paths go to GetObject without an empty check.
            return kitchen with
            {
                Image = string.IsNullOrEmpty(kitchen.Image) ? "" : _objectStorageService.GetObject(kitchen.Image, 30),
                Images = kitchen.Images.Select(path => _objectStorageService.GetObject(path, 30)).ToList()
            };
        }

        /// <summary>
        /// Finds one image for a user whatever their role, and returns null when the user does not
        /// exist.
        /// </summary>
        public async Task<string> GetImageForUserAsync(Guid userId, CancellationToken cancellationToken)
        {
            // Kitchen and rider images come through navigations, while customer and admin images
            // come through subqueries on UserId. Each is null when the related row is missing.
            var user = await _context.Users.AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => new
                {
                    KitchenImage = u.Kitchens.Select(k => k.Image).FirstOrDefault(),
                    RiderImage = u.Rider.Image,
                    CustomerImage = _context.Customers.Where(c => c.UserId == u.Id).Select(c => c.Image).FirstOrDefault(),
                    AdminImage = _context.UserDetails.Where(d => d.UserId == u.Id).Select(d => d.Image).FirstOrDefault()
                })
                .FirstOrDefaultAsync(cancellationToken);
            if (user == null) return null;

            // The precedence is kitchen, rider, customer, then admin. Because ?? skips only null,
            // an empty string higher up still stops the chain and ends as "".
            var image = user.KitchenImage ?? user.RiderImage ?? user.CustomerImage ?? user.AdminImage;
            return string.IsNullOrEmpty(image) ? "" : _objectStorageService.GetObject(image, 30);
        }

        /// <summary>
        /// These three run synchronously and only mark the entity as modified in the context.
        /// Nothing is written until SaveChangesAsync.
        /// </summary>
        public void UpdateUserAsync(User user) => _context.Users.Update(user);

        public void UpdateKitchenAsync(Kitchen kitchen) => _context.Kitchens.Update(kitchen);

        public void UpdateRiderAsync(Rider rider) => _context.Riders.Update(rider);

        #endregion

        #region Orders

        /// <summary>
        /// Accepts either an invoice number or an order id in text form, and returns null when
        /// neither matches.
        /// </summary>
        public async Task<TrackOrderViewModel> GetTrackOrderAsync(string OrderId, CancellationToken cancellationToken = default)
        {
            Guid.TryParse(OrderId, out var orderGuid);
            // RiderName stays null until a rider is attached to the order.
            return await _context.Orders.AsNoTracking()
                .Where(o => o.InvoiceNo == OrderId || o.Id == orderGuid)
                .Select(o => new TrackOrderViewModel
                {
                    OrderId = o.Id,
                    InvoiceNo = o.InvoiceNo,
                    Status = o.Status,
                    KitchenName = o.Kitchen.Name,
                    RiderName = o.Rider != null ? o.Rider.User.Name : null,
                    GrandTotal = o.GrandTotal,
                    CreatedAt = o.CreatedAt
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        #endregion

        #region App content

        public async Task<string> GetTermsConditionsAsync(CancellationToken cancellationToken = default)
        {
            // There is no ordering, so this reads whichever SolvonoInfos row the database returns
            // first. Returns null if the table is empty.
            return await _context.SolvonoInfos.AsNoTracking().Select(s => s.TermsConditions).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Deleted banners are always excluded, on top of any caller filter. The default order is
        /// newest start date first, and a given orderBy query replaces that source.
        /// </summary>
        public async Task<(List<BannerViewModel>, int)> GetBannersAsync(Expression<Func<Banner, bool>> queryFilter, IOrderedQueryable<Banner> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var query = (orderBy ?? _context.Banners.OrderByDescending(b => b.StartDate))
                .Where(b => b.Status != Status.Deleted)
                .Where(queryFilter ?? (b => true))
                .ApplyTracking(asNoTracking);

            int totalRecords = await query.CountAsync(cancellationToken);
            var banners = await query.ApplyPagination(validFilter)
                .Select(b => new BannerViewModel
                {
                    Id = b.Id,
                    Title = b.Title,
                    Description = b.Description,
                    Image = b.Image,
                    StartDate = b.StartDate,
                    EndDate = b.EndDate
                }).ToListAsync(cancellationToken);

            banners.ForEach(b => b.Image = string.IsNullOrEmpty(b.Image) ? "" : _objectStorageService.GetObject(b.Image, 30));
            return (banners, totalRecords);
        }

        public async Task<List<DashboardBannersViewModel>> GetDasboardBannersAsync(CancellationToken cancellationToken = default)
        {
            // Taken once, in UTC, so every comparison uses the same instant. A banner shows when
            // start ≤ now ≤ end, with both ends inclusive.
            var now = DateTime.UtcNow;
            // Not paged: every active, current banner is returned.
            var banners = await _context.Banners.AsNoTracking()
                .Where(b => b.Status == Status.Active && b.StartDate <= now && b.EndDate >= now)
                .OrderByDescending(b => b.StartDate)
                .Select(b => new DashboardBannersViewModel { Id = b.Id, Title = b.Title, Image = b.Image })
                .ToListAsync(cancellationToken);

            banners.ForEach(b => b.Image = string.IsNullOrEmpty(b.Image) ? "" : _objectStorageService.GetObject(b.Image, 30));
            return banners;
        }

        /// <summary>
        /// Follows the same paging pattern as banners, with categories sorted by name by default
        /// and no status filter.
        /// </summary>
        public async Task<(List<CategoriesViewModel>, int)> GetCategoriesAsync(Expression<Func<Category, bool>> queryFilter, IOrderedQueryable<Category> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var query = (orderBy ?? _context.Categories.OrderBy(c => c.Name))
                .Where(queryFilter ?? (c => true))
                .ApplyTracking(asNoTracking);

            int totalRecords = await query.CountAsync(cancellationToken);
            var categories = await query.ApplyPagination(validFilter)
                .Select(c => new CategoriesViewModel { Id = c.Id, Name = c.Name, Image = c.Image })
                .ToListAsync(cancellationToken);

            categories.ForEach(c => c.Image = string.IsNullOrEmpty(c.Image) ? "" : _objectStorageService.GetObject(c.Image, 30));
            return (categories, totalRecords);
        }

        /// <summary>
        /// Here orderBy is a function applied after filtering, and without one the pages follow
        /// whatever order the database returns. FAQ rows carry no image, so there is no storage
        /// step.
        /// </summary>
        public async Task<(List<FaqsViewModel>, int)> GetFAQsAsync(Expression<Func<FAQ, bool>> queryFilter, Func<IQueryable<FAQ>, IOrderedQueryable<FAQ>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            IQueryable<FAQ> query = _context.Faqs.Where(queryFilter ?? (f => true)).ApplyTracking(asNoTracking);
            query = orderBy != null ? orderBy(query) : query;

            int totalRecords = await query.CountAsync(cancellationToken);
            var faqs = await query.ApplyPagination(validFilter)
                .Select(f => new FaqsViewModel { Id = f.Id, Question = f.Question, Answer = f.Answer })
                .ToListAsync(cancellationToken);
            return (faqs, totalRecords);
        }

        #endregion
    }
}
