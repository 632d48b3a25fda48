/*
 * Holds one latitude, longitude and altitude triple that can be set only inside the struct; the
 * spoofing loader pairs two of these per sample.
 */
namespace NORRIDOR.Velveno.Core.Classes
{
    public struct GpsInterferencePoint
    {
        public double Lat { get; private set; }
        public double Lon { get; private set; }
        public double Alt { get; private set; }

        public GpsInterferencePoint(double lat, double lon, double alt)
        {
            Lat = lat;
            Lon = lon;
            Alt = alt;
        }
    }
}
