/*
 * Computes the signed-in kitchen owner's dashboard review summary. It reads the user id from the
 * JWT, fetches that owner's customer reviews from the kitchen repository as a query, and reduces
 * them in the database to a review count and an average rating cut to two decimals. Results and
 * failures come back in a ResponseDto whose Status uses HTTP codes (200, 401, 408, 500).
 */
using AutoMapper;
using Google.Apis.Logging;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        public async Task<ResponseDto<KitchenDashboardReviews>> GetKitchenDashboardRatingsAsync(CancellationToken cancellationToken)
        {
            var response = new ResponseDto<KitchenDashboardReviews>();

            try
            {
                var userId = await _jwtToken.ExtractUserId(cancellationToken);
                // A user id that is not a GUID skips the query and returns 401 with no Data.
                if (Guid.TryParse(userId, out var UserId))
                {
                    var (query, _) = await _kitchenRepository.GetCustomerReviewsListAsync(
                    review => review.Order.Kitchen.UserId == UserId,
                    query => query.OrderByDescending(e => e.CreatedAt),
                    true,
                    cancellationToken
                     );

                    // Grouping every row under the constant key 1 makes the database return Sum
                    // and Count in a single row. The nullable cast keeps Sum from failing on an
                    // empty set. With no reviews there is no group, so FirstOrDefaultAsync yields
                    // null.
                    var result = await query
                        .GroupBy(_ => 1)
                        .Select(g => new KitchenDashboardReviews
                        {
                            Rating = g.Sum(r => (decimal?)r.Rating) ?? 0,
                            TotalReviews = g.Count()
                        })
                        .FirstOrDefaultAsync();

                    if (result == null)
                    {
                        result = new KitchenDashboardReviews
                        {
                            Rating = 0,
                            TotalReviews = 0
                        };
                    }

                    // This guard prevents division by zero. Example: ratings summing to 14 over 3
                    // reviews give 4.666…, times 100 is 466.66…, truncated to 466, then divided by
                    // 100 is 4.66, so the value is cut rather than rounded.
                    if (result.TotalReviews > 0)
                    {
                        result.Rating = Math.Truncate(result.Rating / result.TotalReviews * 100) / 100;
                    }

                    response.Data = result;
                    response.Message = "Kitchen rating and reviews count refreshed";
                    response.Status = 200;
                }
                else
                {
                    _logger.Error($"\n\n App kitchen GetKitchenDashboardRatingsAsync Invalid GUID! UserId: {userId}");
                    response.Message = "Invalid user ID format!";
                    response.Status = 401;
                }
                return response;
            }
            catch (OperationCanceledException)
            {
                // This catch must come before the general Exception catch, which would otherwise
                // also handle cancellations.
                _logger.Error("Operation was canceled during kitchen GetKitchenDashboardRatingsAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during kitchen GetKitchenDashboardRatingsAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
    }
}
