/*
 * Works out which delivery geofences a kitchen belongs to. Each geofence's stored coordinate list
 * becomes a closed NetTopologySuite polygon, and the kitchen's "lat,lng" text becomes a point
 * through ParseCoordinates. The async methods load geofences and kitchens from the geofencing
 * repository, pick the containing geofence whose nearest vertex lies closest to the kitchen, and
 * then fetch that geofence's commissions or fall back to defaults. GetKitchensWithinGeofence works
 * the other way, assigning active kitchens to geofences and keeping only those no other geofence
 * claims more closely. The synchronous helpers run the same containment test over caller-supplied
 * view models.
 */
using System.Globalization;
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Common.Abstract;
using Solvono.Business.Concrete;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Solvono.Shared.Helpers.TimeZoneHelper;
using NetTopologySuite.Geometries;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using Serilog;

namespace Solvono.Business.Common.Concrete;

/// <summary>
/// Unit of work, JWT access, mapping, time-zone conversion and logging are passed to BaseService,
/// and the _jwtToken, _timeZoneHelper and _logger members used below come from there.
/// </summary>
public class CommonService : BaseService, ICommonService
{
    /// <summary>
    /// Builds every polygon and point in this class; it is created with default settings rather
    /// than injected.
    /// </summary>
    private readonly GeometryFactory _geometryFactory = new();
    private readonly IGeofencingRepository _geofencingRepository;
    private readonly IObjectStorageService _objectStorageService;
    private readonly IUserRepository _userRepository;

