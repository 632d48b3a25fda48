/*
 * Builds per-event spoofing summaries from beforeAndDuringSpoofing.json files below a data root.
 * Each file's data object maps event names to one sample or a list of samples. Each sample pairs a
 * position before spoofing with the position spoofed into. Valid samples are reduced to averaged
 * trigger and spoofed positions, a lowest spoofed altitude in feet and a radius. LoadAll keys
 * results with BuildKeyFromPath, the same key StanfordGpsInterferenceEventLoader builds from an
 * events.json path and eventId, so both files need the same year, month and day folder names to
 * match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIDOR.Velveno.Core.Classes
{
    public static class StanfordGpsSpoofingDetailLoader
    {
        public static IReadOnlyDictionary<string, GpsSpoofingDetail> LoadAll(string dataRoot)
        {
            // Keys compare case-insensitively; when two files give the same date and event id, the
            // one enumerated later overwrites the earlier one.
            var map = new Dictionary<string, GpsSpoofingDetail>(StringComparer.OrdinalIgnoreCase);
            if (!Directory.Exists(dataRoot)) return map;

            foreach (var path in Directory.EnumerateFiles(
                         dataRoot,
                         "beforeAndDuringSpoofing.json",
                         SearchOption.AllDirectories))
            {
                foreach (var detail in LoadFile(path))
                {
                    var key = BuildKeyFromPath(path, detail.EventId);
                    map[key] = detail;
                }
            }

            return map;
        }

        /// <summary>
        /// Key is "year-month-day:eventId" from the file's three parent folder names. Example:
        /// ".../2024/05/14/beforeAndDuringSpoofing.json" with event "7" gives "2024-05-14:7". Missing
        /// parents fall back to "00" and "0000".
        /// </summary>
        public static string BuildKeyFromPath(string path, string eventId)
        {
            var day = new DirectoryInfo(Path.GetDirectoryName(path));
            var dayName = day.Name;
            var month = day.Parent != null ? day.Parent.Name : "00";
            var year = day.Parent != null && day.Parent.Parent != null ? day.Parent.Parent.Name : "0000";
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}:{3}", year, month, dayName, eventId);
        }

        public static IReadOnlyList<GpsSpoofingDetail> LoadFile(string path)
        {
            var root = JToken.Parse(File.ReadAllText(path, Encoding.UTF8));
            var data = root["data"] as JObject;
            var result = new List<GpsSpoofingDetail>();
            if (data == null) return result;

            foreach (var property in data.Properties())
            {
                var name = property.Name;
                // The event_ prefix is stripped case-insensitively, so event_7 and EVENT_7 both
                // give 7; other names are kept whole.
                var eventId = name.StartsWith("event_", StringComparison.OrdinalIgnoreCase)
                    ? name.Substring("event_".Length)
                    : name;

                var samples = new List<GpsSpoofingSample>();
                if (property.Value is JObject obj)
                {
                    TryAddSample(obj, samples);
                }
                else if (property.Value is JArray list)
                {
                    foreach (var item in list)
                    {
                        TryAddSample(item, samples);
                    }
                }

                // Events with no valid sample are dropped, so the averages and Min below never see
                // an empty sequence.
                if (samples.Count == 0) continue;

                // Trigger and spoofed positions are plain arithmetic means of the samples'
                // latitudes and longitudes.
                var triggerLat = samples.Average(s => s.Before.Lat);
                var triggerLon = samples.Average(s => s.Before.Lon);
                var spoofLat = samples.Average(s => s.Spoofed.Lat);
                var spoofLon = samples.Average(s => s.Spoofed.Lon);
                // The lowest spoofed altitude, not the mean, is scaled by 3.280839895 into the
                // feet value.
                var spoofAltFt = samples.Min(s => s.Spoofed.Alt) * 3.280839895;
                // The radius is the largest distance from the averaged trigger to any
                // before-spoofing point, plus 25, clamped to 40..180. Points 10 and 30 away give
                // 55; a single sample gives 0 + 25, which is raised to 40.
                var maxRadiusNm = Clamp(
                    samples
                        .Select(s => GpsInterferenceGeo.DistanceNm(
                            DegToRad(triggerLat),
                            DegToRad(triggerLon),
                            DegToRad(s.Before.Lat),
                            DegToRad(s.Before.Lon)))
                        .DefaultIfEmpty(0)
                        .Max() + 25,
                    40,
                    180);

                result.Add(new GpsSpoofingDetail(
                    eventId,
                    triggerLat,
                    triggerLon,
                    spoofLat,
                    spoofLon,
                    spoofAltFt,
                    maxRadiusNm));
            }

            return result;
        }

        private static void TryAddSample(JToken item, List<GpsSpoofingSample> samples)
        {
            // Items that are not objects, or that lack either key, are skipped silently.
            var before = (item as JObject)?["beforeSpoofing"];
            var spoofed = (item as JObject)?["spoofedInto"];
            if (before == null || spoofed == null) return;

            GpsInterferencePoint b;
            GpsInterferencePoint s;
            if (!TryReadPoint(before, out b) || !TryReadPoint(spoofed, out s)) return;

            samples.Add(new GpsSpoofingSample(b, s));
        }

        /// <summary>
        /// All three of lat, lon and alt must be present and finite; lat must lie within ±90 and
        /// lon within ±180, otherwise the point is left at its default and false is returned.
        /// </summary>
        private static bool TryReadPoint(JToken token, out GpsInterferencePoint point)
        {
            point = new GpsInterferencePoint();
            double lat;
            if (!JsonHelpers.TryGetDouble(token, "lat", out lat)) return false;
            double lon;
            if (!JsonHelpers.TryGetDouble(token, "lon", out lon)) return false;
            double alt;
            if (!JsonHelpers.TryGetDouble(token, "alt", out alt)) return false;
            if (double.IsNaN(alt) || double.IsInfinity(alt)) return false;
            if (double.IsNaN(lat) || double.IsInfinity(lat) || Math.Abs(lat) > 90) return false;
            if (double.IsNaN(lon) || double.IsInfinity(lon) || Math.Abs(lon) > 180) return false;
            point = new GpsInterferencePoint(lat, lon, alt);
            return true;
        }

        /// <summary>
        /// DistanceNm is given radians, so every coordinate passes through here first.
        /// </summary>
        private static double DegToRad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Min(max, Math.Max(min, value));
        }

        /// <summary>
        /// Pairs the position before spoofing with the position spoofed into for one sample.
        /// </summary>
        private sealed class GpsSpoofingSample
        {
            public GpsInterferencePoint Before { get; private set; }
            public GpsInterferencePoint Spoofed { get; private set; }

            public GpsSpoofingSample(GpsInterferencePoint before, GpsInterferencePoint spoofed)
            {
                Before = before;
                Spoofed = spoofed;
            }
        }
    }
}
