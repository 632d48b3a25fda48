/*
 * Turns a daily JSON list of H3 cells with aircraft counts into circular jamming zones. LoadRecent
 * looks for the newest heatmap.json under root/jamming/yyyy/MM/dd, stepping back one day at a
 * time, and passes its text to Parse with that date. Parse checks every entry strictly and throws
 * FormatException on the first bad cell, date or count. LoadRecent turns such failures into an
 * empty result. Entries that pass the checks but fall under the low-quality threshold are skipped
 * rather than rejected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using H3;
using H3.Extensions;
using H3.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIDOR.Velveno.Core.Classes
{
    /// <summary>
    /// Parser for Stanford JammingMap/gpsjam.org daily hex datasets. Each daily
    /// observation where at least 30% of the aircraft (and at least 3) report low
    /// quality produces a circle covering the cell boundary, computed with the H3
    /// library. Malformed provider input fails the complete dataset.
    /// </summary>
    public static class StanfordJammingHeatmap
    {
        /// <summary>
        /// Today is always checked, even when daysBack is zero or negative. The first existing file
        /// ends the search: if it fails to parse, an empty list is returned and older days are not
        /// tried.
        /// </summary>
        public static IReadOnlyList<GpsInterferenceZone> LoadRecent(string root, int daysBack, DateTime now)
        {
            for (var offset = 0; offset < Math.Max(1, daysBack); offset++)
            {
                var day = now.Date.AddDays(-offset);
                var file = Path.Combine(
                    root,
                    "jamming",
                    day.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
                    "heatmap.json");

                if (File.Exists(file))
                {
                    try
                    {
                        return Parse(File.ReadAllText(file), day);
                    }
                    catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is ArgumentException)
                    {
                        return new List<GpsInterferenceZone>();
                    }
                }
            }

            return new List<GpsInterferenceZone>();
        }

        public static IReadOnlyList<GpsInterferenceZone> Parse(string json, DateTime day)
        {
            // DateParseHandling.None keeps timestamps as raw strings so they are parsed below with
            // the invariant culture, and MaxDepth 32 limits nesting.
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, MaxDepth = 32 })
            {
                var root = JObject.Load(reader);
                var data = root["data"] as JArray;
                if (data == null || data.Count > 100000) throw new FormatException("Invalid daily heatmap");
                var zones = new List<GpsInterferenceZone>();
                var seen = new HashSet<string>();
                foreach (var item in data)
                {
                    var id = (string)item["h3Index"];
                    // An H3 index must be exactly 15 hexadecimal characters before the library
                    // parses it.
                    if (id == null || id.Length != 15 || !ulong.TryParse(id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) throw new FormatException("Invalid cell");
                    var cell = new H3Index(id);
                    // Duplicates are found using the lower-cased id, so the same cell written in a
                    // different case is rejected too.
                    if (!cell.IsValidCell || !seen.Add(id.ToLowerInvariant())) throw new FormatException("Invalid or duplicate cell");
                    var tokenTimestamp = item["timestamp"];
                    // The observation must fall on the requested UTC date and be marked DAILY. A
                    // missing timestamp fails the whole parse.
                    if (!DateTimeOffset.TryParse(tokenTimestamp == null ? null : tokenTimestamp.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var timestamp) || timestamp.UtcDateTime.Date != day.Date || (string)item["granularity"] != "DAILY")
                    {
                        throw new FormatException("Invalid observation date");
                    }
                    var observations = item["lowQualityCount"];
                    var aircraft = item["totalAircraftCount"];
                    if (observations == null || observations.Type != JTokenType.Integer || aircraft == null || aircraft.Type != JTokenType.Integer) throw new FormatException("Invalid counts");
                    var low = (long)observations;
                    var total = (long)aircraft;
                    // Rejecting totals above int.MaxValue keeps the later int casts of both counts
                    // in range, since low never exceeds total.
                    if (low < 0 || total < low || total > int.MaxValue) throw new FormatException("Invalid counts");
                    // Keeps entries with at least 3 low-quality aircraft and a ratio of at least
                    // 30%, compared in integers. For example, 3 of 10 gives 30 >= 30 and is kept,
                    // while 3 of 11 gives 30 < 33 and is skipped.
                    if (low < 3 || low * 10 < total * 3) continue;
                    var centre = cell.ToLatLng();
                    // The radius is the distance from the centre to the farthest boundary vertex,
                    // as given by GpsInterferenceGeo.DistanceNm, rounded up, plus one. A farthest
                    // vertex at 4.2 gives 6.
                    var radius = Math.Ceiling(cell.GetCellBoundaryVertices().Max(v => GpsInterferenceGeo.DistanceNm(centre.Latitude, centre.Longitude, v.Latitude, v.Longitude))) + 1;
                    // Each zone covers the whole UTC day, from midnight to one tick before the
                    // next midnight, and stores the lower-cased cell id with both counts.
                    zones.Add(new GpsInterferenceZone("Stanford daily heatmap", "Jamming_" + id,
                        null, GpsInterferenceKind.Jamming, centre.LatitudeDegrees, centre.LongitudeDegrees,
                        new DateTimeOffset(day.Date, TimeSpan.Zero),
                        new DateTimeOffset(day.Date.AddDays(1).AddTicks(-1), TimeSpan.Zero),
                        null, null, null, radius, (int)low, id.ToLowerInvariant(), (int)total));
                }
                return zones;
            }
        }
    }
}
