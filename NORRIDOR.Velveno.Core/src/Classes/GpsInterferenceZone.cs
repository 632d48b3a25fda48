using System;
using System.Globalization;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceZone
    {
        public string Source { get; private set; }
        public string Name { get; private set; }
        public string EventId { get; private set; }
        public GpsInterferenceKind Kind { get; private set; }
        public double LatitudeDeg { get; private set; }
        public double LongitudeDeg { get; private set; }

        /// <summary>UTC start of the event the zone was derived from, if known.</summary>
        public DateTimeOffset? StartUtc { get; private set; }

        /// <summary>UTC end of the event the zone was derived from, if known.</summary>
        public DateTimeOffset? EndUtc { get; private set; }
        public double? SpoofTargetLatDeg { get; private set; }
        public double? SpoofTargetLonDeg { get; private set; }
        public double? SpoofTargetAltFt { get; private set; }
        public double? DerivedRadiusNm { get; private set; }

        /// <summary>
        /// H3 cell label for heatmap-derived zones,
        /// null for event-derived zones.
        /// </summary>
        public string HeatmapCell { get; private set; }

        /// <summary>Observed flights inside the zone area at analysis time.</summary>
        public int AffectedFlights { get; private set; }

        /// <summary>Total observed flights in the same area, for contrast.</summary>
        public int TotalFlights { get; private set; }

        /// <summary>
        /// True when the zone carries real measured receiver evidence: spoofing
        /// zones need at least 5 affected flights and a complete spoof target;
        /// jamming zones must be heatmap zones with at least 3 affected flights
        /// and a share of at least 30% of the total flights in the cell.
        /// </summary>
        public bool HasEvidence
        {
            get
            {
                // Every kind other than Jamming is judged by the spoofing rule.
                if (Kind != GpsInterferenceKind.Jamming)
                {
                    return AffectedFlights >= 5 && SpoofTargetLatDeg.HasValue
                        && SpoofTargetLonDeg.HasValue && SpoofTargetAltFt.HasValue;
                }

                // Jamming counts only for heatmap zones: at least 3 affected and at least 30% of
                // total, e.g. 3 of 10 passes, 3 of 11 does not.
                return HeatmapCell != null
                    && AffectedFlights >= 3
                    && TotalFlights >= AffectedFlights
                    && (long)AffectedFlights * 10 >= (long)TotalFlights * 3;
            }
        }

        /// <summary>
        /// Whether a position risks interference by this zone. Heatmap zones
        /// carry their own hexagonal area (H3 cell); event zones use the
        /// given radius from the zone's center.
        /// </summary>
        public bool Contains(double lat, double lon, double radius)
        {
            // Heatmap zones ignore the radius argument; membership is the H3 cell at the zone
            // cell's own resolution.
            if (HeatmapCell != null)
            {
                var cell = new H3.H3Index(HeatmapCell);
                // H3 expects radians, so degrees are converted first.
                var here = H3.H3Index.FromLatLng(
                    new H3.Model.LatLng(lat * Math.PI / 180.0, lon * Math.PI / 180.0),
                    cell.Resolution);
                // Compared as strings, so the stored cell label must match the index's string form
                // exactly.
                return here.ToString() == HeatmapCell;
            }

            // Event zones use the caller's radius in nautical miles, inclusive at the boundary.
            return GpsInterferenceGeo.DistanceNm(lat * Math.PI / 180.0, lon * Math.PI / 180.0,
                LatitudeDeg * Math.PI / 180.0, LongitudeDeg * Math.PI / 180.0) <= radius;
        }

        public GpsInterferenceZone(
            string source,
            string name,
            string eventId,
            GpsInterferenceKind kind,
            double latitudeDeg,
            double longitudeDeg,
            DateTimeOffset? startUtc,
            DateTimeOffset? endUtc,
            double? spoofTargetLatDeg,
            double? spoofTargetLonDeg,
            double? spoofTargetAltFt,
            double? derivedRadiusNm,
            int affectedFlights = 0,
            string heatmapCell = null,
            int totalFlights = 0)
        {
            Source = source;
            Name = name;
            EventId = eventId;
            Kind = kind;
            LatitudeDeg = latitudeDeg;
            LongitudeDeg = longitudeDeg;
            StartUtc = startUtc;
            EndUtc = endUtc;
            SpoofTargetLatDeg = spoofTargetLatDeg;
            SpoofTargetLonDeg = spoofTargetLonDeg;
            SpoofTargetAltFt = spoofTargetAltFt;
            DerivedRadiusNm = derivedRadiusNm;
            AffectedFlights = affectedFlights;
            HeatmapCell = heatmapCell;
            TotalFlights = totalFlights;
        }

        /// <summary>
        /// Builds the interference payload string; angles go out in radians, radius and altitude as
        /// whole numbers.
        /// </summary>
        public string ToQs572(double radiusNm)
        {
            double signalLatRad = DegToRad(LatitudeDeg);
            double signalLonRad = DegToRad(LongitudeDeg);
            // Negative radii clamp to zero, then round half away from zero, e.g. 79.5 becomes 80.
            double sourceRadius = Math.Round(Math.Max(0.0, radiusNm), MidpointRounding.AwayFromZero);
            // Only spoofing zones carry a nonzero reflect value; jamming sends zero.
            double reflectNm = Kind == GpsInterferenceKind.Spoofing ? sourceRadius : 0.0;
            double impact = 0;
            double maxInterfNm = sourceRadius;
            double targetLatRad, targetLonRad, targetAlt, targetVel;
            // Without a spoof target the zone center is used, and altitude falls back to 0.
            targetLatRad = DegToRad(SpoofTargetLatDeg.HasValue ? SpoofTargetLatDeg.Value : LatitudeDeg);
            targetLonRad = DegToRad(SpoofTargetLonDeg.HasValue ? SpoofTargetLonDeg.Value : LongitudeDeg);
            targetAlt = Math.Round(SpoofTargetAltFt.HasValue ? SpoofTargetAltFt.Value : 0.0, MidpointRounding.AwayFromZero);
            targetVel = 0;

            // Invariant culture keeps the decimal point a dot on any system locale; up to 15
            // fractional digits keep radian precision.
            return string.Format(
                CultureInfo.InvariantCulture,
                "Pt{0:0.###############};{1:0.###############};{2:0};{3:0};{4:0};{5:0.###############};{6:0.###############};{7:0};{8:0};",
                signalLatRad, signalLonRad, reflectNm, impact, maxInterfNm,
                targetLatRad, targetLonRad, targetAlt, targetVel);
        }

        private static double DegToRad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

    }
}
