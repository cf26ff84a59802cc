/*
 * Builds the admin views of kitchens: a filtered, sorted, paginated kitchen list, and a count of
 * kitchens whose owners are still pending. The list method first checks the caller's id from the
 * JWT and loads that user. It then composes a status filter, an optional search filter and a sort
 * order, and hands them to the kitchen repository. Each returned row is given timestamps in the
 * caller's time zone, the global pending count and a matching geofence. Failures become
 * ResponseDto values carrying HTTP status codes, so exceptions are not passed on to the caller.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using NetTopologySuite.Geometries;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    public partial class KitchenService : BaseService, IKitchenService
    {
        /// <summary>
        /// Returns one page of kitchens whose owner status matches, plus the total pending count.
        /// Search and sort keys are parsed as SearchAll values, and any key that does not parse is
        /// ignored rather than rejected.
        /// </summary>
        public async Task<ResponseDto<Response<List<KitchenDetailDto>>>> GetAllKitchenAsync(PaginationFilter filter, UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default)
        {
            try
            {

                // When TryParse fails it leaves userId as Guid.Empty, so the error log always
                // shows the empty id rather than the raw token value.
                Guid userId = Guid.Empty;
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out userId))
                {
                    _logger.Error($"\n\n GetAllKitchens Invalid GUID! UserId: {userId}");
                    return new ResponseDto<Response<List<KitchenDetailDto>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized
                    };
                }

                // The loaded user is needed only for its TimeZone, which is used later to convert
                // each kitchen's UTC timestamps.
                var user = await _userRepository.GetById(userId, cancellationToken);

                // Only the page number and size are copied into a new filter, and that same object
                // drives both the repository query and the page metadata in the response.
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // where condition
                Expression<Func<Kitchen, bool>> whereExpression = kitchen => (status == UserStatus.Active ? (kitchen.User.Status == UserStatus.Active || kitchen.User.Status == UserStatus.Verified) : kitchen.User.Status == status);

                // order by 
                Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> orderByExpression = query => query.OrderByDescending(k => k.CreatedAt);

                // Search condition
                if (Enum.TryParse(key, true, out SearchAll searchType) && !string.IsNullOrWhiteSpace(search))
                {
                    // Search is applied only when the key parses case-insensitively and the search
                    // text is not blank. Each branch repeats the status rule, where Active also
                    // admits Verified, and adds a substring match. Keys that parse but have no
                    // branch here, such as Created, keep the status-only filter.
                    switch (searchType)
                    {
                        case SearchAll.title:
                            whereExpression = k => ((status == UserStatus.Active ? (k.User.Status == UserStatus.Active || k.User.Status == UserStatus.Verified) : k.User.Status == status) && k.Name.Contains(search));
                            break;
                        case SearchAll.name:
                            whereExpression = k => ((status == UserStatus.Active ? (k.User.Status == UserStatus.Active || k.User.Status == UserStatus.Verified) : k.User.Status == status) && k.User.Name.Contains(search));
                            break;
                        case SearchAll.SolvonoNumber:
                            whereExpression = k => ((status == UserStatus.Active ? (k.User.Status == UserStatus.Active || k.User.Status == UserStatus.Verified) : k.User.Status == status) && k.User.SolvonoNumber.Contains(search));
                            break;
                        default:
                            break;
                    }
                }

                // Sorting condition
                if (!string.IsNullOrWhiteSpace(sorting))
                {
                    // A leading "-" selects descending order. For example "-name" sorts by owner
                    // name from Z to A, while "title" sorts by kitchen name from A to Z. An
                    // unparsable value keeps the newest-first default.
                    var isDesc = sorting.StartsWith("-");
                    if (Enum.TryParse(isDesc ? sorting.Substring(1) : sorting, true, out SearchAll sortBy))
                    {
                        switch (sortBy)
                        {
                            case SearchAll.title:
                                orderByExpression = isDesc ? query => query.OrderByDescending(k => k.Name) : query => query.OrderBy(k => k.Name);
                                break;
                            case SearchAll.name:
                                orderByExpression = isDesc ? query => query.OrderByDescending(k => k.User.Name) : query => query.OrderBy(k => k.User.Name);
                                break;
                            case SearchAll.SolvonoNumber:
                                orderByExpression = isDesc ? query => query.OrderByDescending(k => k.User.SolvonoNumber) : query => query.OrderBy(k => k.User.SolvonoNumber);
                                break;
                            case SearchAll.Created:
                                orderByExpression = isDesc ? query => query.OrderByDescending(k => k.CreatedAt) : query => query.OrderBy(k => k.CreatedAt);
                                break;
                            default:
                                // Any other parsed enum value falls back to newest-first by
                                // creation time.
                                orderByExpression = query => query.OrderByDescending(k => k.CreatedAt);
                                break;

                        }
                    }
                }


                // Fetch paginated Kitchen data
                var (kitchenList, totalRecords) = await _kitchenRepository
                   .GetAllKitchenWithCountAsync(whereExpression, orderByExpression, paginationFilter, true, cancellationToken);

                // Fetch count where status is pending
                Expression<Func<Kitchen, bool>> newRequestWhereExpression = kitchen => kitchen.User.Status == UserStatus.Pending;

                // The pending count ignores the status and search filters, so it is the same
                // whatever page or tab is requested.
                var PendingKitchens = await _kitchenRepository.GetCountAsync(newRequestWhereExpression, cancellationToken);

                // The items are changed in place and then re-listed. Times are shifted from UTC to
                // the caller's zone and formatted as day/month/year with a 12-hour clock and AM/PM
                // marker. Every item carries the same pending count.
                kitchenList = kitchenList.Select(k => { 
                        k.CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, k.CreatedAt);
                        k.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, k.UpdatedAt);
                        k.FormattedCreatedAt = k.CreatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt");
                        k.FormattedUpdatedAt = k.UpdatedAt.ToString("dd/MM/yyyy, hh:mm:ss tt");
                        k.NewRequestCount = PendingKitchens != 0 ? PendingKitchens : 0;
                        return k;
                    }).ToList();

                // Fetch all Geofences
                var allGeofences = await _kitchenRepository.GetAllGeofences(cancellationToken);
                // A null geofence result is treated as an empty list, so kitchens are then left
                // without a geofence assignment.
                var geofenceList = allGeofences?.Geofences ?? new List<GeofenceViewModel>();

                // Assign Geofence to each kitchen
                foreach (var kitchen in kitchenList)
                {
                    // The stored string is split on a comma, and the first part is read as
                    // latitude and the second as longitude. Strings that are blank, have other
                    // than two parts or fail number parsing skip matching, so KitchenGeofence
                    // keeps whatever value the repository gave it.
                    if (!string.IsNullOrWhiteSpace(kitchen.LongitudeLatitude))
                    {
                        var latLngArray = kitchen.LongitudeLatitude.Trim().Split(',');
                        if (latLngArray.Length == 2 &&
                            double.TryParse(latLngArray[0], out var kitchenLatitude) &&
                            double.TryParse(latLngArray[1], out var kitchenLongitude))
                        {
                            GeofenceViewModel? geofence = null;
                            double minDistance = double.MaxValue;

                            // NetTopologySuite coordinates are (x, y), so longitude goes first.
                            // SRID 4326 marks the point as WGS 84 longitude/latitude.
                            var kitchenPoint = new Point(new Coordinate(kitchenLongitude, kitchenLatitude))
                            {
                                SRID = 4326
                            };

                            // Priority: inside geofence -> closest geofence within a 0.05 distance threshold
                            foreach (var tempGeofence in geofenceList)
                            {
                                // Geofences without coordinates are skipped entirely, and are
                                // never candidates either for containment or for the nearby match.
                                if (tempGeofence.Coordinates == null || tempGeofence.Coordinates.Count == 0) continue;

                                var coordsList = tempGeofence.Coordinates
                                    .Select(c => new Coordinate(c.Longitude, c.Latitude))
                                    .ToList();

                                // Close polygon if not closed
                                if (!coordsList.First().Equals2D(coordsList.Last()))
                                {
                                    // A polygon ring must start and end on the same point, so the
                                    // first vertex is appended when needed. A geofence with fewer
                                    // than three distinct points still cannot form a valid ring;
                                    // NetTopologySuite then throws, and the outer catch turns that
                                    // into a 500 response.
                                    coordsList.Add(coordsList.First());
                                }

                                var polygon = _geometryFactory.CreatePolygon(coordsList.ToArray());

                                // Containment wins outright and ends the scan. A later geofence
                                // that contains the point therefore replaces any nearby candidate
                                // chosen earlier.
                                if (polygon.Contains(kitchenPoint))
                                {
                                    geofence = tempGeofence;
                                    break;
                                }

                                // Distance is measured to the nearest vertex, not to the nearest
                                // polygon edge, using the helper's haversine formula on
                                // latitude/longitude pairs.
                                var distance = tempGeofence.Coordinates
                                    .Min(c => ZoneVerifyHelper.HaversineDistance(
                                        kitchenLatitude, kitchenLongitude,
                                        c.Latitude, c.Longitude));

                                // Only geofences within 0.05 of the kitchen qualify, and the
                                // closest one seen so far is kept. For example, distances of 0.04
                                // and then 0.02 end with the second geofence, and 0.07 alone gives
                                // no match.
                                if (distance <= 0.05 && distance < minDistance)
                                {
                                    minDistance = distance;
                                    geofence = tempGeofence;
                                }
                            }

                            // Mapping
                            if (geofence != null)
                            {
                                // The geofence is reshaped into view models, with Lat/Lng
                                // coordinate pairs and its distance-based price bands; missing
                                // price bands become an empty list.
                                kitchen.KitchenGeofence = new GeofenceVM
                                {
                                    Id = geofence.Id,
                                    Name = geofence.Name,
                                    Coordinates = geofence.Coordinates?
                                        .Select(c => new CoordinateVM { Lat = c.Latitude, Lng = c.Longitude })
                                        .ToList(),

                                    Distance = geofence.DistanceCharges?
                                        .Select(d => new AddDeliveryDistanceChargesDto
                                        {
                                            From = d.From,
                                            To = d.To,
                                            Price = d.Price
                                        })
                                        .ToList() ?? new List<AddDeliveryDistanceChargesDto>()
                                };
                            }
                            else
                            {
                                // A kitchen whose location parsed but matched no geofence gets an
                                // explicit null.
                                kitchen.KitchenGeofence = null; 
                            }
                        }
                    }
                }

                // Pagination part
                var pagedResponse = _paginationHelper.CreatePagedResponse(kitchenList, paginationFilter, totalRecords);

                // Create response object
                var response = new Response<List<KitchenDetailDto>>
                {
                    ResponseData = pagedResponse.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };


                // The message embeds the pending count only when the page has rows; an empty page
                // reports not found but still returns 200.
                return new ResponseDto<Response<List<KitchenDetailDto>>>
                {
                    Data = response,
                    Message = response.ResponseData.Any() ? $"Kitchens found  pending Kitchens count:{PendingKitchens} ." : "Kitchens  not found!",
                    Status = StatusCodes.Status200OK
                };

            }
            catch (OperationCanceledException)
            {
                // This catch must precede the general Exception catch, because
                // OperationCanceledException derives from Exception and would otherwise be
                // reported as a 500.
                _logger.Error("Operation was canceled during GetAllKitchens.");
                return new ResponseDto<Response<List<KitchenDetailDto>>>
                {
                    Message = "Operation timed out.",
                    Status = StatusCodes.Status408RequestTimeout
                };
            }
            catch (Exception ex)
            {
                // The exception message is both logged and returned to the caller in the 500
                // response.
                _logger.Error("An error occurred while retreving the kitchen: " + ex.Message);
                return new ResponseDto<Response<List<KitchenDetailDto>>>
                {
                    Message = "An error occurred while retrieving kitchen: " + ex.Message,
                    Status = StatusCodes.Status500InternalServerError
                };
            }
        }

        /// <summary>
        /// Counts kitchens whose owner status is Pending across all kitchens. The caller's id is
        /// only checked for a valid GUID and is not used to narrow the count.
        /// </summary>
        public async Task<ResponseDto<int>> GetPendingKitchenCountAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                Guid userId = Guid.Empty;
                // On an unparsable id the method returns 401 without querying the repository.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out userId))
                {
                    _logger.Error($"\n\n GetTotalKitchenCount Invalid GUID! UserId: {userId}");
                    return new ResponseDto<int>
                    {
                        Message = "Invalid user ID format!",
                        Status = StatusCodes.Status401Unauthorized
                    };
                }

                // where condition
                Expression<Func<Kitchen, bool>> whereExpression = kitchen => kitchen.User.Status == UserStatus.Pending;

                // Fetch pending kitchen count
                var result = await _kitchenRepository
                    .GetCountAsync(whereExpression, cancellationToken);

                // A count of zero is still a successful 200 result, with Data set to 0 and a "No
                // kitchens found." message.
                return new ResponseDto<int>
                {
                    Data = result,
                    Message = result > 0 ? "Total Pending kitchens found." : "No kitchens found.",
                    Status = StatusCodes.Status200OK
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is mapped to 408, and it is caught before the general handler for
                // the same reason as in the list method.
                _logger.Error("Operation was canceled during GetTotalKitchenCount.");
                return new ResponseDto<int>
                {
                    Message = "Operation timed out.",
                    Status = StatusCodes.Status408RequestTimeout
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving the total kitchen count: " + ex.Message);
                // Other errors return 500 with the exception message, and Data is left at its
                // default of zero.
                return new ResponseDto<int>
                {
                    Message = "An error occurred while retrieving the total kitchen count: " + ex.Message,
                    Status = StatusCodes.Status500InternalServerError
                };
            }
        }
    }
}
