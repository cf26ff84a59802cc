/*
 * Builds the profile a kitchen owner sees about their own kitchen, from the user id alone. It runs
 * one read-only query that reads the user's kitchen with its user, wallet, timings, images and
 * documents, the newest refund entry, and review counts grouped by rating. It then works out the
 * total review count and the average rating from those grouped counts. Image paths go through the
 * object storage service's GetObject with the argument 30 rather than being returned as stored.
 */
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Data;
using Solvono.DataObject.Entities;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, Solvono.Infrastructure.Repositories.Abstract.IKitchenRepository
{
    /// <summary>
    /// Returns null when the user owns no kitchen. Otherwise it returns a single view model with
    /// both user-level fields (Id is the user's id) and kitchen-level fields (KitchenId).
    /// </summary>
    public async Task<KitchenMeViewModel?> GetKitchenMeAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // AsNoTracking keeps the loaded entities out of the context, so the result cannot be saved
        // back through this context. The Where on UserId is what ties the kitchen to the caller.
        // ZipCode is filled from PostCode, so the two carry the same value. DeliveryCharges and
        // DeliveryDistance are always 0 here. Refunds keeps only the most recent refund entry by
        // CreatedAt. Reviews is a separate subquery over CustomerOrderReviews, and a rating with
        // no reviews gets no entry at all.
        var result = await _context.Kitchens.AsNoTracking()
            .Where(k => k.UserId == userId)
            .Include(k => k.User)
                .ThenInclude(u => u.Wallet)
            .Include(k => k.KitchenTimings)
            .Include(k => k.KitchenImages)
            .Include(k => k.KitchenDocuments)
            .Select(kitchen => new KitchenMeViewModel
            {
                Id = kitchen.User.Id,
                Name = kitchen.User.Name,
                FirstName = kitchen.FirstName,
                MiddleName = kitchen.MiddleName,
                LastName = kitchen.LastName,
                FoodHandlersPermit = kitchen.FoodHandlersPermit,
                SocialSecurityNumber = kitchen.SocialSecurityNumber,
                Email = kitchen.User.Email,
                Send_Email = kitchen.User.Send_Email,
                Send_SMS = kitchen.User.Send_SMS,
                Send_Push = kitchen.User.Send_Push,
                TimeZone = kitchen.User.TimeZone,
                CreatedAt = kitchen.User.CreatedAt,
                KitchenId = kitchen.Id,
                KitchenName = kitchen.Name,
                Image = !string.IsNullOrEmpty(kitchen.Image) ? _objectStorageService.GetObject(kitchen.Image, 30) : "",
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
                ZipCode = kitchen.PostCode,
                City = kitchen.City,
                State = kitchen.State,
                Country = kitchen.Country,
                Biography = kitchen.Biography,
                DeliveryType = kitchen.DeliveryType,
                DineIn = kitchen.DineIn,
                Has_OnlinePayment = kitchen.Has_OnlinePayment,
                Has_CashPayment = kitchen.Has_CashPayment,
                IsAvailable = kitchen.IsAvailable,
                FreeDelivery = kitchen.FreeDelivery,
                DeliveryCharges = 0,
                DeliveryDistance = 0,
                Images = kitchen.KitchenImages != null ? kitchen.KitchenImages
                    .OrderByDescending(img => img.CreatedAt)
                    .Select(img => new KitchenImagesViewModel
                    {
                        Id = img.Id,
                        Image = !string.IsNullOrEmpty(img.Path) ? _objectStorageService.GetObject(img.Path, 30) : null
                    }).ToList() : new List<KitchenImagesViewModel>(),
                Documents = kitchen.KitchenDocuments != null ? kitchen.KitchenDocuments
                    .OrderByDescending(img => img.CreatedAt)
                    .Select(img => new KitchenDocumentsViewModel
                    {
                        Id = img.Id,
                        Image = !string.IsNullOrEmpty(img.Path) ? _objectStorageService.GetObject(img.Path, 30) : null
                    }).ToList() : new List<KitchenDocumentsViewModel>(),
                Refunds = kitchen.Refunds != null ? kitchen.Refunds
                    .OrderByDescending(refund => refund.CreatedAt)
                    .Select(refund => new KitchenRefunViewModel
                    {
                        Id = refund.Id,
                        ActiveOrdersPercentage = refund.ActiveOrders,
                        PendingOrdersPercentage = refund.PendingOrder
                    }).FirstOrDefault()! : new KitchenRefunViewModel(),
                Reviews = _context.CustomerOrderReviews
                    .Where(r => r.KitchenId == kitchen.Id)
                    .GroupBy(o => o.Rating)
                    .Select(ratingGroup => new RatingCountViewModel
                    {
                        Rating = (Solvono.Shared.Enums.GlobalEnums.Rating)ratingGroup.Key,
                        Count = ratingGroup.Count(),
                    }).ToList(),
                timings = kitchen.KitchenTimings != null ? kitchen.KitchenTimings
                    .Select(g => new KitchenTimingsViewModel
                    {
                        KitchenTimingType = g.KitchenTimingType,
                        OpeningTime = g.OpeningTime,
                        ClosingTime = g.ClosingTime,
                        DayOfWeek = g.DayOfWeek,         // Already a DayOfWeek (nullable)
                        SpecificDate = g.SpecificDate,   // Already a DateTime?
                        Status = g.Status
                    })
                    .ToList() : new List<KitchenTimingsViewModel>(),
                WalletBalance = kitchen.User.Wallet.Balance,

            })
            .FirstOrDefaultAsync(cancellationToken);
        // The work below runs only when there is a kitchen and at least one rating group.
        // Otherwise TotalRatingCount and Rating are left as they are, and the division further
        // down never sees a zero count.
        if (result != null && result.Reviews.Any())
        {
            // Sums the per-rating counts. For example, two 5-star and one 4-star review give 3.
            result.TotalRatingCount = result.Reviews.Sum(c => c.Count);
            // Each key is unique because the counts come from a GroupBy on Rating, so ToDictionary
            // cannot hit a duplicate key.
            Dictionary<Solvono.Shared.Enums.GlobalEnums.Rating, int> ratingCount = result.Reviews.ToDictionary(k => k.Rating, v => v.Count);
            // The average is the weighted sum of each rating's underlying integer value times its
            // count, divided by the total count. It is cut, not rounded, to two decimals by
            // scaling by 100, truncating, and dividing by 100. For example, two 5s and one 4 give
            // 14/3 = 4.6667, then 466.67, then 466, so the result is 4.66 and not 4.67.
            result.Rating = Math.Truncate((double)ratingCount.Sum(c => Convert.ToInt32(c.Key) * c.Value) / (double)ratingCount.Values.Sum() * 100) / 100;
        }
        // The result is null if no kitchen matched the user id.
        return result;
    }
}
