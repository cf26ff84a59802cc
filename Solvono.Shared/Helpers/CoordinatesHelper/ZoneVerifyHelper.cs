/*
 * Two geometric checks on points given in degrees: the great-circle distance between two points,
 * and whether a point lies inside a polygon of latitude/longitude vertices.
 */
namespace Solvono.Shared.Helpers.CoordinatesHelper
{
    public static class ZoneVerifyHelper
    {
        /// <summary>
        /// Mean Earth radius, so distances come out in kilometres.
        /// </summary>
        private const double EarthRadiusKm = 6371.0;

        // Great-circle distance in kilometres between two points given in degrees
        public static double HaversineDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        // Ray casting test of a point against the geofence's vertices
        public static bool IsInsidePolygon(List<(double Lat, double Lng)> polygon, double lat, double lng)
        {
            bool inside = false;
            // j trails i by one vertex, so each pass tests one edge; the first pass takes the
            // closing edge from the last vertex back to the first. An empty list skips the loop
            // and gives false.
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                // An edge counts only when it straddles the point's latitude, which also keeps its
                // two latitudes apart, so the division never hits zero.
                if ((polygon[i].Lat > lat) != (polygon[j].Lat > lat)
                    && lng < (polygon[j].Lng - polygon[i].Lng) * (lat - polygon[i].Lat) / (polygon[j].Lat - polygon[i].Lat) + polygon[i].Lng)
                    inside = !inside;
            }
            return inside;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
