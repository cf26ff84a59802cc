/*
 * Reads kitchen data in two shapes: the owner's own kitchen, looked up by user id, and a dashboard
 * summary looked up by kitchen id, with review rating and order totals. The first query projects
 * straight to the view model in the database. The second loads the kitchen with its address,
 * reviews and orders, then computes the figures in memory. Both use no tracking and return null
 * when nothing matches.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Persistence.Contexts;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Takes the first kitchen whose UserId matches; the query has no ordering, so if a user
        /// owns several kitchens, which one comes back is not fixed.
        /// </summary>
        public async Task<KitchenMeViewModel?> GetKitchenMeAsync(
            Guid userId, CancellationToken cancellationToken = default)
        {
            // Because the Select runs inside the query, only the projected columns are read. The
            // address becomes null when the kitchen has none. In the CreatedAt format the 'T' and
            // the Z are literals, so the stored value is written as is, with no time-zone
            // conversion.
            return await _context.Kitchens
                .AsNoTracking()
                .Where(kitchen => kitchen.UserId == userId)
                .Select(kitchen => new KitchenMeViewModel
                {
                    Id = kitchen.Id.ToString(),
                    Name = kitchen.Name,
                    Status = kitchen.Status.ToString().ToLower(),
                    AcceptingOrders = kitchen.AcceptingOrders,
                    EstimatedPreparationTime = kitchen.EstimatedPreparationTime,
                    Address = kitchen.Address
                        == null
                            ? null
                            : new KitchenMeAddressViewModel
                            {
                                Street = kitchen.Address.Street,
                                BuildingNumber = kitchen.Address.BuildingNumber,
                                FloorNumber = kitchen.Address.FloorNumber,
                                ApartmentNumber = kitchen.Address.ApartmentNumber,
                                City = kitchen.Address.City,
                                Latitude = kitchen.Address.Latitude,
                                Longitude = kitchen.Address.Longitude
                            },
                    ImagePath = kitchen.ImagePath,
                    CreatedAt = kitchen.CreatedAt
                        .ToString("yyyy-MM-dd'T'HH:mm:ssZ")
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<KitchenDataViewModel?> GetKitchenDataAsync(
            string kitchenId, CancellationToken cancellationToken = default)
        {
            // A kitchen id that is not a valid GUID gives the same null result as a missing
            // kitchen, rather than an exception.
            if (!Guid.TryParse(kitchenId, out var parsedKitchenId))
            {
                return null;
            }

            // "Today" is the UTC calendar day, taken as the half-open range from UTC midnight up
            // to, but not including, the next UTC midnight.
            var today = DateOnly.FromDateTime(DateTime.UtcNow.Date);
            var todayStartUtc = today.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            var tomorrowStartUtc = todayStartUtc.AddDays(1);
            // The Include calls load every order and review of the kitchen, so the date filters
            // below run in memory on the full lists.
            var kitchen = await _context.Kitchens.AsNoTracking()
                .Where(item => item.Id == parsedKitchenId)
                .Include(item => item.Address)
                .Include(item => item.Reviews)
                .Include(item => item.Orders)
                .FirstOrDefaultAsync(cancellationToken);

            if (kitchen is null) return null;

            var todayOrders = kitchen.Orders.Where(order =>
                order.CreatedAt >= todayStartUtc && order.CreatedAt < tomorrowStartUtc).ToList();

            // Steps back to Monday: Sunday gives (0+6)%7 = 6 days back, Wednesday gives (3+6)%7 =
            // 2, and Monday gives 0.
            var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var weekStartUtc = weekStart.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            // The week ends at the start of the next Monday, exclusive, so days later this week
            // are included.
            var weekEndUtc = weekStartUtc.AddDays(7);
            var weeklyOrders = kitchen.Orders.Where(order =>
                    order.CreatedAt >= weekStartUtc && order.CreatedAt < weekEndUtc)
                .ToList();

            // With no reviews the rating is 0, because Average throws on an empty sequence.
            // Otherwise the average is rounded to 2 places, so ratings 4, 5, 5 give 4.67. IsPaused
            // is the inverse of AcceptingOrders.
            return new KitchenDataViewModel
            {
                Address = kitchen.Address is null ? null : new KitchenAddressViewModel
                {
                    Street = kitchen.Address.Street,
                    BuildingNumber = kitchen.Address.BuildingNumber,
                    FloorNumber = kitchen.Address.FloorNumber,
                    ApartmentNumber = kitchen.Address.ApartmentNumber,
                    City = kitchen.Address.City,
                    Latitude = kitchen.Address.Latitude,
                    Longitude = kitchen.Address.Longitude
                },
                Id = kitchen.Id.ToString(),
                Name = kitchen.Name,
                Status = kitchen.Status.ToString().ToLower(),
                IsPaused = kitchen.AcceptingOrders == false,
                ImagePath = kitchen.ImagePath,
                EstimatedPreparationTime = kitchen.EstimatedPreparationTime,
                Rating = kitchen.Reviews.Count == 0 ? 0m :
                    Math.Round((decimal)kitchen.Reviews.Average(review => review.Rating), 2),
                ReviewsCount = kitchen.Reviews.Count,
                TodayOrders = todayOrders.Count,
                TodayOrdersAmount = todayOrders.Sum(order => order.TotalAmount),
                WeeklyOrderAmount = weeklyOrders.Sum(order => order.TotalAmount),
            };
        }
    }
}
