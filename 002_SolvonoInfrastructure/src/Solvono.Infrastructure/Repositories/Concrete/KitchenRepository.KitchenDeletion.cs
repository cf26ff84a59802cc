/*
 * Deletion helpers for clearing a kitchen's data, plus two kitchen lookups. Each delete is a
 * set-based DELETE through ExecuteDeleteAsync, which runs at once in the database, bypasses the
 * change tracker and is not part of any pending SaveChanges. Child rows are removed before the
 * rows they reference. The two larger methods read the image paths of rows they remove and return
 * them. DeleteKitchen_FoodsDetails finds foods through their category, so it has to run before
 * DeleteCategoriesAsync removes those categories.
 */
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
	public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
	{
		/// <summary>
		/// A tracked query that loads the kitchen's images and documents; returns null when the
		/// user owns no kitchen.
		/// </summary>
		public async Task<Kitchen> GetKitchenByUerIdAsync(Guid userid, CancellationToken cancellationToken)
		=> await _context.Kitchens.Where(k => k.UserId == userid).Include(k => k.KitchenImages).Include(k => k.KitchenDocuments).FirstOrDefaultAsync(cancellationToken);
        /// <summary>
        /// Id and name of every kitchen, in no set order.
        /// </summary>
        public async Task<List<KitchenBasicViewModel>> GetKitchenByNamesAsync(CancellationToken cancellationToken)
        => await _context.Kitchens.Select(k => new KitchenBasicViewModel { Id  = k.Id,Name = k.Name}).ToListAsync(cancellationToken);

		public async Task DeleteCategoriesAsync(Guid KitchenId , CancellationToken cancellationToken)
		=> await _context.Categories.Where(k=>k.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);
        
		public async Task DeleteBannersAsync(Guid KitchenId, CancellationToken cancellationToken)
		=> await _context.Banners.Where(k => k.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);
        
		public async Task DeletePromotionsAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.Promotions.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);

        public async Task DeleteDealsAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.Deals.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);

		public async Task DeleteKeyWordsAsync(Guid KitchenId, CancellationToken cancellationToken)
		=> await _context.Keywords.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);

		public async Task DeleteKitchenNotificationsAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.AppKitchenNotifications.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);
		
		public async Task DeleteKitchenFavouritesAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.FavouriteKitchens.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);
        /// <summary>
        /// Keyed by deal id rather than kitchen id, so clearing a kitchen's deals needs one call
        /// per deal.
        /// </summary>
        public async Task DeleteDealFoodsAsync(Guid DealId, CancellationToken cancellationToken)
        => await _context.DealFoods.Where(p => p.DealId == DealId).ExecuteDeleteAsync(cancellationToken);
		public async Task DeleteKitchenComplaintsAsync(Guid KitchenId, CancellationToken cancellationToken)
        => await _context.KitchenComplaints.Where(p => p.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);

		public async Task<string[]> DeleteKitchen_FoodsDetails(Guid KitchenId, CancellationToken cancellationToken)
		{
			// Stays empty when the kitchen has no foods or no food images, so this method never
			// returns null.
			var foodImages = Array.Empty<string>();
			// Foods are matched through Category.KitchenId.
			Guid[] foodsIds = await _context.FoodItems.Where(f => f.Category.KitchenId == KitchenId).Select(f => f.Id).ToArrayAsync(cancellationToken);
			if (foodsIds.Any())
			{
				// Size variants go before the food items they belong to, which are removed last.
				await _context.SizeVariants.Where(sv => foodsIds.Contains(sv.FoodItemId)).ExecuteDeleteAsync(cancellationToken);
				Guid[] foodSectionIds = await _context.FoodItemSections.Where(sec => foodsIds.Contains(sec.FoodItemId)).Select(f => f.Id).ToArrayAsync(cancellationToken);
				if (foodSectionIds.Any())
				{
					// Options go before their sections, and sections before foods.
					await _context.FoodItemSectionOptions.Where(sv => foodSectionIds.Contains(sv.FoodItemSectionId)).ExecuteDeleteAsync(cancellationToken);
					await _context.FoodItemSections.Where(sv => foodSectionIds.Contains(sv.Id)).ExecuteDeleteAsync(cancellationToken);
				}
					Guid[] foodImagesIds = await _context.FoodItem_Images.Where(f => foodsIds.Contains(f.FoodItemId)).Select(f => f.Id).ToArrayAsync(cancellationToken);
                if (foodImagesIds.Any())
                {
                    // Paths are read before the image rows are deleted, since they cannot be read
                    // afterwards.
                    foodImages = await _context.FoodItem_Images.Where(f => foodsIds.Contains(f.FoodItemId)).Select(f => f.Path).ToArrayAsync(cancellationToken);
                    await _context.FoodItem_Images.Where(sv => foodImagesIds.Contains(sv.Id)).ExecuteDeleteAsync(cancellationToken);
                }
				await _context.FoodItems.Where(f => foodsIds.Contains(f.Id)).ExecuteDeleteAsync(cancellationToken);
			}
			return foodImages;
        }
        public async Task<string[]> DeleteOrderDetails_ReviewDetailsAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
			// Order ids are loaded once and reused for the review and order deletes. A kitchen
			// with no orders has nothing deleted here.
			List<Guid> orderIds = await _context.Orders.Where(o => o.KitchenId == KitchenId).Select(s => s.Id).ToListAsync(cancellationToken);
			string[] orderfoodItemImages = null;
			if (orderIds.Any())
			{
				Guid[] orderfoodItemIds = await _context.OrderFoodItems.Where(o => o.Order.KitchenId == KitchenId).Select(s => s.FoodItemId).ToArrayAsync(cancellationToken);
				if(orderfoodItemIds.Any()) { 
				// Images are matched by food item id, not by order line, and only their paths are
				// read; this method deletes no image rows.
				orderfoodItemImages = await _context.OrderFoodItemImages.Where(o => orderfoodItemIds.Contains(o.FoodItemId)).Select(s => s.Path).ToArrayAsync(cancellationToken);
                    if(orderfoodItemIds.Any())
                    {
                        // Section ids are gathered through each order line so that options and
                        // sections can be deleted before the order lines.
                        Guid[] orderFoodSectionIds = await _context.OrderFoodItems.Where(o=>o.Order.KitchenId == KitchenId).SelectMany(s=>s.OrderFoodItemSections.Select(sec=>sec.Id)).ToArrayAsync(cancellationToken);
						if (orderFoodSectionIds.Any())
						{
							var orderFoodOptionIds = await _context.OrderFoodItemSectionOptions.Where(o => orderFoodSectionIds.Contains(o.OrderFoodItemSectionId)).Select(opt => opt.Id).ToArrayAsync(cancellationToken);
							if (orderFoodOptionIds.Any())
							{
								await _context.OrderFoodItemSectionOptions.Where(p => orderFoodOptionIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
							}
							await _context.OrderFoodItemSections.Where(p => orderFoodSectionIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
						}
						// Order lines go after their sections and options.
						await _context.OrderFoodItems.Where(p => p.Order.KitchenId == KitchenId).ExecuteDeleteAsync(cancellationToken);
					}
				// Reviews are found through the loaded order ids, then likes, reply likes, replies
				// and reviews are deleted, each before what it points to.
				List<Guid> orderReviewsIds = await _context.CustomerOrderReviews.Where(o=>orderIds.Contains(o.OrderId.Value)).Select(s=>s.Id).ToListAsync(cancellationToken);
					if (orderReviewsIds.Any())
					{
						Guid[] orderReviewsLikesIds = await _context.CustomerReviewToOrder_Likes.Where(o=>orderReviewsIds.Contains(o.CustomerOrderReviewId)).Select(s=>s.Id).ToArrayAsync(cancellationToken);
						if (orderReviewsLikesIds.Any())
						{
							await _context.CustomerReviewToOrder_Likes.Where(p => orderReviewsLikesIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
						}
						Guid[] reviewsRepliesIds = await _context.ReplyTo_CustomerReviewToOrders.Where(o => orderReviewsIds.Contains(o.CustomerOrderReviewId)).Select(s => s.Id).ToArrayAsync(cancellationToken);
                        if (reviewsRepliesIds.Any())
						{
                            Guid[] replyReviewsLikesIds = await _context.ReplyTo_CustomerReviewToOrder_Likes.Where(o => reviewsRepliesIds.Contains(o.ReplyTo_CustomerReviewToOrderId)).Select(s => s.Id).ToArrayAsync(cancellationToken);
                            if (replyReviewsLikesIds.Any())
                            {
                                await _context.ReplyTo_CustomerReviewToOrder_Likes.Where(p => replyReviewsLikesIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
                            }
                            await _context.ReplyTo_CustomerReviewToOrders.Where(p => reviewsRepliesIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
                        }
						await _context.CustomerOrderReviews.Where(p => orderReviewsIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
					}
				}
               // Orders go last, after the rows above that reference them.
               await _context.Orders.Where(p=> orderIds.Contains(p.Id)).ExecuteDeleteAsync(cancellationToken);
			}
			// Null when the kitchen had no orders or no order lines; otherwise the paths read
			// above.
			return orderfoodItemImages;
		}
	}
}
