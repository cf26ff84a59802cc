/*
 * Builds a rider's profile view by reading one rider, matched on its user id, together with its
 * user, wallet, vehicles, reviews and documents in a single no-tracking query. The query projects
 * into an anonymous shape that already turns stored image keys into links through the object
 * storage service and collects the raw review ratings. The method then tallies those ratings into
 * per-star counts and copies everything into a RiderWithDetailsViewModel, filling vehicle fields
 * with defaults when no matching vehicle exists. It belongs to the partial RiderRepository and
 * relies on its _context and _objectStorageService fields.
 */
using Solvono.DataObject;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Serilog;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository: GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// Returns a default-constructed view model instead of null when nothing matches. The
        /// RiderId argument is compared with the rider's UserId, not its Id, so callers must pass
        /// the user id.
        /// </summary>
        public async Task<RiderWithDetailsViewModel> GetRiderWithDetailsAsync(Guid RiderId, CancellationToken cancellationToken)
        {
             // AsNoTracking keeps this read-only result out of the change tracker. The GetObject
             // calls sit in the final projection, so EF Core runs them in memory on the row it
             // reads. A null Image, Front or Back key becomes an empty string, while an empty
             // document key becomes null. Only the first vehicle whose Status casts to 1 is kept,
             // and documents come newest first. AverageRating averages the Rating values as
             // decimals and falls back to 0 when there are no reviews, so Average never runs on an
             // empty set.
             var rider = await _context.Riders
                .AsNoTracking()
                .Include(r => r.RiderVehicles)
                .Include(r => r.User)
                    .ThenInclude(r => r.Wallet)
                .Include(r => r.CustomerRiderReviews)
                .Include(r => r.Documents)
                .Where(r => r.UserId == RiderId)
                .Select(r => new
                {
                    r.Id,
                    Name = r.User.Name,
                    r.FirstName,
                    r.MiddleName,
                    r.LastName,
                    r.FoodHandlersPermit,
                    r.SocialSecurityNumber,
                    r.InsuranceCard,
                    r.IsInsuredBy,
                    Email = r.User.Email,
                    r.Is_Online,
                    Send_Email = r.User.Send_Email,
                    Send_SMS = r.User.Send_SMS,
                    Send_Push = r.User.Send_Push,
                    TimeZone = r.User.TimeZone,
                    CreatedAt = r.User.CreatedAt,
                    Image = r.Image != null ? _objectStorageService.GetObject(r.Image, 30)! : "",
                    front = r.Front != null ? _objectStorageService.GetObject(r.Front, 30)! : "",
                    back = r.Back != null ? _objectStorageService.GetObject(r.Back, 30)! : "",
                    r.Biography,
                    r.PhoneNumber,
                    r.IsAvailable,
                    r.Address,
                    r.Address1,
                    r.Address2,
                    r.LongitudeLatitude,
                    r.Street,
                    r.Apartment,
                    r.PostCode,
                    r.City,
                    r.State,
                    r.Country,
                    r.DeviceToken,
                    Balance = r.User.Wallet!.Balance,
                    RiderVehicle = r.RiderVehicles.Where(v => (int)v.Status == 1)
                        .Select(v => new
                        {
                            v.VehicleModel,
                            v.VehicleNumber,
                            v.LicenseNumber,
                            v.VehicalType
                        }).FirstOrDefault(),
                    CountReviews = r.CustomerRiderReviews.Count(),
                    AverageRating = r.CustomerRiderReviews.Any()
                        ? r.CustomerRiderReviews.Average(cr => (decimal)(int)cr.Rating)
                        : 0,
            RiderDocuments = r.Documents != null
                ? r.Documents.OrderByDescending(img => img.CreatedAt).Select(img => new RiderDocumentViewModel
                {
                    Id = img.Id,
                    Image = !string.IsNullOrEmpty(img.Image) ? _objectStorageService.GetObject(img.Image, 30)! : null
                }).ToList()
                : new List<RiderDocumentViewModel>(),
                    RatingGroups = r.CustomerRiderReviews.Select(cr => cr.Rating).ToList()
                })
                .FirstOrDefaultAsync(cancellationToken);
        
            // FirstOrDefaultAsync yields null when no rider has this user id.
            if (rider == null)
                return new RiderWithDetailsViewModel();
        
            // Counts each Rating value once per review. For example, ratings Five, Five, Two give
            // {Five: 2, Two: 1}. Values that never occur are absent from the dictionary, which is
            // why the lookups below default to 0.
            var ratingsDictionary = rider.RatingGroups
                .GroupBy(r => r)
                .ToDictionary(g => g.Key, g => g.Count());
        
            // Vehicle fields fall back to empty strings and VehicalType.Bike when no vehicle
            // matched. With the example ratings above, TotalFive is 2, TotalTwo is 1 and the rest
            // are 0, while CountReviews is 3.
            return new RiderWithDetailsViewModel
            {
                Id = rider.Id,
                Name = rider.Name,
                FirstName = rider.FirstName,
                MiddleName = rider.MiddleName,
                LastName = rider.LastName,
                FoodHandlersPermit = rider.FoodHandlersPermit,
                SocialSecurityNumber = rider.SocialSecurityNumber,
                InsuranceCard = rider.InsuranceCard,
                Front = rider.front,
                Back = rider.back,
                Email = rider.Email,
                Send_Email = rider.Send_Email,
                Send_SMS = rider.Send_SMS,
                Send_Push = rider.Send_Push,
                TimeZone = rider.TimeZone,
                CreatedAt = rider.CreatedAt,
                Image = rider.Image,
                Is_Online = rider.Is_Online,
                IsAvailable = rider.IsAvailable,
                Biography = rider.Biography,
                PhoneNumber = rider.PhoneNumber,
                Address = rider.Address,
                Address1 = rider.Address1,
                Address2 = rider.Address2,
                IsInsuredBy = rider.IsInsuredBy,
                LongitudeLatitude= rider.LongitudeLatitude,
                Street= rider.Street,
                Apartment= rider.Apartment,
                PostCode= rider.PostCode,
                City= rider.City,
                State= rider.State,
                Country= rider.Country,
                DeviceToken= rider.DeviceToken,
                RiderDocuments = rider.RiderDocuments,
                Balance =  rider.Balance,
            
                VehicleModel = rider.RiderVehicle?.VehicleModel ?? string.Empty,
                VehicleNumber = rider.RiderVehicle?.VehicleNumber ?? string.Empty,
                LicenseNumber = rider.RiderVehicle?.LicenseNumber ?? string.Empty,
                vehicalType = rider.RiderVehicle?.VehicalType ?? VehicalType.Bike,
                AverageRating = rider.AverageRating,
                CountReviews = rider.CountReviews,
                Ratings = new RatingsDto
                {
                    TotalOnes = ratingsDictionary.TryGetValue(Rating.One, out var one) ? one : 0,
                    TotalTwo = ratingsDictionary.TryGetValue(Rating.Two, out var two) ? two : 0,
                    TotalThree = ratingsDictionary.TryGetValue(Rating.Three, out var three) ? three : 0,
                    TotalFour = ratingsDictionary.TryGetValue(Rating.Four, out var four) ? four : 0,
                    TotalFive = ratingsDictionary.TryGetValue(Rating.Five, out var five) ? five : 0
                }
            };
        }

    }
}