    public CommonService(IGeofencingRepository geofencingRepository, IUserRepository userRepository,
        IObjectStorageService objectStorageService, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper,
        ITimeZoneHelper timeZoneHelper, ILogger logger)
        : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _geofencingRepository = geofencingRepository;
        _userRepository = userRepository;
        _objectStorageService = objectStorageService;
    }

    public async Task<KitchenDeliveryTypeWithServiceFeeViewModel> GetKitchensReOrderData_GeofenceZoneDataAsync(
        Guid KitchenId, CancellationToken cancellationToken = default)
    {
        var kitchenZoneDataViewModel = new KitchenDeliveryTypeWithServiceFeeViewModel();
        var geofencesData = await _geofencingRepository.GetAllGeofences_KitchenReOrderDetailsAsync(KitchenId, cancellationToken);
        var geofences = geofencesData.Geofences;
        var kitchen = geofencesData.Kitchen;
        // An unknown kitchen yields a blank model, so delivery type and free-delivery flag are
        // only filled for a kitchen the repository returned.
        if (kitchen == null) return kitchenZoneDataViewModel;
        kitchenZoneDataViewModel.DeliveryType = kitchen.DeliveryType;
        kitchenZoneDataViewModel.FreeDelivery = kitchen.FreeDelivery;

        // Delivery settings are already set at this point, so a kitchen with no geofences still
        // reports them, just without a service-fee commission.
        if (geofences.Count == 0) return kitchenZoneDataViewModel;


        // Together with minDistance this tracks the best candidate so far; the double.MaxValue
        // start lets the first containing geofence always win the first comparison.
        Guid? nearestGeofenceId = null;
        var minDistance = double.MaxValue;

        // Find the closest geofence containing the kitchen
        foreach (var geofence in geofences)
        {
            // NetTopologySuite coordinates are (X, Y), so longitude goes in X and latitude in Y to
            // match the kitchen point built below.
            var polygonCoords = geofence.Coordinates
                .Select(c => new Coordinate(c.Longitude, c.Latitude))
                .ToList();

            // A polygon ring must end on its starting point, so the first vertex is appended when
            // the stored list is left open.
            if (polygonCoords.Count > 0 && !polygonCoords.First().Equals(polygonCoords.Last()))
                polygonCoords.Add(polygonCoords.First());

            var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());
            // The kitchen's location is parsed again on every pass even though it does not change
            // between geofences; an unparseable value means no geofence can match.
            var kitchenCoord = ParseCoordinates(kitchen.LatLng);

            if (kitchenCoord != null)
            {
                var kitchenPoint = new Point(kitchenCoord.X, kitchenCoord.Y) { SRID = 4326 };

                // Only geofences that actually contain the kitchen compete, and a kitchen outside
                // all of them leaves nearestGeofenceId null.
                if (polygon.Contains(kitchenPoint))
                {
                    // The distance is to the geofence's nearest vertex, not its nearest edge. For
                    // example, if two geofences contain the kitchen and their closest vertices are
                    // 1.2 and 0.4 away, the second is chosen.
                    var distance = geofence.Coordinates.Min(c =>
                        ZoneVerifyHelper.HaversineDistance(kitchenCoord.Y, kitchenCoord.X, c.Latitude, c.Longitude));

                    // The strict comparison means that when two geofences tie, the one listed
                    // first keeps the win.
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearestGeofenceId = geofence.Id;
                    }
                }
            }
        }

        // Without a containing geofence the service-fee commission keeps its default value.
        if (nearestGeofenceId.HasValue)
        {
            // Now, fetch the commissions for the nearest geofence
            kitchenZoneDataViewModel.ServiceFeeCommission =
                await _geofencingRepository.GetGeofenceServiceCommissionAsync(nearestGeofenceId.Value, cancellationToken);
        }

        return kitchenZoneDataViewModel;
    }

    public async Task<decimal> GetKitchensGeofenceServiceFeeCommissionAsync(Guid KitchenId,
        CancellationToken cancellationToken = default)
    {
        // Zero is the result when there are no geofences, no kitchen, or no geofence containing
        // the kitchen.
        var serviceCommissionFee = 0.0m;
        var geofencesData = await _geofencingRepository.GetAllGeofences_WithOneKitchenAsync(KitchenId, cancellationToken);
        var geofences = geofencesData.Geofences;
        var kitchen = geofencesData.Kitchen;

        // Unlike the re-order variant, an empty geofence list is checked before the kitchen.
        if (geofences.Count == 0) return serviceCommissionFee;
        if (kitchen == null) return serviceCommissionFee;
        Guid? nearestGeofenceId = null;
        var minDistance = double.MaxValue;

        // Find the closest geofence containing the kitchen
        foreach (var geofence in geofences)
        {
            var polygonCoords = geofence.Coordinates
                .Select(c => new Coordinate(c.Longitude, c.Latitude))
                .ToList();

            if (polygonCoords.Count > 0 && !polygonCoords.First().Equals(polygonCoords.Last()))
                polygonCoords.Add(polygonCoords.First());

            var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());
            var kitchenCoord = ParseCoordinates(kitchen.LatLng);

            if (kitchenCoord != null)
            {
                var kitchenPoint = new Point(kitchenCoord.X, kitchenCoord.Y) { SRID = 4326 };

                // Same selection as in GetKitchensReOrderData_GeofenceZoneDataAsync: containing
                // geofences only, ranked by distance to their closest vertex.
                if (polygon.Contains(kitchenPoint))
                {
                    var distance = geofence.Coordinates.Min(c =>
                        ZoneVerifyHelper.HaversineDistance(kitchenCoord.Y, kitchenCoord.X, c.Latitude, c.Longitude));

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearestGeofenceId = geofence.Id;
                    }
                }
            }
        }

        if (nearestGeofenceId.HasValue)
        {
            // Only the service-fee figure is fetched here, not the full commission set.
            serviceCommissionFee = await _geofencingRepository.GetGeofenceServiceCommissionAsync(nearestGeofenceId.Value, cancellationToken);
        }

        return serviceCommissionFee;
    }

    /// <summary>
    ///     This Method added for Kitchen. It's first check the kitchen lies inside any geofence or not
    ///     If it does, it's find commission of the closest such geofence
    ///     If kitchen not lies inside any geofence then the commission ist picked from Default
    /// </summary>
    /// <param name="KitchenId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<KitchenZoneDataViewModel> GetKitchensGeofenceZoneDataAsync(Guid KitchenId,
        CancellationToken cancellationToken = default)
    {
        var kitchenZoneDataViewModel = new KitchenZoneDataViewModel();
        var geofencesData = await _geofencingRepository.GetAllGeofences_WithOneKitchenAsync(KitchenId, cancellationToken);
        var geofences = geofencesData.Geofences;
        var kitchen = geofencesData.Kitchen;

        // These early exits return the blank model and do not reach the default-commission lookup
        // further down, which runs only when geofences exist but none contains the kitchen.
        if (geofences.Count == 0) return kitchenZoneDataViewModel;
        if (kitchen == null) return kitchenZoneDataViewModel;
        Guid? nearestGeofenceId = null;
        var minDistance = double.MaxValue;

        // Find the closest geofence containing the kitchen
        foreach (var geofence in geofences)
        {
            var polygonCoords = geofence.Coordinates
                .Select(c => new Coordinate(c.Longitude, c.Latitude))
                .ToList();

            if (polygonCoords.Count > 0 && !polygonCoords.First().Equals(polygonCoords.Last()))
                polygonCoords.Add(polygonCoords.First());

            var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());
            var kitchenCoord = ParseCoordinates(kitchen.LatLng);

            if (kitchenCoord != null)
            {
                var kitchenPoint = new Point(kitchenCoord.X, kitchenCoord.Y) { SRID = 4326 };

                if (polygon.Contains(kitchenPoint))
                {
                    var distance = geofence.Coordinates.Min(c =>
                        ZoneVerifyHelper.HaversineDistance(kitchenCoord.Y, kitchenCoord.X, c.Latitude, c.Longitude));

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearestGeofenceId = geofence.Id;
                    }
                }
            }
        }

        // With a containing geofence, the repository's model is returned as it is and the locally
        // built model is dropped.
        if (nearestGeofenceId.HasValue)
        {
            // Now, fetch the commissions for the nearest geofence
            return await _geofencingRepository.GetGeofenceCommissionsAsync(nearestGeofenceId.Value, cancellationToken);
        }
        else
        {
            // If no geofence contains the kitchen, return default commissions
            var defaultCommission = await _geofencingRepository.GetDefaultCommissionAsync(cancellationToken);
            // If no default row exists either, all three commissions stay at their initial values.
            if (defaultCommission != null)
            {
                kitchenZoneDataViewModel.ServiceFeeCommission = defaultCommission.ServiceFeeCommission;
                kitchenZoneDataViewModel.RiderCommission = defaultCommission.RiderCommission;
                kitchenZoneDataViewModel.KitchenCommission = defaultCommission.KitchenCommission;
            }
        }

        return kitchenZoneDataViewModel;
    }

    public async Task<ResponseDto<List<KitchensWithInGeofenceVM>>> GetKitchensWithinGeofence(
        Guid geofenceId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Extract and validate userId
            var isGuid = Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out var userId);
            // A user id that is not a GUID stops the request with 401 before any geofence data is
            // loaded.
            if (!isGuid)
            {
                _logger.Error($"\n\n CommonService GetKitchensWithinGeofence Invalid GUID! UserId: {userId}");
                return new ResponseDto<List<KitchensWithInGeofenceVM>> { Status = 401, Message = "Invalid user ID format!" };
            }
            
            var allGeofences = await _geofencingRepository.GetAllGeofences_AllKitchensAsync(cancellationToken);
            
            var geofences = allGeofences.Geofences;
            // Inactive kitchens are dropped before anything else, so the kitchen-count check below
            // counts only active ones.
            var kitchens = allGeofences.Kitchens.Where(k => k.Status).ToList(); // Active kitchens

            if (geofences.Count == 0)
                return new ResponseDto<List<KitchensWithInGeofenceVM>> 
                { 
                    Status = 404,
                    Message = "No geofence found!" 
                };
            
            // The requested geofence must be among the loaded ones; it still needs its own polygon
            // below because kitchens are compared across all geofences.
            if (!geofences.Any(g => g.Id == geofenceId))
                return new ResponseDto<List<KitchensWithInGeofenceVM>>
                {
                    Status = 404,
                    Message = "Provided geofence not found!"
                };
            
            if (kitchens.Count == 0)
                return new ResponseDto<List<KitchensWithInGeofenceVM>>
                {
                    Status = 404,
                    Message = "No kitchens found against any geofence!"
                };
            
            // Stores geofenceId → { kitchenId → distance }
            var geofenceKitchenMapping = new Dictionary<Guid, Dictionary<Guid, double>>();
            // Lookup dictionary for faster kitchen retrieval
            var kitchenLookup = kitchens.ToDictionary(k => k.Id);

            // Every geofence is evaluated, not just the requested one, so that a kitchen can later
            // be given to whichever geofence claims it most closely.
            foreach (var geofence in geofences)
            {
                var polygonCoords = geofence.Coordinates
                    .Select(c => new Coordinate(c.Longitude, c.Latitude))
                    .ToList();

                // Same ring-closing step as above, comparing only X and Y.
                if (polygonCoords.Count > 0 && !polygonCoords.First().Equals2D(polygonCoords.Last()))
                    polygonCoords.Add(polygonCoords.First());

                var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());

                foreach (var kitchen in kitchens)
                {
                    var kitchenCoord = ParseCoordinates(kitchen.LatLng);
                    if (kitchenCoord != null)
                    {
                        var kitchenPoint = new Point(kitchenCoord.X, kitchenCoord.Y) { SRID = 4326 };

                        // If kitchen is inside the geofence
                        if (polygon.Contains(kitchenPoint))
                        {
                            if (!geofenceKitchenMapping.ContainsKey(geofence.Id))
                                geofenceKitchenMapping[geofence.Id] = new Dictionary<Guid, double>();

                            geofenceKitchenMapping[geofence.Id][kitchen.Id] = 0; // Inside, so distance = 0
                        }
                        else
                        {
                            // Calculate distance from kitchen to geofence boundary
                            var distance = geofence.Coordinates.Min(c =>
                                ZoneVerifyHelper.HaversineDistance(kitchenCoord.Y, kitchenCoord.X, c.Latitude,
                                    c.Longitude));

                            // Only assign the closest geofence if within 0.05 km (50m)
                            if (distance <= 0.05) // 50m
                            {
                                if (!geofenceKitchenMapping.ContainsKey(geofence.Id))
                                    geofenceKitchenMapping[geofence.Id] = new Dictionary<Guid, double>();

                                geofenceKitchenMapping[geofence.Id][kitchen.Id] = distance;
                            }
                        }
                    }
                }
            }

            // No entry for the requested geofence means no active kitchen was inside it or near
            // enough, which gives the 404 below.
            if (geofenceKitchenMapping.TryGetValue(geofenceId, out var kitchensList))
            {
                // The time zone is looked up once and reused for every kitchen's CreatedAt.
                var userTimeZone = await _userRepository.GetUserTimeZoneAsync(userId, cancellationToken);
                // Kitchens are ordered nearest first, and a kitchen is dropped when another
                // geofence holds it at a strictly smaller distance. A kitchen inside the requested
                // geofence (0) and 0.03 from another stays; one at 0.04 here but inside another
                // (0) is dropped; equal distances keep it in both.
                var filteredKitchens = kitchensList
                    .OrderBy(k => k.Value)
                    .Where(k => !geofenceKitchenMapping.Any(g =>
                        g.Key != geofenceId && g.Value.TryGetValue(k.Key, out var otherDistance) &&
                        otherDistance < k.Value))
                    .Select(k => kitchenLookup[k.Key])
                    .Where(k => k != null)
                    .Select(k => new KitchensWithInGeofenceVM
                    {
                        Id = k.Id,
                        Name = k.Name,
                        Image = _objectStorageService.GetObject(k.Image, 30),
                        LatLng = k.LatLng,
                        CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(userTimeZone, k.CreatedAt),
                    })
                    .ToList();
                
                return new ResponseDto<List<KitchensWithInGeofenceVM>>
                    { 
                        Status = 200,
                        Message = "Kitchens retrieved successfully within the Geofence.", 
                        Data = filteredKitchens
                    };
            }

            return new ResponseDto<List<KitchensWithInGeofenceVM>>
            {
                Status = 404,
                Message = "No kitchens found within the Geofence."
            };
        }
        catch (OperationCanceledException)
        {
            return new ResponseDto<List<KitchensWithInGeofenceVM>>
            {
                Status = 408,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex) 
        {
            _logger.Error(ex, "An unexpected error occurred during Common service GetKitchensWithinGeofence.");
            return new ResponseDto<List<KitchensWithInGeofenceVM>>
            {
                Status = 500,
                Message = "An error occurred while getting the kitchens within the geofence: " + ex.Message
            };
        }
    }


    /// <summary>
    /// Returns the kitchens from the given list whose point lies inside the geofence, keeping their
    /// order; kitchens with unparseable locations are left out. No repository call is made.
    /// </summary>
    public List<GeofenceKitchenViewModel> GetKitchensInsideGeofence(GeofenceViewModel geofence,
        List<GeofenceKitchenViewModel> kitchens)
    {
        var polygonCoords = geofence.Coordinates
            .Select(c => new Coordinate(c.Longitude, c.Latitude))
            .ToList();
        if (polygonCoords.Count > 0 && !polygonCoords.First().Equals2D(polygonCoords.Last()))
            polygonCoords.Add(polygonCoords.First());
        // The polygon is built once and reused for every kitchen tested.
        var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());

        return kitchens
            .Where(kitchen =>
            {
                var kitchenCoord = ParseCoordinates(kitchen.LongitudeLatitude);
                if (kitchenCoord == null) return false;

                // Points made here carry the factory's default SRID, unlike the 4326 points in the
                // async methods; Contains compares coordinates only.
                var point = _geometryFactory.CreatePoint(kitchenCoord);
                return polygon.Contains(point);
            })
            .ToList();
    }

    /// <summary>
    /// Returns the first geofence in list order that contains the kitchen, which is not necessarily
    /// the nearest one; null if the location fails to parse or nothing contains it.
    /// </summary>
    public GeofenceViewModel? GetGeofenceForKitchen(GeofenceKitchenViewModel kitchen,
        List<GeofenceViewModel> geofences)
    {
        var kitchenCoord = ParseCoordinates(kitchen.LongitudeLatitude);
        if (kitchenCoord == null)
            return null;

        var kitchenPoint = _geometryFactory.CreatePoint(kitchenCoord);

        return geofences.FirstOrDefault(geofence =>
        {
            var polygonCoords = geofence.Coordinates.Select(c => new Coordinate(c.Longitude, c.Latitude)).ToList();
            if (polygonCoords.Count > 0 && !polygonCoords.First().Equals2D(polygonCoords.Last())) polygonCoords.Add(polygonCoords.First());
            return _geometryFactory.CreatePolygon(polygonCoords.ToArray()).Contains(kitchenPoint);
        });
    }

    /// <summary>
    /// Returns every geofence containing the kitchen. The result is null only when the location
    /// fails to parse, and an empty list when none contains it.
    /// </summary>
    public List<GeofenceViewModel>? GetGeofenceListForKitchen(GeofenceKitchenViewModel kitchen,
        List<GeofenceViewModel> geofences)
    {
        var kitchenCoord = ParseCoordinates(kitchen.LongitudeLatitude);
        if (kitchenCoord == null)
            return null;

        var kitchenPoint = _geometryFactory.CreatePoint(kitchenCoord);

        return geofences.Where(geofence => {
            var polygonCoords = geofence.Coordinates.Select(c => new Coordinate(c.Longitude, c.Latitude)).ToList();
            // Unlike the other helpers, this ring-closing step reads the first coordinate without
            // checking that the list is non-empty.
            if (!polygonCoords.First().Equals2D(polygonCoords.Last())) polygonCoords.Add(polygonCoords.First());
            return _geometryFactory.CreatePolygon(polygonCoords.ToArray()).Contains(kitchenPoint);
        }).ToList();
    }

    /// <summary>
    /// Chooses the geofence whose boundary is nearest to the kitchen, within 500 m; a kitchen
    /// inside a geofence measures 0 to it. The result is a new view model carrying the computed
    /// Distance.
    /// </summary>
    public GeofenceViewModel? GetNearestGeofenceForKitchen(GeofenceKitchenViewModel kitchen,
        List<GeofenceViewModel> geofences)
    {
        var kitchenCoord = ParseCoordinates(kitchen.LongitudeLatitude);
        if (kitchenCoord == null || geofences == null || geofences.Count == 0)
            return null;

        var kitchenPoint = _geometryFactory.CreatePoint(kitchenCoord);

        return geofences
            .Select(geofence =>
            {
                var polygonCoords = geofence.Coordinates
                    .Select(c => new Coordinate(c.Longitude, c.Latitude))
                    .ToList();

                if (!polygonCoords.First().Equals2D(polygonCoords.Last()))
                    polygonCoords.Add(polygonCoords.First());

                var polygon = _geometryFactory.CreatePolygon(polygonCoords.ToArray());
                // NearestPoints gives a pair: index 0 lies on the kitchen point and index 1 on the
                // polygon. The pair is chosen in plain degree space and then measured with the
                // haversine formula.
                var nearest = NetTopologySuite.Operation.Distance.DistanceOp.NearestPoints(kitchenPoint, polygon);
                // The Y values go in as latitude and the X values as longitude, matching the order
                // used for HaversineDistance elsewhere in this class.
                var distance = ZoneVerifyHelper.HaversineDistance(nearest[0].Y, nearest[0].X, nearest[1].Y, nearest[1].X) * 1000; // metres

                return new GeofenceViewModel
                {
                    Id = geofence.Id,
                    Name = geofence.Name,
                    Coordinates = geofence.Coordinates,
                    Distance = distance,
                    DistanceCharges = geofence.DistanceCharges ?? new()
                };
            })
            .Where(g => g.Distance <= 500)
            .OrderBy(g => g.Distance)
            .FirstOrDefault();
    }

    /// <summary>
    /// Despite the parameter name, the text is read as "latitude,longitude": the first number
    /// becomes Y and the second X. "51.5,-0.12" gives X = -0.12 and Y = 51.5.
    /// </summary>
    private Coordinate? ParseCoordinates(string longitudeLatitude)
    {
        var parts = longitudeLatitude.Trim().Split(',');
        // Anything other than exactly one comma, such as an empty string or three values, is
        // rejected as null.
        if (parts.Length != 2) return null;

        // Invariant culture keeps "." as the decimal point whatever the server's locale, and
        // NumberStyles.Any also tolerates surrounding spaces after the comma.
        if (double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var y) &&
            double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var x))
            return new Coordinate(x, y);

        return null;
    }
}
