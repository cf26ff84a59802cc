/*
 * Loads one rider's details by id with a single EF Core projection query that runs without change
 * tracking, then shapes the result into a RiderDetailsViewModel. The query collects the wallet
 * balance, one active vehicle, review statistics, the rider's documents with storage links from
 * _objectStorageService, and the raw list of ratings. A second, in-memory step counts ratings per
 * star value and copies everything into the view model, filling absent values with empty strings,
 * defaults or zero.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<RiderDetailsViewModel?> GetRiderByIdAsync(Guid RiderId, CancellationToken cancellationToken)
        {
            // The vehicle chosen is the first whose Status, cast to int, equals 1. Average is
            // guarded by Any and falls back to 0m, since averaging an empty set of reviews has no
            // value. Documents come back newest first by CreatedAt, and a document whose Image key
            // is null or empty gets a null Image instead of a GetObject link. Ratings are fetched
            // as a flat list so the per-star grouping can be done in memory.
            var details = await _context.Riders
                .AsNoTracking()
                .Include(r => r.RiderVehicles)
                .Include(r => r.User)
                    .ThenInclude(r => r.Wallet)
                .Include(r => r.CustomerRiderReviews)
                .Include(r => r.Documents)
                .Where(r => r.Id == RiderId)
                .Select(r => new
                {
                    Balance = r.User.Wallet.Balance,
                    RiderVehicle = r.RiderVehicles
                        .Where(v => (int)v.Status == 1)
                        .Select(v => new
                        {
                            v.VehicleModel,
                            v.VehicleNumber,
                            v.LicenseNumber,
                            v.VehicalType
                        })
                        .FirstOrDefault(),
                    CountReviews = r.CustomerRiderReviews.Count(),
                    AverageRating = r.CustomerRiderReviews.Any()
                        ? r.CustomerRiderReviews.Average(cr => (decimal)(int)cr.Rating)
                        : 0m,
                    RiderDocuments = r.Documents != null
                        ? r.Documents
                            .OrderByDescending(img => img.CreatedAt)
                            .Select(img => new RiderDocumentViewModel
                            {
                                Id = img.Id,
                                Image = !string.IsNullOrEmpty(img.Image)
                                    ? _objectStorageService.GetObject(img.Image, 30)
                                    : null
                            })
                            .ToList()
                        : new List<RiderDocumentViewModel>(),
                    RatingGroups = r.CustomerRiderReviews
                        .Select(cr => cr.Rating)
                        .ToList()
                })
                .FirstOrDefaultAsync(cancellationToken);

            // If no rider has this id, the method returns an empty view model rather than null, so
            // callers see default and zero fields.
            if (details == null)
                return new RiderDetailsViewModel();

            // Counts how often each rating occurs; for example, ratings Five, Five, Three give
            // {Five: 2, Three: 1}.
            var ratingDictionary = details.RatingGroups
                .GroupBy(r => r)
                .ToDictionary(g => g.Key, g => g.Count());
            // With no matching vehicle, the vehicle strings become empty and vehicalType takes its
            // default. Any star value missing from the dictionary counts as 0, so the example
            // above gives TotalFive 2, TotalThree 1 and 0 for the other three.
            var dto = new RiderDetailsViewModel
            {
                Balance = details.Balance,
                VehicleModel = details.RiderVehicle?.VehicleModel ?? string.Empty,
                VehicleNumber = details.RiderVehicle?.VehicleNumber ?? string.Empty,
                LicenseNumber = details.RiderVehicle?.LicenseNumber ?? string.Empty,
                vehicalType = details.RiderVehicle?.VehicalType ?? default(VehicalType),
                AverageRating = details.AverageRating,
                CountReviews = details.CountReviews,
                RiderDocuments = details.RiderDocuments,
                Ratings = new RatingsDto
                {
                    TotalOnes = ratingDictionary.TryGetValue(Rating.One, out var one) ? one : 0,
                    TotalTwo = ratingDictionary.TryGetValue(Rating.Two, out var two) ? two : 0,
                    TotalThree = ratingDictionary.TryGetValue(Rating.Three, out var three) ? three : 0,
                    TotalFour = ratingDictionary.TryGetValue(Rating.Four, out var four) ? four : 0,
                    TotalFive = ratingDictionary.TryGetValue(Rating.Five, out var five) ? five : 0
                }
            };

            return dto;
        }
    }
}
