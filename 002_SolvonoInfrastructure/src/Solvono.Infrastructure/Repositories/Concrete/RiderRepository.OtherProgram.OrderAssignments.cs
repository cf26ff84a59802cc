/*
 * Gathers rider data for an admin-style view and pages through rider documents, both read from the
 * shared database context supplied by the generic repository base. The details method runs five
 * separate queries in turn (rider profile, assigned orders, payment totals by status, ratings,
 * documents), then assembles them into one view model, deriving verification, availability status,
 * balances and average rating in memory. The paging method counts the filtered documents first and
 * only fetches a page when there is something to return. Both methods turn stored image paths into
 * object-storage results and shift UTC timestamps into the rider user's time zone when one is
 * available.
 */
using Solvono.DataObject.Data;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums.GlobalEnums;
using Solvono.Shared.Helpers.AppHelpers;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;
using Stripe.Issuing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Primary constructor passes the context to the generic base, which exposes it as _context to
    /// both methods.
    /// </summary>
    public class RiderRepository(AppDbContext context, IObjectStorageService objectStorageService, ITimeZoneHelper timeZoneHelper) : GenericRepository<Rider>(context), IRiderRepository
    {
        private readonly IObjectStorageService _objectStorageService = objectStorageService;
        private readonly ITimeZoneHelper _timeZoneHelper = timeZoneHelper;

        /// <summary>
        /// Returns a single aggregated view of one rider; if no rider matches the id, the summary
        /// is null and the final mapping dereferences it.
        /// </summary>
        public async Task<RiderDetailsViewModel> GetRiderDetailsAsync(Guid RiderId, CancellationToken cancellationToken)
        {
            // Bicycle riders never report a license, whatever image is stored; other vehicle types
            // need a non-empty license image path.
            var riderSummaryTask = _context.Riders.AsNoTracking()
                .Where(x => x.Id == RiderId)
                .Select(r => new
                {
                    r.Id,
                    r.UserId,
                    Name = $"{r.User!.FirstName} {r.User!.LastName}",
                    r.User!.UserName,
                    r.User!.Email,
                    r.User!.TimeZone,

                    ProfileImagePath = r.User!.ProfileImagePath,
                    r.VehicleType,
                    r.ServiceType,
                    hasLicense = r.VehicleType != VehicalType.bicycle && !string.IsNullOrEmpty(r.DriverLicenseImage)
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Awaiting each query before starting the next keeps only one operation running on the
            // shared context at a time, which EF Core requires of a single DbContext.
            await riderSummaryTask;

            var assignedOrdersTask = _context.OrderAssignments.AsNoTracking()
                .Where(x => x.RiderId == RiderId)
                .Select(x => new
                {
                    x.Id,
                    x.Order!.OrderNumber,
                    x.Order!.Price,
                    x.Order!.Status,
                    x.Order!.CreatedAt,
                    x.Order!.EmployerId,
                    Schedule = x.Order!.Schedule.Select(s => new ScheduleViewModel
                    {
                        Id = s.Id,
                        From = s.From!.FirstOrDefault()!.Address + ", " + s.From!.FirstOrDefault()!.City + ", " + s.From!.FirstOrDefault()!.Country,
                        To = s.To!.FirstOrDefault()!.Address + ", " + s.To!.FirstOrDefault()!.City + ", " + s.To!.FirstOrDefault()!.Country,
                        ScheduleTime = $"{s.FromDate.Date} {s.FromTime} - {s.ToTime}",
                        IsCompleted = s.Completed
                    })
                }).ToListAsync(cancellationToken);


            await assignedOrdersTask;

            // Payment amounts are summed per status in the database, producing at most one
            // dictionary entry per status value.
            var balancesTask = _context.RiderPayments.AsNoTracking()
                .Where(x => x.RiderId == RiderId)
                .GroupBy(x => x.Status)
                .Select(g => new
                {
                    Status = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .ToDictionaryAsync(x => x.Status, x => x.Amount, cancellationToken);

            await balancesTask;

            var ratingsTask = _context.EmployerRatings.AsNoTracking()
                .Where(x => x.UserId == RiderId)
                .Select(x => new
                {
                    x.Rating,
                    Schedule = x.Order != null ? x.Order.Schedule.Select(s => new 
                    {                        
                        FromTimezone = s.From!.FirstOrDefault() != null ? s.From!.FirstOrDefault()!.TimeZone : null,
                        s.FromDate,
                        s.FromTime

                    }).FirstOrDefault() : null,
                    x.ModifiedAt
                })
                .ToListAsync(cancellationToken);

            await ratingsTask;

            var documentsTask = _context.RiderDocuments.AsNoTracking()
                .Where(x => x.RiderId == RiderId)
                .Select(x => new RiderDocumentViewModel
                {
                    Id = x.Id,
                    docName = x.Title,
                    status = x.Status,
                    image = string.IsNullOrWhiteSpace(x.Image)? null : _objectStorageService.GetObject(x.Image, 30),

                    uploadedAt = x.Rider != null && x.Rider.User != null && _timeZoneHelper.IsValidTimeZone(x.Rider.User.TimeZone) ? 
                                _timeZoneHelper.ConvertUtcToUserLocalTime(x.Rider.User.TimeZone, x.CreatedAt) : x.CreatedAt,

                })
                .ToListAsync(cancellationToken);

            // By this point every task has already been awaited, so this completes immediately and
            // reading Result below cannot block.
            await Task.WhenAll(riderSummaryTask, assignedOrdersTask, balancesTask, ratingsTask, documentsTask);

            var riderSummary = riderSummaryTask.Result;
            var assignedOrders = assignedOrdersTask.Result;
            var balances = balancesTask.Result;
            var ratings = ratingsTask.Result;
            var documents = documentsTask.Result;

            // Orders are mapped into the public view model with their schedules carried over as
            // projected.
            var assignedOrdersResult = assignedOrders.Select(ao => new AssignOrderViewModel
            {
                Id = ao.Id,
                OrderNumber = ao.OrderNumber,
                Price = ao.Price,
                Status = ao.Status,
                Schedule = ao.Schedule
            }).ToList();

            var ratingsResult = ratings.Select(r => new RiderRatingViewModel
            {
                Rate = r.Rating,
                Date = r.ModifiedAt,
                ScheduleDateTime = r.Schedule != null ? _timeZoneHelper.ConvertUtcToUserLocalTime(r.Schedule.FromTimezone, r.Schedule!.FromDate.ToDateTime(r.Schedule!.FromTime)) : null
            })?.ToList();

            // Average of the integer rating values, for example ratings 4, 5 and 3 give 4.0; with
            // no ratings the average stays null rather than zero.
            double? averageRating = ratingsResult != null && ratingsResult.Count > 0 ? ratingsResult.Average(x => (int)x.Rate) : null;

            

            return new RiderDetailsViewModel
            {
                Id = riderSummary!.Id,
                UserId = riderSummary.UserId,
                Name = riderSummary.Name,
                Username = riderSummary.UserName,
                Email = riderSummary.Email,
                ProfileImage = string.IsNullOrWhiteSpace(riderSummary.ProfileImagePath) ? null :
                                _objectStorageService.GetObject(riderSummary.ProfileImagePath, 30),
                IsVerified = documents.Count > 0 && documents.All(x => x.status == DocumentStatus.verified), // depends on document status,
                HasLicense = riderSummary.hasLicense,
                VehicleType = riderSummary.VehicleType,
                ServiceType = riderSummary.ServiceType,
                Status = assignedOrders.Any(x => x.Status == OrderStatus.started) ? "busy" : "offline",
                Balance = new
                {
                    Available = balances.GetValueOrDefault(PaymentStatus.available, 0),
                    Pending = balances.GetValueOrDefault(PaymentStatus.pending, 0),
                    Withdrawn = balances.GetValueOrDefault(PaymentStatus.paid, 0)
                },
                Rating = new
                {
                    Average = averageRating,
                    Reviews = ratingsResult
                },
                Documents = documents,
                assignedOrders = assignedOrdersResult
            };
        }


        /// <summary>
        /// Returns one page of document view models together with the total count of all documents
        /// matching the filter, before paging.
        /// </summary>
        public async Task<(List<DocumentViewModel>, int totalRecords)> GetDocumentsPaginatedListAsync(PaginationFilter validFilter, bool asNoTracking = true, 
            System.Linq.Expressions.Expression<Func<RiderDocuments, bool>>? queryFilter = null, 
                Func<IQueryable<RiderDocuments>, IOrderedQueryable<RiderDocuments>>? orderBy = null, CancellationToken cancellationToken = default)
        {
            // Rider and its User are included so the projection can read the user's time zone; a
            // null filter matches every document.
            var query = _context.RiderDocuments.ApplyTracking(asNoTracking).Include(i => i.Rider).ThenInclude(ti => ti.User)
                .Where(queryFilter ?? (k => true));

            // Without a caller-supplied ordering, newest documents come first, which keeps page
            // boundaries stable between requests.
            query = orderBy == null ? query.OrderByDescending(o => o.CreatedAt) : orderBy(query);

            var totalRecords = await query.CountAsync(cancellationToken);

            // An empty result skips the paging query and returns an empty list with a count of
            // zero.
            if (totalRecords == 0) return (new List<DocumentViewModel>(), totalRecords);

            var paginatedEntities = await query.ApplyPagination(validFilter).Select(n => new DocumentViewModel 
            {
                Id = n.Id,
                Title = n.Title,
                Image = string.IsNullOrEmpty(n.Image) ? "" : _objectStorageService.GetObject(n.Image, 30),
                CreatedAt = n.Rider!.User!.TimeZone != null 
                            ? _timeZoneHelper.ConvertUtcToUserLocalTime(n.Rider.User.TimeZone, n.CreatedAt) : n.CreatedAt
            }).ToListAsync(cancellationToken);

            return (paginatedEntities, totalRecords);
        }
    }
}
