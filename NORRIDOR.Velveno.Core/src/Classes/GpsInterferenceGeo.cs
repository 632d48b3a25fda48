/*
 * Great-circle distance by the haversine formula; GpsInterferenceMonitor converts degrees to
 * radians before calling it, to rank zones by nearness to a position.
 */
using System;

namespace NORRIDOR.Velveno.Core.Classes
{
    public static class GpsInterferenceGeo
    {
        private const double EarthRadiusNm = 3440.065;

        /// <summary>
        /// Great-circle distance in nautical miles between two points given in radians.
        /// </summary>
        public static double DistanceNm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = lat2 - lat1;
            double dLon = lon2 - lon1;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Clamping to 1 keeps Asin defined when rounding pushes the root just past 1, as for
            // nearly antipodal points.
            return 2 * EarthRadiusNm * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }
    }
}
