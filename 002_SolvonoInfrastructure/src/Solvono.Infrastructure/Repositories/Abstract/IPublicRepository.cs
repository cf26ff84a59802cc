/*
 * Declares a contract for public-facing reads and a few writes that spans many entity types,
 * though its generic base is the SolvonoInfo repository. It covers food search and lookups of
 * users, kitchens, riders and order tracking, plus the terms text. It also has paged banner,
 * category, top-pick, deal and FAQ listings, dashboard banners, and synchronous updates of users,
 * kitchens and riders.
 */
using Solvono.DataObject.DTOs.Banner;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Faq;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    // Name for sheets doesn't have any relevance with the Actual table it will response a mix/combination depending on what is needed
    public interface IPublicRepository:IGenericRepository<SolvonoInfo>
    {
        // Repository Specific to create combinations
        Task<(List<FindFoodsViewModel>, int)> FindFoodsAsync(FindFoodDto findFoodDto, PaginationFilter validFilter, CancellationToken cancellationToken = default);
        Task<string> GetCustomerLongitudeLatitudeAsync(Guid UserId, CancellationToken cancellationToken = default);
        Task<User> GetUserAsync(Guid UserId, CancellationToken cancellationToken = default);
        Task<Kitchen> GetKitchenAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns dynamic, so the result's members are resolved at runtime and the compiler checks
        /// no member access on it.
        /// </summary>
        Task<dynamic> GetKitchenDetailsAsync(Guid KitchenId, CancellationToken cancellationToken = default);
        Task<Rider> GetRiderAsync(Guid RiderId, CancellationToken cancellationToken = default);
        Task<TrackOrderViewModel> GetTrackOrderAsync(string OrderId, CancellationToken cancellationToken = default);
        Task<string> GetTermsConditionsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Banners, categories and top picks take orderBy as an already ordered IOrderedQueryable,
        /// not a function applied to a query, so the caller must build the ordered query itself.
        /// </summary>
        Task<(List<BannerViewModel>, int)> GetBannersAsync(Expression<Func<Banner, bool>> queryFilter, IOrderedQueryable<Banner> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<(List<CategoriesViewModel>, int)> GetCategoriesAsync(Expression<Func<Category, bool>> queryFilter, IOrderedQueryable<Category> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<(List<TopPicksViewModel>, int)> GeTopPicksAsync(Expression<Func<FoodItem, bool>> queryFilter, IOrderedQueryable<FoodItem> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        /// <summary>
        /// Overloads FindFoodsAsync by argument types: this version filters and orders Deal rows
        /// and returns BigSaleViewModel items, while the other takes a FindFoodDto.
        /// </summary>
        Task<(List<BigSaleViewModel>, int)> FindFoodsAsync(Expression<Func<Deal, bool>> queryFilter, Func<IQueryable<Deal>, IOrderedQueryable<Deal>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<(List<FaqsViewModel>, int)> GetFAQsAsync(Expression<Func<FAQ, bool>> queryFilter, Func<IQueryable<FAQ>, IOrderedQueryable<FAQ>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<List<DashboardBannersViewModel>> GetDasboardBannersAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The three update methods return void despite the Async suffix and take no cancellation
        /// token.
        /// </summary>
        void UpdateUserAsync(User user);
        void UpdateKitchenAsync(Kitchen kitchen);
        void UpdateRiderAsync(Rider rider);
        /// <summary>
        /// Unlike the other lookups here, cancellationToken has no default and must be passed.
        /// </summary>
        Task<string> GetImageForUserAsync(Guid userId, CancellationToken cancellationToken);
    }
}
