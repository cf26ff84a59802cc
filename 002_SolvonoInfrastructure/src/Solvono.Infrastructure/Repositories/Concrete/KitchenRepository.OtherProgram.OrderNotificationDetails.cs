/*
 * Builds the notification payload for one order by querying the order with its kitchen, kitchen
 * images and customer address, without change tracking, and projecting them into a view model. The
 * kitchen and customer coordinates feed a distance helper. The first kitchen image with a
 * non-empty path is turned into a reference through the repository's object storage service. The
 * query runs against the repository's shared database context.
 */
using Solvono.DataObject.CustomeAttributes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Solvono.DataObject.DTOs.Admin.Kitchen;
using Solvono.DataObject.DTOs.Admin.SearchFilters;
using Solvono.DataObject.DTOs.app.DriverAuth;
using Solvono.DataObject.DTOs.app.Kitchen;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Kitchen.Transaction;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enum;
using Solvono.DataObject.Wrappers;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.Authentication;
using Solvono.Infrastructure.Services.Email;
using Solvono.Infrastructure.Services.FireBase;
using Solvono.Infrastructure.Services.PhoneVerification;
using Solvono.Infrastructure.Services.RedisCache;
using Solvono.Infrastructure.Services.Token;
using Solvono.Shared.Constants.localization.Key;
using Solvono.Shared.Constants.Messages;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Helpers.SlugGenerator;
using Solvono.Shared.Helpers.Upload;
using Solvono.Shared.RequestFeatures;
using Stripe.Terminal;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.DataObject.Enum.AI;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Returns at most one order, matched exactly on its id; the cancellation token is passed
        /// only to the final fetch.
        /// </summary>
        public async Task<OrderNotificationDetailsViewModel?> GetOrderNotificationDetailsAsync(Guid OrderId, CancellationToken cancellationToken)
        {
            // Image is an empty string when the kitchen has no images, but null when images exist
            // and every path is empty, because FirstOrDefault then finds nothing. Distance is
            // computed from the kitchen and customer lat-long strings after trimming surrounding
            // whitespace. Both rating counts are always set to zero here rather than read from
            // data.
            var order = await _context.Orders
                .AsNoTracking()
                .Include(o => o.Kitchen)
                .ThenInclude(k => k.KitchenImages)
                .Include(o => o.CustomerAddress)   // to get Customer Location & drop-off address
                .Where(o => o.Id == OrderId)
                .Select(o => new OrderNotificationDetailsViewModel
                {
                    Id = o.Id,
                    InvoiceNo = o.InvoiceNo,
                    // Kitchen Info
                    Kitchen = new OrderNotificationKitchenViewModel
                    {
                        Id = o.Kitchen.Id,
                        Name = o.Kitchen.Name,
                        Geolocation = o.Kitchen.LongitudeLatitude,   // kitchen Lat-Long
                        Address = o.Kitchen.Address,
                        Image = o.Kitchen.KitchenImages.Any() ? o.Kitchen.KitchenImages.Where(s => !string.IsNullOrEmpty(s.Path)).Select(s => _objectStorageService.GetObject(s.Path, 30)).FirstOrDefault() : "",
                        Distance = CalculateDistanceChargesHelper.CalculateDistanceWithParsingLatLong(o.Kitchen.LongitudeLatitude.Trim(), o.CustomerAddress.LongitudeLatitude.Trim()),
                        Rating = new OrderKitchenRatingViewModel { TotalRatings = 0, RatedByUsers = 0 }
                    },
                    Customer = new OrderNotificationDropToViewModel
                    {
                        Id = o.CustomerId,
                        Address = o.CustomerAddress.Address,
                        Geolocation = o.CustomerAddress.LongitudeLatitude,
                    },
                    // Order Fees
                    GrandTotal = o.GrandTotal,
                    DeliveryFee = o.DeliveryFee
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Null when no order matches, because FirstOrDefaultAsync yields the default for an
            // empty result, so callers must handle an unknown id.
            return order;
        }
    }
}
