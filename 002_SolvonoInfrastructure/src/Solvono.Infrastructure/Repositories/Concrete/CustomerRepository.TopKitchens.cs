using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Public;
using Solvono.Shared.Enums;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// Returns the kitchens that are open right now at the user's location, ranked by order
        /// count and then by newest CreatedAt. Every kitchen matching queryFilter is loaded into
        /// memory first, because the open-hours check, the count and the paging all run in memory.
        /// The returned count is open kitchens only.
        /// </summary>
        public async Task<(List<KitchenWithOrderCountDto>, int)> GetTopKitchensAsync(PublicCustomerDto publicCustomerDto, Expression<Func<Kitchen, bool>> queryFilter, Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var userLat = publicCustomerDto.Latitude;  // Retrieve latitude from PublicCustomerDto
            var userLon = publicCustomerDto.Longitude; // Retrieve longitude from PublicCustomerDto

            // Query the kitchens along with their timings
            var kitchens = await _context.Kitchens
                .ApplyTracking(asNoTracking)
                .Include(k => k.KitchenTimings)
                .Where(queryFilter ?? (k => true))
                .Select(k => new
                {
                    Kitchen = k,
                    k.Id,
                    k.Name,
                    k.LongitudeLatitude,
                    k.CreatedAt,
                    Image = k.KitchenImages
                        .Where(s => !string.IsNullOrEmpty(s.Path))
                        .Select(s => s.Path).FirstOrDefault(),
                    OrderCount = k.Orders.Count,
                    IsFavourite = publicCustomerDto.CustomerId != null && k.FavouriteKitchens.Any(fav => fav.CustomerId == publicCustomerDto.CustomerId.Value),
                    k.FreeDelivery
                })
                .ToListAsync(cancellationToken);

            // Calculate the current time based on the user's offline timezone (latitude, longitude)
            // Fetch the current time considering the user's longitude and latitude
            var currentTimeTuple = _timeZoneHelper.GetOfflineTimezone(userLat, userLon);
            // Day and time both come from the same Item2 value, so they always describe the same
            // moment.
            var currentDayOfWeek = currentTimeTuple.Item2.DayOfWeek;
            // The check is inclusive at both ends. A timing whose ClosingTime is earlier than its
            // OpeningTime (for example 22:00 to 02:00) matches no time of day.
            var currentTime = currentTimeTuple.Item2.TimeOfDay;

            // Filter kitchens by open timings (ignoring closed kitchens)
            var openKitchens = kitchens
                .Where(k => k.Kitchen.KitchenTimings.Any(t => t.DayOfWeek == currentDayOfWeek))
                .Where(k => k.Kitchen.KitchenTimings.Any(t => t.DayOfWeek == currentDayOfWeek &&
                            t.OpeningTime <= currentTime && currentTime <= t.ClosingTime)) // Check current time is within open timings
                .ToList(); // Materialize the query results here

            // Materialize the total count before pagination
            var totalKitchens = openKitchens.Count;

            // Sort kitchens by OrderCount (descending) and CreatedAt (descending) and apply pagination
            var sortedPagedKitchens = openKitchens
                .OrderByDescending(k => k.OrderCount)
                .ThenByDescending(k => k.CreatedAt)
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToList(); // Materialize the final sorted and paginated result as a list

            // Filled in page order, so the result keeps the sort from above.
            var kitchenWithOrderCountDtos = new List<KitchenWithOrderCountDto>();

            // Now, process each kitchen further to fetch ratings and other details
            foreach (var item in sortedPagedKitchens)
            {
                // Image is an empty string when the kitchen has no image. Ratings come from a
                // separate query per kitchen on this page, counting only reviews whose KitchenId
                // equals the kitchen.
                var kitchenWithOrderCountDto = new KitchenWithOrderCountDto
                {
                    Id = item.Id,
                    Name = item.Name,
                    LongitudeLatitude = item.LongitudeLatitude,
                    CreatedAt = item.CreatedAt,
                    Image = !string.IsNullOrEmpty(item.Image) ? _objectStorageService.GetObject(item.Image, 30) : "",
                    OrderCount = item.OrderCount,
                    IsFavourite = item.IsFavourite,
                    FreeDelivery = item.FreeDelivery
                };

                // Fetch ratings for the kitchen's orders
                var ratings = await _context.CustomerOrderReviews
                    .Where(r => r.KitchenId == item.Id)
                    .GroupBy(r => r.Rating)
                    .Select(g => new RatingCountViewModel
                    {
                        Rating = (GlobalEnums.Rating)g.Key,
                        Count = g.Count() // Count the number of reviews for each rating
                    })
                    .ToListAsync();


                // If ratings exist, calculate the average rating
                if (ratings.Any())
                {
                    // Number of reviews across all star values. For example, three fives and one
                    // two give 4.
                    var totalCount = ratings.Sum(r => r.Count);
                    // The same example gives 3*5 + 1*2 = 17.
                    var totalRating = ratings.Sum(r => (int)r.Rating * r.Count); // Sum of weighted ratings
                    kitchenWithOrderCountDto.RatedByUsers = ratings.Sum(r => r.Count);
                    // Truncated, not rounded, to two decimals: 17/4 = 4.25 stays 4.25, and 13/3 =
                    // 4.333 becomes 4.33.
                    kitchenWithOrderCountDto.Rating = Math.Truncate((double)totalRating / totalCount * 100) / 100;

                    // Convert the enumerated ratings to a dictionary for easy lookup
                    var ratingDictionary = ratings.ToDictionary(r => r.Rating, r => r.Count);

                    // Map counts to the number of stars, defaulting to 0 if the rating is missing
                    kitchenWithOrderCountDto.RatingOne = ratingDictionary.ContainsKey(GlobalEnums.Rating.One) ? ratingDictionary[GlobalEnums.Rating.One] : 0;
                    // A star value with no reviews gets 0. When a kitchen has no reviews at all,
                    // this block is skipped and every rating field keeps the DTO default.
                    kitchenWithOrderCountDto.RatingTwo = ratingDictionary.ContainsKey(GlobalEnums.Rating.Two) ? ratingDictionary[GlobalEnums.Rating.Two] : 0;
                    kitchenWithOrderCountDto.RatingThree = ratingDictionary.ContainsKey(GlobalEnums.Rating.Three) ? ratingDictionary[GlobalEnums.Rating.Three] : 0;
                    kitchenWithOrderCountDto.RatingFour = ratingDictionary.ContainsKey(GlobalEnums.Rating.Four) ? ratingDictionary[GlobalEnums.Rating.Four] : 0;
                    kitchenWithOrderCountDto.RatingFive = ratingDictionary.ContainsKey(GlobalEnums.Rating.Five) ? ratingDictionary[GlobalEnums.Rating.Five] : 0;
                }

                kitchenWithOrderCountDtos.Add(kitchenWithOrderCountDto);
            }

            return (kitchenWithOrderCountDtos, totalKitchens);
        }


    }
}
