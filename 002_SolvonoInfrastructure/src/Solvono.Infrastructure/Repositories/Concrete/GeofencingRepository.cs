/*
 * Reads and updates geofence data through the shared ApplicationDbContext: commission figures for
 * one zone, the default-commission row, geofence polygons paired with kitchen locations, paged
 * admin listings and delivery-distance charges. Most reads project straight into view models
 * inside the query, so only the selected columns leave the database, and polygon vertices are
 * always sorted by coordinate Id. The two writes reach the database at different times:
 * UpdateDefaultCommissionAsync only marks the entity in the context and relies on a later save by
 * the caller, while DeleteDeliveryChargesAsync deletes at once. Geofence creation times are
 * formatted to strings here, optionally shifted into a time zone the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Repository for Geofence built on GenericRepository; it keeps its own reference to the
    /// context so it can also query Kitchens, DefaultCommissions and DeliveryDistanceCharges.
    /// </summary>
    public class GeofencingRepository : GenericRepository<Geofence>, IGeofencingRepository
    {
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Used only to shift CreatedAt into the caller's time zone when the geofence listings
        /// format their timestamps.
        /// </summary>
        private readonly ITimeZoneHelper _timeZoneHelper;

        public GeofencingRepository(ApplicationDbContext context, ITimeZoneHelper timeZoneHelper) : base(context)
        {
            _context = context;
            _timeZoneHelper = timeZoneHelper;
        }

        public async Task<KitchenZoneDataViewModel> GetGeofenceCommissionsAsync(Guid GeofenceId, CancellationToken cancellationToken)
        {
            // Reads only the three commission columns; returns null when no geofence has this Id.
            return await _context.Geofences.Where(g => g.Id == GeofenceId).Select(g => new KitchenZoneDataViewModel { KitchenCommission = g.KitchenCommission, ServiceFeeCommission = g.ServiceFeeCommission, RiderCommission = g.RiderCommission }).FirstOrDefaultAsync();
        }

        public async Task<decimal> GetGeofenceServiceCommissionAsync(Guid GeofenceId, CancellationToken cancellationToken)
        {
            // The projection is a non-nullable decimal, so a missing geofence yields 0, which
            // cannot be told apart here from a stored zero commission.
            return await _context.Geofences.Where(g => g.Id == GeofenceId).Select(g => g.ServiceFeeCommission).FirstOrDefaultAsync();
        }
        public async Task<DefaultCommissions?> GetDefaultCommissionAsync(CancellationToken cancellationToken)
        {
            // Takes the first row with no filter or ordering, so with more than one row this query
            // does not fix which one comes back; null when the table is empty.
            return await _context.DefaultCommissions?.FirstOrDefaultAsync();
        }

        public async Task<bool> UpdateDefaultCommissionAsync(UpdateDefaultCommissionsDto updateDefaultCommissionsDto, CancellationToken cancellationToken)
        {
            // The row is found by the Id carried in the DTO; when no row matches, the method
            // returns false and changes nothing.
            var defaultCommission = await _context.DefaultCommissions.FirstOrDefaultAsync(dc => dc.Id == updateDefaultCommissionsDto.Id, cancellationToken);
            if (defaultCommission == null)
            {
                return false;
            }
            defaultCommission.ServiceFeeCommission = updateDefaultCommissionsDto.ServiceFeeCommission;
            defaultCommission.RiderCommission = updateDefaultCommissionsDto.RiderCommission;
            defaultCommission.KitchenCommission = updateDefaultCommissionsDto.KitchenCommission;
            defaultCommission.UpdatedAt = DateTime.UtcNow;
            // Nothing is saved here: the row is only marked as modified in the context, so the new
            // values reach the database only when the caller saves. A result of true means the row
            // was found and changed in memory.
            _context.DefaultCommissions.Update(defaultCommission);
            return true;
        }
        public async Task<AllGeofences_AllKitchensViewModel> GetAllGeofences_AllKitchensAsync(CancellationToken cancellationToken)
        {
            // Two queries run one after the other on the same context, because a DbContext does
            // not support parallel operations: every geofence with its ordered vertices, then
            // every kitchen. Image handling works as follows: a kitchen with no images gets an
            // empty string. A kitchen whose images include a non-empty path gets the first such
            // path. A kitchen whose only image has an empty path gets null.
            var viewModel = new AllGeofences_AllKitchensViewModel();

            // Geofences
            viewModel.Geofences = await _context.Geofences.Where(g => g.Coordinates != null).Select(g => new GeofenceViewModel
            {
                Id = g.Id,
                Name = g.Name,
                Coordinates = g.Coordinates.OrderBy(c => c.Id).Select(c => new GeofenceCoordinatesViewModel
                {
                    Latitude = c.Lattitude,
                    Longitude = c.Longitude
                }).ToList()
            }).ToListAsync(cancellationToken);

            // Kitchens
            viewModel.Kitchens = await _context.Kitchens.Select(k => new GeofenceKitchensViewModel
            {
                Id = k.Id,
                Name = k.Name,
                Image = k.KitchenImages.Any()
                       ? k.KitchenImages.Where(s => !string.IsNullOrEmpty(s.Path)).Select(s => s.Path).FirstOrDefault()
                       : "",
                LatLng = k.LongitudeLatitude,
                CreatedAt = k.CreatedAt,
                Status = k.IsAvailable
            }).ToListAsync(cancellationToken);

            return viewModel;
        }
        public async Task<AllGeofences_OneKitchenViewModel> GetAllGeofences_WithOneKitchenAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            // Uses the same geofence query as the all-kitchens version, but Kitchen is the single
            // kitchen matching KitchenId, or null if none matches; Status is not filled in this
            // variant.
            var viewModel = new AllGeofences_OneKitchenViewModel();

            // Geofences
            viewModel.Geofences = await _context.Geofences.Where(g => g.Coordinates != null).Select(g => new GeofenceViewModel
            {
                Id = g.Id,
                Name = g.Name,
                Coordinates = g.Coordinates.OrderBy(c => c.Id).Select(c => new GeofenceCoordinatesViewModel
                {
                    Latitude = c.Lattitude,
                    Longitude = c.Longitude
                }).ToList()
            }).ToListAsync(cancellationToken);

            // Kitchens
            viewModel.Kitchen = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => new GeofenceKitchensViewModel
            {
                Id = k.Id,
                Name = k.Name,
                Image = k.KitchenImages.Any()
                       ? k.KitchenImages.Where(s => !string.IsNullOrEmpty(s.Path)).Select(s => s.Path).FirstOrDefault()
                       : "",
                LatLng = k.LongitudeLatitude,
                CreatedAt = k.CreatedAt
            }).FirstOrDefaultAsync(cancellationToken);

            return viewModel;
        }
        public async Task<AllGeofences_KitchenReOrderDetailsViewModel> GetAllGeofences_KitchenReOrderDetailsAsync(Guid KitchenId, CancellationToken cancellationToken)
        {
            // A lighter variant: each geofence carries only its Id and vertices, with no Name. The
            // kitchen brings its location plus DeliveryType and FreeDelivery, and is null for an
            // unknown KitchenId.
            var viewModel = new AllGeofences_KitchenReOrderDetailsViewModel();

            // Geofences
            viewModel.Geofences = await _context.Geofences.Where(g => g.Coordinates != null).Select(g => new GeofenceViewModel
            {
                Id = g.Id,
                Coordinates = g.Coordinates.OrderBy(c => c.Id).Select(c => new GeofenceCoordinatesViewModel
                {
                    Latitude = c.Lattitude,
                    Longitude = c.Longitude
                }).ToList()
            }).ToListAsync(cancellationToken);

            // Kitchens
            viewModel.Kitchen = await _context.Kitchens.Where(k => k.Id == KitchenId).Select(k => new GeofenceKitchenReOrderDetailsViewModel
            {
                Id = k.Id,
                LatLng = k.LongitudeLatitude,
                DeliveryType = k.DeliveryType,
                FreeDelivery = k.FreeDelivery
            }).FirstOrDefaultAsync(cancellationToken);

            return viewModel;
        }
        public async Task<GeofenceWithKitchensViewModel> GetGeofenceWithKitchensAsync(Guid geofenceId, CancellationToken cancellationToken)
        {
            // Id is copied from the argument rather than read from the row; once the filter
            // matches, the two are equal. Kitchens is a subquery over every kitchen, not only
            // those inside this geofence. The whole result is null when the geofence does not
            // exist.
            return await _context.Geofences.Where(g => g.Id == geofenceId)
                .Select(g => new GeofenceWithKitchensViewModel
                {
                    Id = geofenceId,
                    Coordinates = g.Coordinates.OrderBy(c => c.Id).Select(c => new GeofenceCoordinatesViewModel
                    {
                        Latitude = c.Lattitude,
                        Longitude = c.Longitude
                    })
                    .ToList(),
                    Kitchens = _context.Kitchens.Select(k => new GeofenceKitchensViewModel
                    {
                        Id = k.Id,
                        Name = k.Name,
                        Image = k.KitchenImages.Any()
                        ? k.KitchenImages.Where(s => !string.IsNullOrEmpty(s.Path)).Select(s => s.Path)
                            .FirstOrDefault()
                        : "",
                        LatLng = k.LongitudeLatitude,
                        CreatedAt = k.CreatedAt
                    }).ToList()
                }).FirstOrDefaultAsync(cancellationToken);



        }
        public async Task<(List<GeofencingVM>, int)> GetAllGeofencing(string Timezone, Expression<Func<Geofence, bool>> filter, Func<IQueryable<Geofence>, IOrderedQueryable<Geofence>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // A null filter matches every geofence.
            var query = _context.Geofences.ApplyTracking(asNoTracking)
                .Include(k => k.Coordinates)
                .Include(k => k.DeliveryDistanceCharges)
                .Where(filter ?? (k => true));
            // With no orderBy, the newest geofences come first. Ordering is applied before
            // counting and paging, so each page is cut from the same sequence.
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.CreatedAt);
            // datacount is the total number of filtered rows before paging. For example, with 45
            // matches the list holds only the requested page while the count stays 45, so the
            // caller can work out how many pages exist.
            var datacount = await query.CountAsync(cancellationToken);

            // Zero matches skip the page query and return an empty list with a count of 0.
            if (datacount == 0)
            {
                return (new List<GeofencingVM>(), datacount);
            }

            // CreatedAt becomes a 12-hour string with an AM/PM designator; for example, 14:05:09
            // formats as 02:05:09 PM in an English culture. With a null Timezone, the stored UTC
            // value is formatted unchanged. Distance lists the geofence's delivery charge bands as
            // From, To and Price.
            var viewmodel = await query.ApplyPagination(validFilter).Select(b => new GeofencingVM
            {
                Id = b.Id,
                Name = b.Name,
                RiderCommission = b.RiderCommission,
                KitchenCommission = b.KitchenCommission,
                ServiceFeeCommission = b.ServiceFeeCommission,
                CreatedAt = Timezone != null ?_timeZoneHelper.ConvertUtcToUserLocalTime(Timezone, b.CreatedAt).ToString("dd/MM/yyyy, hh:mm:ss tt") : b.CreatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt"),
                Status = b.Status,
                Coordinates = b.Coordinates.OrderBy(x => x.Id).Select(x => new CoordinateVM
                {
                    Lat = x.Lattitude,
                    Lng = x.Longitude
                }).ToList(),
                Distance = b.DeliveryDistanceCharges.Select(x => new AddDeliveryDistanceChargesDto
                {
                    From = x.From,
                    To = x.To,
                    Price = x.Price
                }).ToList()
            }).ToListAsync(cancellationToken);
            return (viewmodel, datacount);
        }
        public async Task<GeofencingVM?> GetGeofence(Guid Id, string Timezone, CancellationToken cancellationToken)
        {

            // Builds the same projection as GetAllGeofencing for a single geofence found by Id,
            // passing true to ApplyTracking, which is the value the paging method uses by default;
            // the result is null when the Id matches nothing.
            var viewmodel = await _context.Geofences.Include(b => b.Coordinates).Include(k => k.DeliveryDistanceCharges).Where(b => b.Id == Id) .ApplyTracking(true).Select(b => new GeofencingVM
            {
                Id = b.Id,
                Name = b.Name,
                RiderCommission = b.RiderCommission,
                KitchenCommission = b.KitchenCommission,
                ServiceFeeCommission = b.ServiceFeeCommission,
                CreatedAt = Timezone != null ? _timeZoneHelper.ConvertUtcToUserLocalTime(Timezone, b.CreatedAt).ToString("dd/MM/yyyy, hh:mm:ss tt") : b.CreatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt"),
                Status = b.Status,
                Coordinates = b.Coordinates.OrderBy(x => x.Id).Select(x => new CoordinateVM
                {
                    Lat = x.Lattitude,
                    Lng = x.Longitude
                }).ToList(),
                Distance = b.DeliveryDistanceCharges.Select(x => new AddDeliveryDistanceChargesDto
                {
                    From = x.From,
                    To = x.To,
                    Price = x.Price
                }).ToList()
            }).FirstOrDefaultAsync(cancellationToken);
            return viewmodel;
        }
        public async Task<List<DeliveryDistanceChargesViewModel>> GetDeliveryDistanceChargesAsync(Expression<Func<DeliveryDistanceCharge, bool>> queryFilter, Func<IQueryable<DeliveryDistanceCharge>, IOrderedQueryable<DeliveryDistanceCharge>> orderBy, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // A null filter takes every charge, and with no orderBy the newest come first. The
            // count check only short-circuits to an empty list; there is no paging, so every match
            // is returned.
            var query = _context.DeliveryDistanceCharges.ApplyTracking(asNoTracking).Where(queryFilter ?? (k => true));
            query = orderBy == null ? query.OrderByDescending(k => k.CreatedAt) : orderBy(query);
            if (await query.CountAsync(cancellationToken) == 0)
            {
                return new List<DeliveryDistanceChargesViewModel>();
            }


            // Date uses a 24-hour format with no space after the comma, so 14:05 appears as
            // ",14:05" after the date, unlike the 12-hour geofence timestamps. It formats the raw
            // CreatedAt without any time-zone conversion.
            return await query.Select(k => new DeliveryDistanceChargesViewModel
            {
                Id = k.Id,
                From = k.From,
                To = k.To,
                Price = k.Price,
                Date = k.CreatedAt.ToString("dd/MM/yyyy,HH:mm"),
                IsActive = k.IsActive
            }).ToListAsync(cancellationToken);

        }

        public async Task<bool> AnyDeliveryChargeExistsAsync(Guid Id, CancellationToken cancellationToken)
        {
            // Returns true when at least one delivery charge other than the given Id exists. For
            // example, if the table holds one row and its Id is passed, the result is false.
            return await _context.DeliveryDistanceCharges.AnyAsync(k => k.Id != Id, cancellationToken);
        }

        public async Task DeleteDeliveryChargesAsync(Guid Id, CancellationToken cancellationToken)
        {
            // ExecuteDeleteAsync sends the DELETE straight to the database and bypasses the change
            // tracker, so it takes effect without SaveChanges; an unknown Id simply deletes
            // nothing.
            await _context.DeliveryDistanceCharges.Where(k => k.Id == Id).ExecuteDeleteAsync(cancellationToken);
        }
    }
}
