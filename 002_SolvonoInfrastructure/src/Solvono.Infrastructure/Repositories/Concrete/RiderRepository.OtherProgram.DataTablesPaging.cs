/*
 * Serves rider data for three screens: a searchable, sortable, paged rider grid; a star-rating
 * summary for one rider; and the newest order of one rider, projected into a view model. The grid
 * method fills an ExpandoObject with the keys data, draw, recordsTotal and recordsFiltered, which
 * is the shape a DataTables-style grid reads. The only state the methods share is the injected
 * _context, and no method depends on another, so they can be called in any order.
 */
using AutoMapper;
using Solvono.DataObject.DTOs.General;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Riders;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Helpers;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Data = Solvono.DataObject.Entities.Data;


namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<ExpandoObject> GetPagedAsync(DtParameters dtParameters)
        {
            var searchBy = dtParameters.Search?.Value;

            var orderCriteria = "Id";
            var orderAscendingDirection = true;

            // Without a sort request the grid falls back to ordering by Id, ascending. Only the
            // first sort entry is used, and its column index picks the property name from Columns.
            if (dtParameters.Order != null)
            {
                orderCriteria = dtParameters.Columns[dtParameters.Order[0].Column].Data;
                // Only "asc", in any letter case, gives ascending. Any other direction value sorts
                // descending.
                orderAscendingDirection = dtParameters.Order[0].Dir.ToString().ToLower() == "asc";
            }

            IQueryable<Rider> 
                result = _context.Riders.Include(i => i.RiderCars).ThenInclude(x=>x.Car.Brand).AsNoTracking();

            if (!string.IsNullOrEmpty(searchBy))
            {
                // The name match ignores case because both sides are upper-cased. The phone match
                // on PhoneNumber6 is a plain substring test that keeps case. Since && binds
                // tighter than ||, each null check guards only its own field.
                result = result.Where(r =>
                    r.FullName != null && r.FullName.ToUpper().Contains(searchBy.ToUpper()) ||
                    r.PhoneNumber6 != null && r.PhoneNumber6.Contains(searchBy)
                    );
            }

            // Sorting is applied before counting and paging, so each page is cut from the already
            // ordered sequence.
            result = result.OrderBy(orderCriteria, orderAscendingDirection);

            var filteredResultsCount = await result.CountAsync();
            // recordsTotal counts every rider and ignores the search term, while recordsFiltered
            // reflects it. With 50 riders and 7 matches, the grid gets 50 and 7.
            var totalResultsCount = await _context.Riders.CountAsync();

            var expando = new ExpandoObject();
            IDictionary<string, object?> expandoDict = expando;
            // The page number is Start divided by Length in integer division, so Start 20 with
            // Length 10 gives 2. Length must be non-zero, or the division throws.
            expandoDict["data"] = ToPaginatedList(result, dtParameters.Start / dtParameters.Length, dtParameters.Length);
            expandoDict["draw"] = dtParameters.Draw;
            expandoDict["recordsTotal"] = totalResultsCount;
            expandoDict["recordsFiltered"] = filteredResultsCount;
            return expando;
        }

        public async Task<AverageRatingDto> GetAverageRatingSummary(Guid id, CancellationToken cancellationToken)
        {
            // A review counts for the rider through its own RiderId, or through its order's
            // RiderId when its own is null. GroupBy on a constant folds all matching reviews into
            // one group, so the average and the five star counts come from a single query. With no
            // matching reviews there is no group, and the result is null.
            var averageRating = await _context.CustomerRiderReviews.AsNoTracking()
                .Where(r => r.RiderId != null ? r.RiderId == id : r.Order.RiderId == id).GroupBy(_ => 1)
                .Select(group => new AverageRatingDto
                {
                    AverageRating = group.Average(r => (double)r.Rating),
                    TotalReviews = group.Count(),
                    RatingStars = new Dictionary<string, int>
                    {
                        { "TotalOne", group.Count(r => r.Rating == 1) },
                        { "TotalTwo", group.Count(r => r.Rating == 2) },
                        { "TotalThree", group.Count(r => r.Rating == 3) },
                        { "TotalFour", group.Count(r => r.Rating == 4) },
                        { "TotalFive", group.Count(r => r.Rating == 5) },
                    }
                })
                .FirstOrDefaultAsync(cancellationToken);

            // A rider with no reviews gets zeros instead of null, so callers always find all five
            // star keys.
            if(averageRating == null)
            {
                averageRating = new AverageRatingDto()
                {
                    AverageRating = 0,
                    TotalReviews = 0,
                    RatingStars = new Dictionary<string, int>
                    {
                        { "TotalOne", 0 },
                        { "TotalTwo", 0 },
                        { "TotalThree", 0 },
                        { "TotalFour", 0 },
                        { "TotalFive", 0 },
                    }
                };
            }

            return averageRating;
        }
        public async Task<RiderCurrentOrderViewModel?> GetCurrentRiderOrder(Guid RiderId, bool asNoTracking = false)
        {
            // Tracking is on by default so the returned data can come from entities that are later
            // edited. Pass true for read-only use.
            var riderCurrentOrder = asNoTracking ? _context.Orders.AsNoTracking() : _context.Orders;

            // "Current" means the order with the latest CreatedAt, whatever its status. The method
            // returns null when the rider has no orders. The car fields check RiderCar for null so
            // that an order without a car yields null car details.
            return await riderCurrentOrder.Where(o => o.RiderId == RiderId).OrderByDescending(o => o.CreatedAt)
                .Select(o => new RiderCurrentOrderViewModel
                {
                    OrderId = o.Id,
                    RiderId = o.RiderId,
                    RiderName = o.Rider!.FullName,
                    OrderStatus = o.Status,
                    User = new Map_GetUserDataForOrderVM
                    {
                        UserId = o.User!.Id,
                        UserName = o.User.FullName,
                        UserPhoneNumber = o.User.PhoneNumber,
                        UserPhoneCode = o.User.PhoneCode,
                        ProfilePictureName = o.User!.ProfilePictureName,
                    },
                    User_Location = new Map_GetUserLocationForOrderVM
                    {
                        Latitude = o.UserLocation!.Latitude,
                        Longitude = o.UserLocation.Longitude,
                        Address = o.UserLocation.Address,
                        Address1 = o.UserLocation.Address1,
                    },
                    Rider_Location = new Map_GetRiderLocationForOrderVM
                    {
                        Latitude = o.Rider.Latitude,
                        Longitude = o.Rider!.Longitude
                    },
                    Credit = new Map_OrderCreditViewModel
                    {
                        PaymentId = o.PaymentId,
                        InstallmentReferenceNo = o.InstallmentReferenceNo,
                        InstallmentNationalId = o.InstallmentNationalId,
                        OrderMobileNumber = o.OrderMobileNumber
                    },
                    Rider_Car = new Map_RiderCarForOrderVM
                    {
                        CarModelYear = o.RiderCar != null && o.RiderCar.ModelYear != null ? o.RiderCar.ModelYear : null,
                        CarPlateNo = o.RiderCar != null && o.RiderCar.PlateNo != null ? o.RiderCar.PlateNo : null,
                        BrandName = o.RiderCar != null && o.RiderCar.Car.Brand != null ? o.RiderCar.Car.Brand.brandNameEn : null,
                        CarName = o.RiderCar != null && o.RiderCar.Car != null ? o.RiderCar.Car.CarName : null,
                        CarColor = o.RiderCar != null && o.RiderCar.Color != null ? o.RiderCar.Color : null,
                    },
                    RiderToken = o.Rider!.Token,
                    UserToken = o.User!.Token
                }).FirstOrDefaultAsync();
        }
    }
}
