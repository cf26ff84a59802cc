/*
 * Handles the super-admin operations on geofences and on the distance-based delivery charge bands
 * attached to them, and reports each outcome through a ResponseDto whose Status and Message
 * describe success or failure. Most methods first read the caller's ID from the JWT and stop with
 * Unauthorized when it is not a GUID. Creating and updating a geofence run inside an explicit
 * unit-of-work transaction, because each writes the geofence row, its polygon coordinates and its
 * charge bands together; every early exit and catch block in those two methods rolls the
 * transaction back. The other writes rely on a single SaveChangesAsync. The reads pass filtering,
 * time-zone conversion and projection to the geofencing repository.
 */
using AutoMapper;
using Google.Apis.Json;
using Hangfire;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Concrete;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Common.Consts;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Solvono.Business.Common.Abstract;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Gets the unit of work, JWT reader, mapper, time-zone helper and logger from BaseService. Its
    /// methods catch exceptions and turn them into Timeout or InternalServerError responses, so a
    /// caller checks Status rather than catching.
    /// </summary>
    public class GeofencingService : BaseService, IGeofencingService
    {
        /// <summary>
        /// Used for geofence rows and for the repository queries that return view models, default
        /// commissions and delivery charges.
        /// </summary>
        private readonly IGeofencingRepository _geofencingRepository;
        /// <summary>
        /// Holds the polygon corner points of each geofence, linked by GeofenceId. Update replaces
        /// the whole set rather than editing single points.
        /// </summary>
        private readonly IGenericRepository<Coordinate> _coordinateRepository;
        /// <summary>
        /// Holds the From/To/Price distance bands. Both the geofence methods and the standalone
        /// charge methods write to it.
        /// </summary>
        private readonly IGenericRepository<DeliveryDistanceCharge> _deliveryDistanceChargesRepository;
        /// <summary>
        /// Read only to get the caller's TimeZone, which the geofence queries receive for their
        /// date handling.
        /// </summary>
        private readonly IUserRepository _userRepository;
        private readonly IKitchenRepository _kitchenRepository;
        /// <summary>
        /// Builds the paging metadata (total pages, has-next, has-previous) from a page of results
        /// and the total row count.
        /// </summary>
        private readonly IPaginationHelper _paginationHelper;

        private readonly ICommonService _commonService;
        /// <summary>
        /// The base class gets the unit of work, token reader, mapper, time-zone helper and logger,
        /// which the methods use as _unitOfWork, _jwtToken, _mapper and _logger.
        /// </summary>
        public GeofencingService(IGeofencingRepository geofencingRepository, IGenericRepository<Coordinate> coordinateRepository, IGenericRepository<DeliveryDistanceCharge> deliveryDistanceChargesRepository, IUserRepository userRepository, IKitchenRepository kitchenRepository, ICommonService commonService, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, ILogger logger, IPaginationHelper paginationHelper) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _geofencingRepository = geofencingRepository;
            _coordinateRepository = coordinateRepository;
            _deliveryDistanceChargesRepository = deliveryDistanceChargesRepository;
            _userRepository = userRepository;
            _commonService = commonService;
            _paginationHelper = paginationHelper;
            _kitchenRepository = kitchenRepository;
        }

        #region AddGeofenceAsync

        /// <summary>
        /// Creates a geofence owned by the caller, together with its coordinates and charge bands,
        /// as one transaction: either all rows are committed or none are. The checks run in this
        /// order: token ID, at least four coordinates, then a name unique for this user, then band
        /// ranges while the bands are added.
        /// </summary>
        public async Task<ResponseDto<string>> AddGeofenceAsync(GeofencingDto dto, CancellationToken cancellationToken)
        {
            try
            {
                // The transaction starts before any check, which is why every early return below
                // must call RollbackAsync before leaving.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                // A token ID that is not a GUID ends the call with Unauthorized before anything is
                // read or written.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n AddGeofenceAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }

                // Four is the minimum point count accepted. Three points would already enclose an
                // area, but a list of three is rejected here with BadRequest, as is a null list.
                if (dto.Coordinates == null || dto.Coordinates.Count < 4)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.BadRequest,
                        Message = "Please provide at least 4 coordinates to define a valid kitchensWithInGeofence."
                    };
                }
                // Compares names in lower case and limits the check to the caller's geofences.
                // "North Zone" therefore clashes with an existing "north zone" of the same user,
                // but not with one owned by another user. The predicate has no Status condition,
                // so a stored geofence with that name blocks the new one whatever its status.
                var WatchForDeleted = await _geofencingRepository.GetHasAnyAsync(
                    x => x.Name.ToLower() == dto.Name.ToLower() && x.UserId.Equals(UserId), cancellationToken);

                if (WatchForDeleted)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.Conflict,
                        Message = "A kitchensWithInGeofence with the same name already exists. Please choose a different name."
                    };
                }
                // New geofences start Active. Their commission values are copied straight from the
                // DTO without range checks in this method.
                var geofence = new Geofence()
                {
                    Name = dto.Name,
                    KitchenCommission = dto.KitchenCommission,
                    ServiceFeeCommission = dto.ServiceFeeCommission,
                    RiderCommission = dto.RiderCommission,
                    UserId = UserId,
                    Status = GlobalEnums.Status.Active
                };

                // The geofence is only queued here. The coordinates and bands below use
                // geofence.Id before any save, so this flow depends on the Id being set by the
                // time AddAsync returns.
                await _geofencingRepository.AddAsync(geofence, cancellationToken);

                // Each DTO point maps Lat to Lattitude and Lng to Longitude. The points keep the
                // order in which they were sent.
                var coordinates = dto.Coordinates.Select(coord => new Coordinate
                {
                    Lattitude = coord.Lat,
                    Longitude = coord.Lng,
                    GeofenceId = geofence.Id
                }).ToList();

                await _coordinateRepository.AddRangeAsync(coordinates, cancellationToken);
                // An empty Distance list simply creates a geofence without charge bands. Distance
                // itself must not be null, because calling Any on null throws and ends in the
                // InternalServerError branch.
                if (dto.Distance.Any())
                {
                    foreach (var distance in dto.Distance)
                    {
                        // Only From greater than To is rejected here. From equal to To passes: a
                        // band such as From 5, To 5 is accepted by this method, while
                        // AddDeliveryDistanceChargesAsync rejects it.
                        if (distance.From > distance.To)
                        {
                            _logger.Error($"Invalid distance range: From {distance.From} is greater than To {distance.To}");
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            // The throw is caught by the general catch below and reported as
                            // InternalServerError with this message appended. Bands queued earlier
                            // in the loop were never saved, so nothing from this request persists.
                            throw new ArgumentException($"Invalid distance range: From {distance.From} cannot be greater than To {distance.To}");
                        }
                        var DeliveryDistanceCharges = new DeliveryDistanceCharge()
                        {
                            From = distance.From,
                            To = distance.To,
                            Price = distance.Price,
                            IsActive = true,
                            CreatedBy = UserId,
                            GeofenceId = geofence.Id,
                        };
                        // New bands are marked IsActive and stamped with the caller as CreatedBy.
                        // This AddAsync call receives no cancellation token.
                        await _deliveryDistanceChargesRepository.AddAsync(DeliveryDistanceCharges);
                    }
                }

                // One SaveChangesAsync writes the geofence, coordinates and bands together, and
                // CommitAsync then makes them permanent. Committing without saving first would
                // leave the queued rows unwritten.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                return new ResponseDto<string>()
                {
                    Status = StatusCodes.OK,
                    Message = "You have successfully created a new kitchensWithInGeofence for " + geofence.Name,
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token is reported with the Timeout status. The
                // transaction is rolled back with the same token that was cancelled.
                _logger.Error("Operation was canceled during Adding Geofencing.");
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Any other failure, including the range exception above, rolls back and returns
                // the exception message in the response.
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while adding the kitchensWithInGeofence: " + ex.Message
                };
            }

        }
        #endregion

        #region UpdateGeofenceAsync
        /// <summary>
        /// Replaces a geofence's name and commissions and fully replaces its coordinates and charge
        /// bands inside one transaction. The checks match AddGeofenceAsync, except that the
        /// geofence must exist and there is no duplicate-name check. The bands are validated all at
        /// once and rejected with BadRequest rather than by throwing.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateGeofenceAsync(Guid Id, GeofencingDto dto, CancellationToken cancellationToken)
        {
            try
            {
                // As in AddGeofenceAsync, the transaction starts first, so each early return below
                // rolls back.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Error($"\n\n UpdateGeofenceAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }
                // The same four-point minimum applies as on create, checked before the geofence is
                // even loaded.
                if (dto.Coordinates == null || dto.Coordinates.Count < 4)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.BadRequest,
                        Message = "Please provide at least 4 coordinates to define a valid kitchensWithInGeofence."
                    };
                }

                // Loaded with tracking so that the property changes below are detected when
                // changes are saved. The lookup is by Id only, with no check that the caller owns
                // the geofence.
                var geofence = await _geofencingRepository.GetByIdAsync(Id, tracking: true, cancellationToken: cancellationToken);
                if (geofence == null)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofence not found!"
                    };
                }

                // Update geofence properties
                geofence.Name = dto.Name;
                // The commission values are overwritten with whatever the DTO holds, including
                // zeros.
                geofence.KitchenCommission = dto.KitchenCommission;
                geofence.ServiceFeeCommission = dto.ServiceFeeCommission;
                geofence.RiderCommission = dto.RiderCommission;
                // Remove existing coordinates
                await _coordinateRepository.DeleteRangeAsync(x => x.GeofenceId == geofence.Id, cancellationToken);

                // Add new coordinates
                var newCoordinates = dto.Coordinates.Select(coord => new Coordinate
                {
                    Lattitude = coord.Lat,
                    Longitude = coord.Lng,
                    GeofenceId = geofence.Id
                }).ToList();
                // All existing bands for the geofence are removed before the new ones are checked.
                // If a check then fails, the rollback at the BadRequest return keeps the old
                // bands. An empty Distance list leaves the geofence with no bands at all.
                await _deliveryDistanceChargesRepository.DeleteRangeAsync(x => x.GeofenceId == geofence.Id, cancellationToken);

                if (dto.Distance.Any())
                {
                    foreach (var distance in dto.Distance)
                    {
                        // Every band is checked before any is built, so a bad band anywhere in the
                        // list blocks the whole update. For example, bands (0,3) and (8,5) fail on
                        // the second one, and the geofence keeps its previous data.
                        if (distance.From > distance.To)
                        {
                            _logger.Error($"Invalid distance range: From {distance.From} is greater than To {distance.To}");
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            return new ResponseDto<string>()
                            {
                                Status = StatusCodes.BadRequest,
                                Message = $"Invalid distance range: From {distance.From} cannot be greater than To {distance.To}"
                            };
                        }
                    }
                    // Built in one pass after validation, stamped with the caller as CreatedBy and
                    // with UpdatedAt as the current UTC time.
                    var DeliveryDistanceCharges = dto.Distance.Select(distance => new DeliveryDistanceCharge
                    {
                        From = distance.From,
                        To = distance.To,
                        GeofenceId = geofence.Id,
                        Price = distance.Price,
                        CreatedBy = UserId,
                        UpdatedAt = DateTime.UtcNow
                    }).ToList();
                    await _deliveryDistanceChargesRepository.AddRangeAsync(DeliveryDistanceCharges, cancellationToken);
                }

                // The new points are added after the delete of the old ones is requested, so the
                // geofence ends with exactly the points sent in this request.
                await _coordinateRepository.AddRangeAsync(newCoordinates, cancellationToken);
                // Called on the tracked entity so that the edited name and commissions are part of
                // the save below.
                await _geofencingRepository.UpdateAsync(geofence, cancellationToken);

                // Saving before committing writes the deletes, the inserts and the geofence edits
                // in a single commit.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);

                return new ResponseDto<string>()
                {
                    Status = StatusCodes.OK,
                    Message = "You have successfully updated a kitchensWithInGeofence for " + geofence.Name
                };

            }
            catch (OperationCanceledException)
            {
                // Cancellation rolls back everything queued so far and returns Timeout, as on
                // create.
                _logger.Error("Operation was canceled during Updating Geofencing.");
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while adding the kitchensWithInGeofence: " + ex.Message
                };
            }
        }
        #endregion

        #region DeleteGeofenceAsync
        /// <summary>
        /// Marks the geofence as Deleted and then hands it to the repository's DeleteAsync, saving
        /// both through one repository SaveChangesAsync. There is no token check and no
        /// transaction. Its coordinates and charge bands are not touched here.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteGeofenceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // Tracked so that the Status change below is part of the save.
                var geofence = await _geofencingRepository.GetByIdAsync(id, tracking: true, cancellationToken: cancellationToken);
                if (geofence == null)
                {
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofence not found."
                    };
                }
                // Status is set before DeleteAsync, so whatever DeleteAsync does with the entity,
                // the tracked instance already carries Deleted when changes are saved.
                geofence.Status = GlobalEnums.Status.Deleted;

                await _geofencingRepository.DeleteAsync(id, cancellationToken);
                await _geofencingRepository.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string>()
                {
                    Status = StatusCodes.OK,
                    Message = "Geofence deleted successfully."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Deleting Geofencing.");
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while deleting the kitchensWithInGeofence: " + ex.Message
                };
            }
        }
        #endregion

        #region GetAllGeofencesAsync
        /// <summary>
        /// Returns one page of the caller's geofences that are not Deleted, newest first,
        /// optionally filtered by name. An empty page is reported as NotFound rather than as OK
        /// with an empty list.
        /// </summary>
        public async Task<ResponseDto<Response<List<GeofencingVM>>>> GetAllGeofencesAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetAllGeofencesAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Response<List<GeofencingVM>>>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }
                // The user is read only for their TimeZone. If no user is found, reading TimeZone
                // below throws and the call ends in the InternalServerError branch.
                var user = await _userRepository.GetById(UserId, cancellationToken);

                // A new filter is built from the incoming page number and size, and this copy is
                // used for both the query and the response metadata.
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // The base filter limits results to the caller's geofences and hides those with
                // Deleted status.
                Expression<Func<Geofence, bool>> condition = geofence => geofence.UserId == UserId && geofence.Status != GlobalEnums.Status.Deleted;
                // Sorting by CreatedAt descending puts the most recently created geofences on the
                // first page.
                Func<IQueryable<Geofence>, IOrderedQueryable<Geofence>> orderBy = query => query.OrderByDescending(k => k.CreatedAt);

                // The key is parsed without regard to case, so "name" and "Name" both match. A key
                // that fails to parse, or a blank search, leaves the base filter in place.
                if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var searchAll) && !string.IsNullOrWhiteSpace(search))
                {

                    // Name is the only SearchAll value acted on here. For example, key "name" and
                    // search "North" narrows the base filter to names containing "North". Any
                    // other parsed value keeps the base filter.
                    if (searchAll == GlobalEnums.SearchAll.Name)
                    {
                        condition = k => k.UserId == UserId && k.Status != GlobalEnums.Status.Deleted && k.Name.Contains(search);
                    }
                }
                // The repository returns the page of view models and the total matching count. The
                // count, not the page size, drives the paging metadata.
                var (geofencingVMs, Count) = await _geofencingRepository.GetAllGeofencing(user.TimeZone, condition, orderBy, paginationFilter, true, cancellationToken);

                // This also fires when a valid page number lies beyond the last page, because that
                // page comes back empty.
                if (geofencingVMs.Count == 0)
                {
                    return new ResponseDto<Response<List<GeofencingVM>>>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofencings not found."
                    };
                }

                // With 25 matches and a page size of 10, for example, the helper's totalCount is
                // 25. The page number and size in the response are taken from paginationFilter
                // rather than from the helper.
                var paginatedResult = _paginationHelper.CreatePagedResponse(geofencingVMs, paginationFilter, Count);

                var pagedResponse = new Response<List<GeofencingVM>>()
                {
                    ResponseData = paginatedResult.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = paginatedResult.totalCount,
                    totalPages = paginatedResult.totalPages,
                    hasPrevious = paginatedResult.hasPrevious,
                    hasNext = paginatedResult.hasNext
                };

                return new ResponseDto<Response<List<GeofencingVM>>>()
                {
                    Status = StatusCodes.OK,
                    Message = "Geofencings retrieved successfully.",
                    Data = pagedResponse
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Getting Geofencing.");
                return new ResponseDto<Response<List<GeofencingVM>>>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<Response<List<GeofencingVM>>>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while adding the kitchensWithInGeofence: " + ex.Message
                };
            }
        }
        #endregion

        #region GetGeofenceByIdAsync
        /// <summary>
        /// Reads one geofence by Id, passing the caller's TimeZone to the repository. The lookup
        /// does not limit results to the caller's own geofences.
        /// </summary>
        public async Task<ResponseDto<GeofencingVM>> GetGeofenceByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {

                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetGeofenceByIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<GeofencingVM>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }
                // As in the list method, a missing user makes the TimeZone read throw, which ends
                // in the InternalServerError branch.
                var user = await _userRepository.GetById(UserId, cancellationToken);

                // A null result becomes NotFound. Otherwise the view model is returned as the
                // repository built it.
                var geofence = await _geofencingRepository.GetGeofence(id, user.TimeZone, cancellationToken);
                if (geofence == null)
                {
                    return new ResponseDto<GeofencingVM>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofence not found."
                    };
                }

                return new ResponseDto<GeofencingVM>()
                {
                    Status = StatusCodes.OK,
                    Message = "Geofence retrieved successfully.",
                    Data = geofence
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Getting Geofencing.");
                return new ResponseDto<GeofencingVM>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<GeofencingVM>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while adding the kitchensWithInGeofence: " + ex.Message
                };
            }
        }
        #endregion

        #region GetDefaultCommissionsAsync

        /// <summary>
        /// The token check only controls access. The default commissions come from a single
        /// repository call and do not depend on which user asks.
        /// </summary>
        public async Task<ResponseDto<DefaultCommissions>> GetDefaultCommissionsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Extract the user's ID from the token
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetGeofenceByIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<DefaultCommissions>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }

                // A null result from the repository becomes NotFound.
                var geofence = await _geofencingRepository.GetDefaultCommissionAsync(cancellationToken);
                if (geofence == null)
                {
                    return new ResponseDto<DefaultCommissions>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofence not found."
                    };
                }

                return new ResponseDto<DefaultCommissions>()
                {
                    Status = StatusCodes.OK,
                    Message = "DefaultCommissions retrieved successfully.",
                    Data = geofence
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Getting DefaultCommissions.");
                return new ResponseDto<DefaultCommissions>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<DefaultCommissions>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while Geting the DefaultCommissions: " + ex.Message
                };
            }
        }

        #endregion

        #region UpdateGeofenceStatusAsync
        /// <summary>
        /// Writes any given status, Deleted included, to a geofence found by Id, with no token
        /// check. Unlike DeleteGeofenceAsync, it only changes Status and does not call DeleteAsync.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateGeofenceStatusAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken = default)
        {
            try
            {
                var geofence = await _geofencingRepository.GetByIdAsync(Id, tracking: true, cancellationToken: cancellationToken);
                if (geofence == null)
                {
                    return new ResponseDto<string>()
                    {
                        Status = StatusCodes.NotFound,
                        Message = "Geofence not found."
                    };
                }
                // The value is not checked against the current status, so setting the same status
                // again still saves and returns OK.
                geofence.Status = status;
                await _geofencingRepository.UpdateAsync(geofence, cancellationToken);
                await _geofencingRepository.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string>()
                {
                    Status = StatusCodes.OK,
                    Message = "Geofence status updated successfully."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Updating Geofencing.");
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<string>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while updating the kitchensWithInGeofence: " + ex.Message
                };
            }
        }



        #endregion

        #region Update DefaultCommissions
        /// <summary>
        /// Hands the DTO to the repository to apply to the default commission record and saves
        /// through the same repository. On success the response echoes the input DTO.
        /// </summary>
        public async Task<ResponseDto<UpdateDefaultCommissionsDto>> UpdateDefaultCommissionsAsync(UpdateDefaultCommissionsDto updateDefaultCommissionsDto, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetGeofenceByIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<UpdateDefaultCommissionsDto>()
                    {
                        Status = StatusCodes.Unauthorized,
                        Message = "Invalid user ID format!"
                    };
                }
                // How the DTO's values reach the stored record is handled by the repository. This
                // method adds no range checks of its own.
                await _geofencingRepository.UpdateDefaultCommissionAsync(updateDefaultCommissionsDto, cancellationToken);
                await _geofencingRepository.SaveChangesAsync(cancellationToken);

                // Data is the request DTO itself, not a value read back after the save.
                return new ResponseDto<UpdateDefaultCommissionsDto>()
                {
                    Status = StatusCodes.OK,
                    Message = "DefaultCommission updated successfully.",
                    Data = updateDefaultCommissionsDto
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Updating DefaultCommission.");
                return new ResponseDto<UpdateDefaultCommissionsDto>()
                {
                    Status = StatusCodes.Timeout,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                return new ResponseDto<UpdateDefaultCommissionsDto>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while updating the DefaultCommission: " + ex.Message
                };
            }
        }
        #endregion

        #region AddDistancePriceAsync
        /// <summary>
        /// Adds one standalone charge band after checking its range. It accepts only From strictly
        /// less than To: From 0, To 5 is saved, while 5 and 5 or 6 and 5 return Conflict.
        /// </summary>
        public async Task<ResponseDto<string>> AddDeliveryDistanceChargesAsync(AddDeliveryDistanceChargesDto addDeliveryDistanceChargesDto, CancellationToken cancellationToken)
        {
            // One response object is filled in by whichever path runs and returned at the end. The
            // catch blocks leave Data as it was.
            var response = new ResponseDto<string>();

            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n AddDistancePriceAsync Invalid GUID! UserId: {UserId}");
                    response.Status = StatusCodes.Unauthorized;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                // Equal bounds are rejected here, which is stricter than the band check in
                // AddGeofenceAsync.
                if (addDeliveryDistanceChargesDto.From == addDeliveryDistanceChargesDto.To)
                {

                    response.Status = StatusCodes.Conflict;
                    response.Message = "From and To cannot be same!";
                    response.Data = null;
                    return response;
                }
                if (addDeliveryDistanceChargesDto.From > addDeliveryDistanceChargesDto.To)
                {
                    response.Status = StatusCodes.Conflict;
                    response.Message = "From cannot be greater than To!";
                    response.Data = null;
                    return response;
                }
                // AutoMapper copies the DTO's fields onto a new entity. Only CreatedBy is set by
                // hand after mapping.
                var DeliveryDistanceCharges = _mapper.Map<DeliveryDistanceCharge>(addDeliveryDistanceChargesDto);

                DeliveryDistanceCharges.CreatedBy = UserId;


                // Saved through the unit of work without a transaction, because only this one row
                // is written.
                await _deliveryDistanceChargesRepository.AddAsync(DeliveryDistanceCharges);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Data = DeliveryDistanceCharges.ToString();
                response.Status = StatusCodes.OK;
                response.Message = "Delivery distance charges added successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddDistancePriceAsync.");
                response.Status = StatusCodes.Timeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddDistancePriceAsync.");
                response.Status = StatusCodes.InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
        #endregion
        #region GetDeliveryDistanceChargesAsync
        /// <summary>
        /// Returns all charge bands, newest first, as view models. Unlike the geofence list, an
        /// empty result still returns OK, and only the message changes.
        /// </summary>
        public async Task<ResponseDto<List<DeliveryDistanceChargesViewModel>>> GetDeliveryDistanceChargesAsync(CancellationToken cancellationToken)
        {
            try
            {
                // No predicate is built here; null is passed to the repository as the condition.
                Expression<Func<DeliveryDistanceCharge, bool>>? condition = null;
                Func<IQueryable<DeliveryDistanceCharge>, IOrderedQueryable<DeliveryDistanceCharge>> orderBy =
                    query => query.OrderByDescending(k => k.CreatedAt);


                // The true argument is passed on to the repository unchanged, with the same
                // position as in the paged geofence query.
                var deliveryCharges = await _geofencingRepository.GetDeliveryDistanceChargesAsync(
                       condition, orderBy, true, cancellationToken
                   );


                // The count decides only the message text. Status stays OK in both cases.
                return new ResponseDto<List<DeliveryDistanceChargesViewModel>>
                {
                    Data = deliveryCharges,
                    Message = deliveryCharges.Count() == 0
                        ? "Delviery distance charges not found."
                        : "Delviery distance charges found.",
                    Status = StatusCodes.OK
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during All Geofence: GetDeliveryDistanceChargesAsync.");
                return new ResponseDto<List<DeliveryDistanceChargesViewModel>>
                {
                    Data = null,
                    Message = "Operation timed out.",
                    Status = StatusCodes.Timeout
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occurred while retrieving Geofence: GetDeliveryDistanceChargesAsync");
                return new ResponseDto<List<DeliveryDistanceChargesViewModel>>()
                {
                    Status = StatusCodes.InternalServerError,
                    Message = "An error occurred while retrieving wallet history: " + ex.Message,
                    Data = null
                };
            }
        }
        #endregion

        #region UpdateDeliveryDistanceCharges
        /// <summary>
        /// Partially updates one charge band: each of From, To and Price is replaced only when the
        /// DTO supplies it. The range check then runs on the merged values, with the same strict
        /// From &lt; To rule as on add.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateDeliveryDistanceCharges(UpdateDeliveryDistanceChargesDto updateDeliveryDistanceChargesDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();

            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n UpdateDeliveryDistanceCharges Invalid GUID! UserId: {UserId}");
                    response.Status = StatusCodes.Unauthorized;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // Loaded without tracking, so edits to this instance reach the database only
                // through UpdateAsync below. An early return after the edits therefore leaves the
                // stored row unchanged.
                var DeliveryDistanceCharges = await _deliveryDistanceChargesRepository.GetByIdAsync(updateDeliveryDistanceChargesDto.Id, tracking: false, cancellationToken: cancellationToken);


                if (DeliveryDistanceCharges == null)
                {
                    _logger.Error("UpdateDeliveryDistanceCharges record not found. " + updateDeliveryDistanceChargesDto.Id);

                    response.Status = StatusCodes.NotFound;
                    response.Message = "Record not found.";
                    return response;
                }

                // A null DTO value keeps the stored one. For example, stored From 2 and To 10 with
                // only To = 8 in the DTO gives 2 and 8.
                DeliveryDistanceCharges.From = updateDeliveryDistanceChargesDto.From ?? DeliveryDistanceCharges.From;
                DeliveryDistanceCharges.To = updateDeliveryDistanceChargesDto.To ?? DeliveryDistanceCharges.To;
                DeliveryDistanceCharges.Price = updateDeliveryDistanceChargesDto.Price ?? DeliveryDistanceCharges.Price;
                DeliveryDistanceCharges.UpdatedAt = DateTime.UtcNow;

                // The check runs after merging, so a lone new From can still conflict with the
                // stored To. Stored From 2 and To 10 with a new From of 10 fails here.
                if (DeliveryDistanceCharges.From == DeliveryDistanceCharges.To)
                {

                    response.Status = StatusCodes.Conflict;
                    response.Message = "From and To cannot be same!";
                    response.Data = null;
                    return response;
                }
                // With stored From 2 and To 10 and a new From of 12, the merged band becomes 12
                // and 10 and is rejected here.
                if (DeliveryDistanceCharges.From > DeliveryDistanceCharges.To)
                {
                    response.Status = StatusCodes.Conflict;
                    response.Message = "From cannot be greater than To!";
                    response.Data = null;
                    return response;
                }
                // This marks the untracked entity for saving, and SaveChangesAsync then writes it.
                await _deliveryDistanceChargesRepository.UpdateAsync(DeliveryDistanceCharges, cancellationToken);

                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = StatusCodes.OK;
                response.Message = "Distance charges updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateDeliveryDistanceCharges.");
                response.Status = StatusCodes.Timeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateDeliveryDistanceCharges.");
                response.Status = StatusCodes.InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
        #endregion

        #region StatusUpdateDeliveryDistanceCharges
        /// <summary>
        /// Sets a charge band's IsActive flag to the value in the DTO and stamps UpdatedAt. The new
        /// value is not compared with the current one.
        /// </summary>
        public async Task<ResponseDto<string>> StatusUpdateDeliveryDistanceCharges(StatusUpdateDeliveryDistanceChargesDto statusupdateDeliveryDistanceChargesDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();

            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n Status UpdateDeliveryDistanceCharges Invalid GUID! UserId: {UserId}");
                    response.Status = StatusCodes.Unauthorized;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // Loaded untracked, as in UpdateDeliveryDistanceCharges, so UpdateAsync is what
                // puts the change into the save.
                var DeliveryDistanceCharges = await _deliveryDistanceChargesRepository.GetByIdAsync(statusupdateDeliveryDistanceChargesDto.Id, tracking: false, cancellationToken: cancellationToken);

                if (DeliveryDistanceCharges == null)
                {
                    _logger.Error("Status UpdateDeliveryDistanceCharges record not found. " + statusupdateDeliveryDistanceChargesDto.Id);

                    response.Status = StatusCodes.NotFound;
                    response.Message = "Record not found.";
                    return response;
                }

                // The DTO's status value is written as is, so the same call can switch a band on
                // or off.
                DeliveryDistanceCharges.IsActive = statusupdateDeliveryDistanceChargesDto.status;
                DeliveryDistanceCharges.UpdatedAt = DateTime.UtcNow;

                await _deliveryDistanceChargesRepository.UpdateAsync(DeliveryDistanceCharges, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = StatusCodes.OK;
                response.Message = "Status Distance charges updated sucessfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Status UpdateDeliveryDistanceCharges.");
                response.Status = StatusCodes.Timeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during Status UpdateDeliveryDistanceCharges.");
                response.Status = StatusCodes.InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
        #endregion

        #region DeleteDeliveryDistanceChargeAsync
        /// <summary>
        /// Deletes one charge band by Id after confirming it exists, with no token check.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteDeliveryDistanceChargeAsync(Guid Id, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();

            try
            {
                // The record is loaded only to tell a missing Id, which returns NotFound, apart
                // from a real delete.
                var existingRecord = await _deliveryDistanceChargesRepository.GetByIdAsync(Id, tracking: true, cancellationToken: cancellationToken);

                if (existingRecord == null)
                {
                    _logger.Error("Delivery distance charges record not found.");
                    response.Status = StatusCodes.NotFound;
                    response.Message = "Delivery distance charge not found!";
                    return response;
                }

                // The delete goes by Id rather than through the loaded instance, and the
                // unit-of-work save then writes it.
                await _deliveryDistanceChargesRepository.DeleteAsync(Id, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                response.Status = StatusCodes.OK;
                response.Message = "Delivery distance charges deleted successfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeleteDeliveryDistanceCharge.");
                response.Status = StatusCodes.Timeout;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteDeliveryDistanceCharge.");
                response.Status = StatusCodes.InternalServerError;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }
        #endregion

    }
}
