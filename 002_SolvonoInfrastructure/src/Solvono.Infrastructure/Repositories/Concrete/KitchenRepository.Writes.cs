/*
 * Gathers the kitchen's notification recipients, finds the geofence commission rates for a
 * kitchen's location, and changes kitchen, food, chat and rider-search rows. The Add, Update and
 * Remove calls only stage changes on the shared context, so they reach the database when that
 * context's changes are saved. The ExecuteUpdateAsync and ExecuteDeleteAsync calls send their SQL
 * at once. They skip the change tracker, so entities already loaded keep their old values and
 * Entity Framework's client-side cascade is not applied.
 */
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Helpers.CoordinatesHelper;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        // ======================================================NotificationsRegion===============================================
        #region Notification
        public async Task<Guid[]> GetOrderRiderSearchesAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            // Returns the ids of the search rows themselves, not rider ids, which is the form
            // DeleteOrderRiderSearchesAsync expects. An order with no searches gives an empty
            // array.
            return await _context.OrderRiderSearches
                   .Where(u => u.OrderId == OrderId)
                   .Select(o => o.Id)
                   .ToArrayAsync(cancellationToken);
        }
        public async Task<CustomerPushNotificationViewModel> GetKitchenOrderStatusUpdateNotifyUsersDetailsAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            // The Select projection loads every navigation it reads, so the Include calls do not
            // change the result. No matching order yields null despite the non-nullable return
            // type. Only the kitchen and customer are filled here, so a rider is never included.
            return await _context.Orders
                .Include(o => o.Kitchen.User)
                .Include(o => o.Customer.User)
                .Include(o => o.Rider.User)
                .Where(u => u.Id == OrderId)
                .Select(o => new CustomerPushNotificationViewModel()
                {
                    Kitchen = new()
                    {
                        Send_Push = o.Kitchen.User.Send_Push,
                        DeviceToken = o.Kitchen.DeviceToken
                    },
                    Customer = new()
                    {
                        Send_Push = o.Customer.User.Send_Push,
                        DeviceToken = o.Customer.DeviceToken

                    }
                }).FirstOrDefaultAsync(cancellationToken);
        }
        public async Task<OrderNotifyViewModel> GetOrderNotifyUsersAsync(Guid OrderId, CancellationToken cancellationToken = default)
        {
            // Same recipient lookup as above, with the rider added. Rider is left null when the
            // order has no RiderId, so callers must check it before reading its token.
            return await _context.Orders
                .Include(o => o.Kitchen.User)
                .Include(o => o.Customer.User)
                .Include(o => o.Rider.User)
                .Where(u => u.Id == OrderId)
                .Select(o => new OrderNotifyViewModel()
                {
                    Kitchen = new()
                    {
                        Send_Push = o.Kitchen.User.Send_Push,
                        DeviceToken = o.Kitchen.DeviceToken
                    },
                    Customer = new()
                    {
                        Send_Push = o.Customer.User.Send_Push,
                        DeviceToken = o.Customer.DeviceToken

                    },
                    Rider = o.RiderId == null ? null : new()
                    {
                        Send_Push = o.Rider.User.Send_Push,
                        DeviceToken = o.Rider.DeviceToken

                    }
                }).FirstOrDefaultAsync(cancellationToken);
        }
        /// <summary>
        /// Resolves commission rates for a kitchen by id; GetZoneDataAsync does the same lookup
        /// keyed by the owning user.
        /// </summary>
        public async Task<KitchenZoneDataViewModel?> GetKitchenServiceFeesAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            var kitchenLocation = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => k.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);
            // A kitchen that is missing or has no stored location gets a model with default
            // commissions rather than null.
            if (string.IsNullOrEmpty(kitchenLocation))
            {
                return new KitchenZoneDataViewModel();
            }

            var kitchenServiceFees = new KitchenZoneDataViewModel();
            // Separate kitchen coordinates
            string[] parts = kitchenLocation.Trim().Split(',');

            // The stored text is read as "latitude,longitude". For example, "24.86, 67.01" splits
            // into "24.86" and " 67.01", and the leading space is accepted by double.Parse. Text
            // with no comma leaves parts[1] out of range, and non-numeric text makes Parse throw.
            double kitchenLatitude = double.Parse(parts[0]);
            double kitchenLongitude = double.Parse(parts[1]);

            // All active geofences are loaded with their vertices ordered by Id, so the polygon is
            // traced in a stable order. The point-in-polygon test then runs in memory, because the
            // helper cannot be translated to SQL.
            var nearestZone = (from geofence in await _context.Geofences
                                .Include(k => k.Coordinates.OrderBy(c => c.Id))
                                .Where(c => c.Status == Status.Active)
                                .ToListAsync(cancellationToken)
                               where ZoneVerifyHelper.IsInsidePolygon(geofence.Coordinates.Select(cc => (cc.Lattitude, cc.Longitude)).ToList(), kitchenLatitude, kitchenLongitude)
                               let centerLatitude = geofence.Coordinates.Average(c => c.Lattitude)
                               let centerLongitude = geofence.Coordinates.Average(c => c.Longitude)

                               select new
                               {
                                   // When zones overlap, each zone's centre is taken as the plain
                                   // average of its vertices. The zone whose centre is nearest by
                                   // Haversine distance wins. For example, with centres 2 km and 5
                                   // km away, the 2 km zone's rates are used.
                                   GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                                   GeofenceKitchenFeeCommission = geofence.KitchenCommission,
                                   GeofenceRiderFeeCommission = geofence.RiderCommission,
                                   Distance = ZoneVerifyHelper.HaversineDistance(
                                       kitchenLatitude, kitchenLongitude,
                                       centerLatitude, centerLongitude)
                               }).OrderBy(x => x.Distance).FirstOrDefault();

            // If no active zone contains the kitchen, every commission keeps its default value.
            if (nearestZone != null)
            {
                kitchenServiceFees.ServiceFeeCommission = nearestZone.GeofenceServiceFeeCommission;
                kitchenServiceFees.KitchenCommission = nearestZone.GeofenceKitchenFeeCommission;
                kitchenServiceFees.RiderCommission = nearestZone.GeofenceRiderFeeCommission;
            }

            return kitchenServiceFees;
        }
        /// <summary>
        /// This and the following Add methods only mark the entities as Added; nothing is written
        /// until the context is saved.
        /// </summary>
        public async Task AddKitchenImages(List<KitchenImage> images, CancellationToken cancellationToken)
        {
            await _context.KitchenImages.AddRangeAsync(images, cancellationToken);
        }
        public async Task AddKitchenDocuments(List<KitchenDocuments> images, CancellationToken cancellationToken)
        {
            await _context.kitchenDocuments.AddRangeAsync(images, cancellationToken);
        }
        public async Task AddKitchenRiderChat(KitchenRiderChat kitchenRiderChat, CancellationToken cancellationToken)
        {
            await _context.KitchenRiderChats.AddAsync(kitchenRiderChat, cancellationToken);
        }
        public async Task AddKitchenRiderChatHistory(List<KitchenRiderChatHistory> riderChatHistory, CancellationToken cancellationToken)
        {
            await _context.KitchenRiderChatHistories.AddRangeAsync(riderChatHistory, cancellationToken);
        }
        public async Task AddKitchenCustomerChat(KitchenCustomerChat kitchenCustomerChat, CancellationToken cancellationToken)
        {
            await _context.KitchenCustomerChats.AddAsync(kitchenCustomerChat, cancellationToken);
        }
        public async Task AddKitchenCustomerChatHistory(List<KitchenCustomerChatHistory> riderChatHistoty, CancellationToken cancellationToken)
        {
            await _context.KitchenCustomerChatHistories.AddRangeAsync(riderChatHistoty, cancellationToken);
        }
        public async Task AddOrderToSearchRiderAsync(OrderRiderSearch orderRiderSearch, CancellationToken cancellationToken)
        {
            await _context.OrderRiderSearches.AddAsync(orderRiderSearch, cancellationToken);
        }
        public async Task AddFoodItemSectionsAsync(List<FoodItemSection> foodItemSections, CancellationToken cancellationToken = default)
        {
            await _context.FoodItemSections.AddRangeAsync(foodItemSections, cancellationToken);
        }
        public async Task AddFoodItemSectionOptionsAsync(List<FoodItemSectionOption> foodItemSectionOptions, CancellationToken cancellationToken = default)
        {
            await _context.FoodItemSectionOptions.AddRangeAsync(foodItemSectionOptions, cancellationToken);
        }
        public async Task AddSizeVariantsAsync(List<SizeVariant> sizeVariants, CancellationToken cancellationToken = default)
        {
            await _context.SizeVariants.AddRangeAsync(sizeVariants, cancellationToken);
        }
        public async Task AddFoodImagesAsync(List<FoodItem_Image> newFoodItemImages, CancellationToken cancellationToken = default)
        {
            await _context.FoodItem_Images.AddRangeAsync(newFoodItemImages, cancellationToken);
        }
        public async Task AddFoodKeywordsAsync(List<Keyword> Newkeywords, CancellationToken cancellationToken = default)
        {
            await _context.Keywords.AddRangeAsync(Newkeywords, cancellationToken);
        }
        public async Task AddDealFoodsAsync(List<DealFood> dealFoods, CancellationToken cancellationToken = default)
        {
            await _context.DealFoods.AddRangeAsync(dealFoods, cancellationToken);
        }
        /// <summary>
        /// Update marks the whole entity as modified, so every column is written on save, not just
        /// the changed ones.
        /// </summary>
        public void UpdateNotificationAsync(AppKitchenNotification appNotification)
        {
            _context.AppKitchenNotifications.Update(appNotification);
        }
        public async Task UpdateReadAllNotificationsAsync(Guid KitchenId, CancellationToken cancellationToken)
        {

            // Marks every notification of the kitchen as read in one database statement, with no
            // SaveChanges needed. Notification entities already tracked still show their old
            // Is_Read value.
            await _context.AppKitchenNotifications
                .Where(n => n.KitchenId == KitchenId)
                .ExecuteUpdateAsync(update => update.SetProperty(u => u.Is_Read, true), cancellationToken);
        }
        /// <summary>
        /// Like the other Update methods here, this runs synchronously despite its name, and the
        /// change waits for the context to be saved.
        /// </summary>
        public void UpdateFoodItemSectionAsync(FoodItemSection foodItemSection)
        {
            _context.FoodItemSections.Update(foodItemSection);

        }
        public void UpdateFoodItemSectionOptionAsync(FoodItemSectionOption foodItemSection)
        {
            _context.FoodItemSectionOptions.Update(foodItemSection);

        }
        public void UpdateSizeVariantAsync(SizeVariant sizeVariant)
        {
            _context.SizeVariants.Update(sizeVariant);

        }
        /// <summary>
        /// The rows are loaded before removal, so the delete is staged and waits for save.
        /// DeleteKitchenImagesAsync, by contrast, deletes immediately by kitchen.
        /// </summary>
        public async Task DeleteKitchenImages(Guid[] ids, CancellationToken cancellationToken)
        {
            var entities = await _context.KitchenImages.Where(k => ids.Contains(k.Id)).ToListAsync(cancellationToken);

            _context.KitchenImages.RemoveRange(entities);
        }
        public async Task DeleteKitchenDocuments(Guid[] ids, CancellationToken cancellationToken)
        {
            var entities = await _context.kitchenDocuments.Where(k => ids.Contains(k.Id)).ToListAsync(cancellationToken);

            _context.kitchenDocuments.RemoveRange(entities);
        }
        public async Task UpdateKitchenTimings(List<KitchenTiming> updatedTimings, CancellationToken cancellationToken)
        {
            // The first timing's KitchenId chooses which kitchen's timings are replaced. The old
            // rows are removed and the new ones added, both staged for the same save. With an
            // empty list, FirstOrDefault returns null and reading KitchenId throws.
            var oldTimings = await _context.KitchenTimings.Where(t => t.KitchenId == updatedTimings.FirstOrDefault().KitchenId).ToListAsync(cancellationToken);
            _context.KitchenTimings.RemoveRange(oldTimings);

            await _context.KitchenTimings.AddRangeAsync(updatedTimings);
        }
        public async Task UpdateKitchenImages(List<KitchenImage> updatedImages, CancellationToken cancellationToken)
        {
            // Replaces images in the same way as the timings above: the first item picks the
            // kitchen, and all old images for it are staged for removal before the new ones are
            // added.
            var oldImages = await _context.KitchenImages.Where(t => t.KitchenId == updatedImages.FirstOrDefault().KitchenId).ToListAsync(cancellationToken);
            _context.KitchenImages.RemoveRange(oldImages);

            await _context.KitchenImages.AddRangeAsync(updatedImages);
        }
        public async Task DeleteChatCustomersAsync(Guid[] chatIds, CancellationToken cancellationToken)
        {
            // This and the following ExecuteDeleteAsync calls delete matching rows immediately.
            // Ids that match nothing are simply ignored.
            await _context.KitchenCustomerChats
                     .Where(u => chatIds.Contains(u.Id))
                     .ExecuteDeleteAsync(cancellationToken);
        }
        public async Task DeleteChatRidersAsync(Guid[] chatIds, CancellationToken cancellationToken)
        {
            await _context.KitchenRiderChats
                     .Where(u => chatIds.Contains(u.Id))
                     .ExecuteDeleteAsync(cancellationToken);
        }
        /// <summary>
        /// Removes every rider-search row of the order at once, unlike
        /// DeleteOrderRiderSearchesAsync, which targets specific search ids.
        /// </summary>
        public async Task RemoveOrderRiderSearchAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            await _context.OrderRiderSearches
                .Where(s => s.OrderId == OrderId)
                .ExecuteDeleteAsync(cancellationToken);
        }
        public async Task DeleteCustomersChatMessagesAsync(Guid[] messagesIds, CancellationToken cancellationToken)
        {
            await _context.KitchenCustomerChatHistories
                      .Where(m => messagesIds.Contains(m.Id))
                      .ExecuteDeleteAsync(cancellationToken);
        }
        public async Task DeleteRidersChatMessagesAsync(Guid[] messagesIds, CancellationToken cancellationToken)
        {
            await _context.KitchenRiderChatHistories
                      .Where(m => messagesIds.Contains(m.Id))
                      .ExecuteDeleteAsync(cancellationToken);
        }
        public async Task DeleteOrderRiderSearchesAsync(Guid[] searches, CancellationToken cancellationToken)
        {
            await _context.OrderRiderSearches
               .Where(search => searches.Contains(search.Id))
               .ExecuteDeleteAsync(cancellationToken);
        }
        /// <summary>
        /// These Remove methods only stage the deletion of an entity the caller already holds, so
        /// it applies when the context is saved.
        /// </summary>
        public void DeleteFoodSectionsAsync(FoodItemSection foodItemSection)
        {
            _context.FoodItemSections.Remove(foodItemSection);
        }
        public void DeleteFoodSectionOptionAsync(FoodItemSectionOption foodItemSectionOption)
        {
            _context.FoodItemSectionOptions.Remove(foodItemSectionOption);
        }
        public void DeleteSizeVariantAsync(SizeVariant sizeVariant)
        {
            _context.SizeVariants.Remove(sizeVariant);
        }
        public void DeleteFoodImageAsync(FoodItem_Image foodItem_Image)
        {
            _context.FoodItem_Images.Remove(foodItem_Image);
        }
        public void DeleteFoodSectionOptions(IEnumerable<FoodItemSectionOption> options)
        {
            _context.FoodItemSectionOptions.RemoveRange(options);
        }
        /// <summary>
        /// Clears all timings of the kitchen straight in the database. Timings staged with
        /// AddRangeAsync but not yet saved are unaffected.
        /// </summary>
        public async Task DeleteKitchenTimingsAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            await _context.KitchenTimings
                       .Where(timing => timing.KitchenId == KitchenId)
                       .ExecuteDeleteAsync(cancellationToken);
        }
        public async Task DeleteKitchenImagesAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            await _context.KitchenImages
                  .Where(image => image.KitchenId == KitchenId)
                  .ExecuteDeleteAsync(cancellationToken);
        }
        /// <summary>
        /// Deletes the kitchen row directly. Rows that reference it are handled only by the
        /// database's foreign-key rules, because the change tracker plays no part here.
        /// </summary>
        public async Task DeleteKitchenAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            await _context.Kitchens.Where(k => k.Id == KitchenId).ExecuteDeleteAsync(cancellationToken);
        }

        #endregion
        /// <summary>
        /// Projects just the name and id, and returns null when no kitchen has that id.
        /// </summary>
        public async Task<KitchenBasicViewModel?> GetKitchenByIdAsync(Guid kitchenId, CancellationToken cancellationToken)
        {
            return await _context.Kitchens.Where(k => k.Id == kitchenId).Select(k => new KitchenBasicViewModel
            {
                Name = k.Name,
                Id = k.Id,
            }).FirstOrDefaultAsync(cancellationToken);
        }
    }

}
