/*
 * Loads one kitchen by id and flattens it into a single view model for display, pulling in the
 * owning user, the verifier's name, and the kitchen's image, document and timing lists. One query
 * projects everything at once. Stored image and document paths are turned into retrievable values
 * through the object storage service, always passing 30 as the second argument. Lists with no rows
 * come back empty, and an unknown id yields null.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        /// <summary>
        /// Returns null when no kitchen has the given id, because the query ends in
        /// FirstOrDefaultAsync. Nothing here filters on status, so any kitchen with a matching id
        /// is returned. The cancellation token is passed only to that final async call.
        /// </summary>
        public async Task<KitchenViewModel> GetKitchenPendingRequests(Guid kitchenId,CancellationToken cancellationToken)
        {
            // Some fields are set to a constant 0 rather than read from data: delivery charges,
            // delivery distance, reviews and average rating. VerifiedBy gets the verifier's name
            // only when VerifiedById is set and null otherwise. A kitchen with no Image path gets
            // a null image rather than a storage call. Images and documents are sorted newest
            // first by CreatedAt. Timings are sorted by DayOfWeek after projection, so entries for
            // Sunday come before Monday. A path that is null or empty in any image or document
            // entry becomes a null value and skips the storage service.
            return await _context.Kitchens.Where(k => k.Id == kitchenId).ApplyTracking(true).
                Include(k=>k.User).
                  Include(k => k.KitchenImages).
                 Include(k => k.KitchenTimings).
                 Include(k => k.VerifiedBy).
                Select(k => new KitchenViewModel
                {
                    Id = k.Id,
                    SolvonoNumber=k.User.SolvonoNumber,
                    KitchenName = k.Name,
                    OwnerName = k.User.Name,
                    FirstName = k.FirstName,
                    MiddleName = k.MiddleName,
                    LastName = k.LastName,
                    FoodHandlersPermit = k.FoodHandlersPermit,
                    SocialsecurityNumber = k.SocialSecurityNumber,
                    Address = k.Address,
                    Address1=k.Address1,
                    Address2=k.Address2,
                    Biography = k.Biography,
                    City = k.City,
                    State = k.State,
                    Country = k.Country,
                    Date= k.CreatedAt,
                    VerifiedAt= k.VerifiedAt,
                    LiscenseNo=k.License,
                    Email = k.User.Email,
                    PhoneNo=k.PhoneNumber,
                    DeliveryType=k.DeliveryType.ToString(),
                    DeliveryCharges=0,
                    DeliveryDistance=0,
                    Commission=k.Commisiion,
                    BlockReason=k.BlockReason,
                    VerifiedReason=k.VerifiedReason,
                    AdditionalNotes=k.AdditionalNotes,
                    Status= k.User.Status,
                    VerifiedBy= k.VerifiedById != null ? k.VerifiedBy.Name : null,
                    Reviews=0,
                    AverageRating=0,

                    image = !string.IsNullOrEmpty(k.Image) ? _objectStorageService.GetObject(k.Image, 30) : null,
                    Images = k.KitchenImages != null
                        ? k.KitchenImages
                            .OrderByDescending(img => img.CreatedAt)
                            .Select(img => new KitchenImagesViewModel
                            {
                                Id = img.Id,
                                Image = !string.IsNullOrEmpty(img.Path) ? _objectStorageService.GetObject(img.Path, 30) : null
                            })
                            .ToList()
                        : new List<KitchenImagesViewModel>(),
                    Documents = k.KitchenDocuments != null
                        ? k.KitchenDocuments
                        .OrderByDescending(img => img.CreatedAt)
                        .Select(i => new KitchenDocuments
                        {
                            Id = i.Id,
                            Path = !string.IsNullOrEmpty(i.Path) ? _objectStorageService.GetObject(i.Path, 30) : null
                        })
                        .ToList()
                        : new List<KitchenDocuments>(),
                    Timings = k.KitchenTimings != null
                        ? k.KitchenTimings
                        .Select(g => new KitchenTimingsViewModel
                        {
                            KitchenTimingType = g.KitchenTimingType,
                            OpeningTime = g.OpeningTime,
                            ClosingTime= g.ClosingTime,
                            DayOfWeek=g.DayOfWeek,
                            SpecificDate=g.SpecificDate,
                            Status=g.Status
                        })
                        .OrderBy(kt => kt.DayOfWeek)
                        .ToList()
                        : new List<KitchenTimingsViewModel>(),

                }).FirstOrDefaultAsync(cancellationToken);
                
        }
    }
}
