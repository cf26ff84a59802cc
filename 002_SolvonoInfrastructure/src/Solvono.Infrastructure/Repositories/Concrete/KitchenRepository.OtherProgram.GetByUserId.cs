/*
 * Loads the kitchen owned by a given user as one read-only view model and adds rating statistics
 * to it. The database query maps the kitchen's profile and payment flags. It also turns stored
 * image and document paths into object-storage references, picks the latest refund percentages and
 * counts reviews per rating. It then reads the balance from the owner's wallet. After the query
 * runs, the method works out the total review count and the average rating in memory from the
 * per-rating counts.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.DataObject.ViewModels;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Threading;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Repository implementation for managing Kitchen entities.
    /// Inherits from GenericRepository to provide common data access operations.
    /// </summary>
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Returns null when no kitchen has this user id; otherwise it returns the first match the
        /// database yields.
        /// </summary>
        public async Task<KitchenDataViewModel?> GetByUserId(Guid userId, CancellationToken cancellationToken = default)
        {
            // The query is untracked, so the returned data cannot be saved back through this
            // context. Kitchen images and documents are newest first, and missing paths give null.
            // A missing kitchen image gives an empty string instead. DeliveryCharges and
            // DeliveryDistance are always 0 here. Only the newest refund is used, through
            // FirstOrDefault after sorting by descending CreatedAt. Reviews count toward the
            // kitchen when their order belongs to it or when they name the kitchen directly.
            // Because && binds tighter than ||, each condition is its own pair.
            var model = await _context.Kitchens.AsNoTracking()
                .Where(k => k.UserId == userId).Include(k => k.KitchenTimings).Include(k => k.KitchenImages).Include(k => k.KitchenDocuments).Include(k => k.User).ThenInclude(k => k.Wallet)
                .Select(kitchen => new KitchenDataViewModel
                {
                    Id = kitchen.Id,
                    Name = kitchen.Name,
                    FirstName = kitchen.FirstName,
                    MiddleName = kitchen.MiddleName,
                    LastName = kitchen.LastName,
                    FoodHandlersPermit = kitchen.FoodHandlersPermit,
                    SocialSecurityNumber = kitchen.SocialSecurityNumber,
                    Image = !string.IsNullOrEmpty(kitchen.Image)? _objectStorageService.GetObject(kitchen.Image, 30): "",
                    DeviceToken = kitchen.DeviceToken,
                    License = kitchen.License,
                    PhoneNumber = kitchen.PhoneNumber,
                    Address = kitchen.Address,
                    Address1 = kitchen.Address1,
                    Address2 = kitchen.Address2,
                    LongitudeLatitude = kitchen.LongitudeLatitude,
                    Street = kitchen.Street,
                    Apartment = kitchen.Apartment,
                    PostCode = kitchen.PostCode,
                    City = kitchen.City,
                    State = kitchen.State,
                    Country = kitchen.Country,
                    Biography = kitchen.Biography,
                    DeliveryType = kitchen.DeliveryType,
                    CreatedAt = kitchen.CreatedAt,
                    Has_OnlinePayment = kitchen.Has_OnlinePayment,
                    Has_CashPayment = kitchen.Has_CashPayment,
                    IsAvailable = kitchen.IsAvailable,
                    FreeDelivery = kitchen.FreeDelivery,
                    DeliveryCharges = 0,
                    DeliveryDistance = 0,
                    Images = kitchen.KitchenImages != null? kitchen.KitchenImages.OrderByDescending(img => img.CreatedAt).Select(img => new KitchenImagesViewModel
                    {
                        Id =  img.Id,
                        Image = !string.IsNullOrEmpty(img.Path)? _objectStorageService.GetObject(img.Path, 30): null
                    }).ToList(): new List<KitchenImagesViewModel>(),
                    Documents = kitchen.KitchenDocuments != null ? kitchen.KitchenDocuments.OrderByDescending(img => img.CreatedAt).Select(img => new KitchenDocumentsViewModel
                    {
                        Id = img.Id,
                        Image = !string.IsNullOrEmpty(img.Path) ? _objectStorageService.GetObject(img.Path, 30) : null
                    }).ToList() : new List<KitchenDocumentsViewModel>(),
                    Refunds = kitchen.Refunds != null ? kitchen.Refunds.OrderByDescending(refund => refund.CreatedAt).Select(refund => new KitchenRefunViewModel
                    {
                        Id = refund.Id,
                        ActiveOrdersPercentage = refund.ActiveOrders,
                        PendingOrdersPercentage = refund.PendingOrder,
                    }).FirstOrDefault() : new KitchenRefunViewModel(),
                    Reviews = _context.CustomerOrderReviews.Where(r => r.OrderId != null && r.Order.KitchenId == kitchen.Id || r.KitchenId != null && r.KitchenId == kitchen.Id).GroupBy(o => o.Rating)
                                                  .Select(g => new RatingCountViewModel
                                                  {
                                                      Rating = g.Key,
                                                      Count = g.Count()
                                                  }).ToList(),
                    timings = kitchen.KitchenTimings== null? new List<KitchenTimingsViewModel>(): kitchen.KitchenTimings.Select(g => new KitchenTimingsViewModel
                    {
                        KitchenTimingType = g.KitchenTimingType,
                        OpeningTime = g.OpeningTime,
                        ClosingTime = g.ClosingTime,
                        DayOfWeek = g.DayOfWeek,
                        SpecificDate = g.SpecificDate,
                        Status = g.Status
                    }).ToList(),
                        WalletBalance = kitchen.User.Wallet.Balance,
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Skipping this when there are no reviews avoids dividing by a zero count. The average
            // stays at its default value.
            if (model != null && model.Reviews.Any())
            {
                // The total is the sum of the counts across all rating groups, not the number of
                // groups.
                model.totalRatingCount = model.Reviews.Sum(r => r.Count);
                // The keys come from GroupBy on Rating, so they are unique and ToDictionary cannot
                // meet a duplicate key.
                var ratingDictionary = model.Reviews.ToDictionary(r => r.Rating, r => r.Count);
                // This is the count-weighted mean rating, cut down (not rounded) to two decimals.
                // For example, two 5s and one 4 give (10 + 4) / 3 = 4.666…, which becomes 466
                // after truncation and then 4.66.
                model.AverageRating = Math.Truncate(((double)ratingDictionary.Sum(o => (int)o.Key * o.Value) / ratingDictionary.Values.Sum()) * 100)/100;
            }
            // The caller gets null for an unknown user, or the model with its derived rating
            // fields filled in when reviews exist.
            return  model;
        }
    }
}
