/*
 * Builds the customer-facing detail view for one kitchen. It parses the caller's "lat,lon" string,
 * reads the user's creation time, and then runs one projected query on the kitchen. That query
 * fills in storage-resolved images, timings, categories that have food items, the average review
 * rating, distance from the user, and the promotions that apply to this user. Afterwards it sets
 * the ETA from that distance and zeroes the commission fields. An unknown kitchen yields an empty
 * view model, not null.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CalculateCharges;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository :GenericRepository<Customer>, ICustomerRepository
{
    public async Task<CustomerKitchenViewModel> GetKitchenDetailsAsync(Guid UserId, PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto, CancellationToken cancellationToken)
    {
        // One UTC timestamp is captured so the promotion date check compares against a single
        // "today" in UTC dates.
        var datetimenow = DateTime.UtcNow;

        // The location is expected as "lat,lon" with latitude first. Input without a comma fails
        // on index 1, and a non-numeric part makes decimal.Parse throw.
        var userLoginLocation = publicCustomerKitchenVisitDto.LatitudeLongitude.Trim().Split(',');

        decimal userLat = decimal.Parse(userLoginLocation[0]);
        decimal userLon = decimal.Parse(userLoginLocation[1]);

        // The creation time is used only by the ForUsers 0 promotion rule below.
        var userCreatedAt = await _context.Users
            .Where(usr => usr.Id == UserId)
            .Select(usr => usr.CreatedAt)
            .FirstOrDefaultAsync();


        // Storage URLs and distance come from helper calls inside the projection. Every image path
        // is passed to GetObject with 30, and an empty path becomes "" (or null for gallery
        // images).
        var kitchenData = await _context.Kitchens
            .Where(k => k.Id == publicCustomerKitchenVisitDto.KitchenId)
            .Select(k => new CustomerKitchenViewModel
            {
                Id = k.Id,
                Name = k.Name,
                Image = !string.IsNullOrEmpty(k.Image)
                    ? _objectStorageService.GetObject(k.Image, 30)
                    : "",
                LongitudeLatitude = k.LongitudeLatitude,
                Biography = k.Biography,
                DeliveryType = k.DeliveryType,
                DineIn = k.DineIn,
                RatedByUsers = 0,
                IsAvailable = k.IsAvailable,

                Rating = _context.CustomerOrderReviews
                    .Where(r => (r.OrderId != null && r.Order.KitchenId == k.Id) || (r.KitchenId != null && r.KitchenId == k.Id))
                    .Any()
                        ? _context.CustomerOrderReviews
                            .Where(r => (r.OrderId != null && r.Order.KitchenId == k.Id) || (r.KitchenId != null && r.KitchenId == k.Id))
                            .Average(r => (double)r.Rating)
                        : 0,
                Images = k.KitchenImages.Select(img => new KitchenImagesViewModel
                {
                    Id = img.Id,
                    Image = !string.IsNullOrEmpty(img.Path)
                        ? _objectStorageService.GetObject(img.Path, 30)
                        : null
                }).ToList(),

                Timings = k.KitchenTimings.Select(g => new KitchenTimingsViewModel
                {
                    KitchenTimingType = g.KitchenTimingType,
                    OpeningTime = g.OpeningTime,
                    ClosingTime = g.ClosingTime,
                    DayOfWeek = g.DayOfWeek,
                    SpecificDate = g.SpecificDate,
                    Status = g.Status
                }).ToList(),
                DeliveryCharges = 0,
                DeliveryDistance = 0,
                Distance = CalculateDistanceChargesHelper.GetDistance(userLat, userLon, k.LongitudeLatitude.Trim()),
                Categories = k.Categories
                    .Where(c => c.FoodItems.Any())
                    .Select(c => new CategoriesViewModel
                    {
                        Id = c.Id,
                        Name = c.Name,
                        Image = !string.IsNullOrEmpty(c.Image)
                            ? _objectStorageService.GetObject(c.Image, 30)
                            : "",
                    }).ToList(),

                Promotions = k.Promotions
                    .Where(p =>
                        // ForUsers = 0 → user registered within the promotion period
                        ((int)p.ForUsers == 0
                            && userCreatedAt != null
                            && userCreatedAt.Date >= p.StartDate.Date
                            && userCreatedAt.Date <= p.EndDate.Date)

                        // OR ForUsers = 1 → promotion is currently active
                        || ((int)p.ForUsers == 1
                            && p.StartDate.Date <= datetimenow.Date
                            && p.EndDate.Date >= datetimenow.Date)
                    )
                    .Select(p => new KitchenPromotionsViewModel
                    {
                        Id = p.Id,
                        CodeName = p.CodeName,
                        Description = p.Description,
                    })
                    .ToList(),
            })
            .FirstOrDefaultAsync(cancellationToken);

        // A missing kitchen returns a default model, so callers must detect "not found" from its
        // empty fields rather than a null.
        if (kitchenData == null)
            return new CustomerKitchenViewModel();

        // The ETA uses the computed distance with a fixed value of 20 as the second argument.
        kitchenData.ETA = CalculateDistanceChargesHelper.CalculateETA(kitchenData.Distance, Convert.ToDecimal(20));

        // All three commission values are set to zero for every kitchen returned here.
        kitchenData.KitchenCommission = 0;
        kitchenData.ServiceFeeCommission = 0;
        kitchenData.RiderCommission = 0;

        return kitchenData;
    }
}
