using Solvono.Shared.Helpers.CoordinatesHelper;

namespace Solvono.Infrastructure.Helpers
{
    public static class GeolocationHelper
    {
        // Kilometres from a point to a kitchen whose coordinates are "latitude,longitude" (or latitude and longitude apart);
        // with no point to measure from, or no kitchen coordinates, there is no distance to hold against it (0)
        public static double CalculateDistance(double? latitude, double? longitude, string kitchenLatitude, string kitchenLongitude)
        {
            if (latitude is null || longitude is null || string.IsNullOrWhiteSpace(kitchenLatitude))
                return 0;

            var parts = kitchenLatitude.Contains(',') ? kitchenLatitude.Split(',') : new[] { kitchenLatitude, kitchenLongitude };
            if (parts.Length != 2 || !double.TryParse(parts[0], out var toLatitude) || !double.TryParse(parts[1], out var toLongitude))
                return 0;

            return ZoneVerifyHelper.HaversineDistance(latitude.Value, longitude.Value, toLatitude, toLongitude);
        }
    }
}
