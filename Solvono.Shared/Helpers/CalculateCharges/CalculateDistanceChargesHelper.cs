using Solvono.Shared.Helpers.CoordinatesHelper;

namespace Solvono.Shared.Helpers.CalculateCharges
{
    // Coordinates are stored as "latitude,longitude" strings; distances are in kilometres
    public static class CalculateDistanceChargesHelper
    {
        public static double CalculateDistanceWithParsingLatLong(string fromLatitudeLongitude, string toLatitudeLongitude)
        {
            var from = fromLatitudeLongitude.Split(',');
            var to = toLatitudeLongitude.Split(',');
            return ZoneVerifyHelper.HaversineDistance(double.Parse(from[0]), double.Parse(from[1]), double.Parse(to[0]), double.Parse(to[1]));
        }

        public static decimal GetDistance(decimal latitude, decimal longitude, string toLatitudeLongitude)
        {
            var to = toLatitudeLongitude.Split(',');
            return (decimal)ZoneVerifyHelper.HaversineDistance((double)latitude, (double)longitude, double.Parse(to[0]), double.Parse(to[1]));
        }

        // Minutes to cover the distance at the given speed (km/h)
        public static decimal CalculateETA(decimal distance, decimal speed)
        {
            return Math.Ceiling(distance / speed * 60);
        }

        public static bool IsValidLatitudeLongitude(string latitudeLongitude)
        {
            var parts = latitudeLongitude.Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var longitude)
                && latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180;
        }
    }
}
