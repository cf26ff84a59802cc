/*
 * Computes the distance between two latitude/longitude points on a sphere of mean Earth radius,
 * turning each degree value into radians first.
 */
namespace Solvono.Shared.Helpers.CoordinatesHelper
{
    public static class ZoneVerifyHelper
    {
        private const double EarthRadiusKm = 6371.0;

        // Great-circle distance in kilometres between two points given in degrees
        public static double HaversineDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            // For points one degree of latitude apart, a is about 7.6e-5, the angle is about
            // 0.01745 radians, and the result is about 111.2 km.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
