/*
 * Turns events.json files found below a data root into GpsInterferenceZone objects. The kind comes
 * from a jamming or spoofing folder in the path, and each spoofing event is joined by date and
 * event id to the positions StanfordGpsSpoofingDetailLoader averaged from
 * beforeAndDuringSpoofing.json. An event becomes a zone only when a spoofed position was found, so
 * jamming entries in events.json produce no zones here; LoadRecentEvents adds jamming zones from
 * StanfordJammingHeatmap instead. Events are also dropped for fewer than 5 affected flights,
 * missing coordinates, an undated folder or an end before the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NORRIDOR.Velveno.Core.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIDOR.Velveno.Core.Classes
{
    public static class StanfordGpsInterferenceEventLoader
    {
        /// <summary>
        /// Reads every events.json regardless of age and adds no heatmap zones.
        /// </summary>
        public static IReadOnlyList<GpsInterferenceZone> LoadAllEvents(string dataRoot)
        {
            if (!Directory.Exists(dataRoot)) return new List<GpsInterferenceZone>();
            var spoofingDetails = StanfordGpsSpoofingDetailLoader.LoadAll(dataRoot);

            var zones = new List<GpsInterferenceZone>();
            foreach (var path in Directory.EnumerateFiles(
                         dataRoot,
                         "events.json",
                         SearchOption.AllDirectories))
            {
                var kind = GetKindFromPath(path);
                if (!kind.HasValue) continue;
                zones.AddRange(LoadEventsFile(path, kind.Value, spoofingDetails));
            }
            return zones;
        }

        public static IReadOnlyList<GpsInterferenceZone> LoadRecentEvents(
            string dataRoot,
            int daysBack,
            DateTime utcNow)
        {
            if (!Directory.Exists(dataRoot)) return new List<GpsInterferenceZone>();
            var spoofingDetails = StanfordGpsSpoofingDetailLoader.LoadAll(dataRoot);

            var zones = new List<GpsInterferenceZone>();
            var today = utcNow.Date;

            foreach (var path in Directory.EnumerateFiles(
                         dataRoot,
                         "events.json",
                         SearchOption.AllDirectories))
            {
                DateTime date;
                // Files whose folders do not form a date, or whose date lies outside the daysBack
                // window ending today, are skipped before they are parsed.
                if (!StanfordGpsInterferenceCache.TryGetDateFromPath(path, out date))
                    continue;
                if (!StanfordGpsInterferenceCache.IsWithinWindow(date, daysBack, today))
                    continue;

                var kind = GetKindFromPath(path);
                if (!kind.HasValue) continue;

                zones.AddRange(LoadEventsFile(path, kind.Value, spoofingDetails));
            }

            zones.AddRange(StanfordJammingHeatmap.LoadRecent(dataRoot, daysBack, utcNow));
            return zones;
        }

        public static IReadOnlyList<GpsInterferenceZone> LoadEventsFile(
            string path,
            GpsInterferenceKind kind,
            IReadOnlyDictionary<string, GpsSpoofingDetail> spoofingDetails)
        {
            // NotConfident files yield no zones; any other file is parsed whole, and invalid JSON
            // throws out of this method.
            if (kind == GpsInterferenceKind.NotConfident) return new List<GpsInterferenceZone>();

            var root = JToken.Parse(File.ReadAllText(path, Encoding.UTF8));
            var zones = new List<GpsInterferenceZone>();
            ExtractEvents(root, path, kind, spoofingDetails, zones);
            return zones;
        }

        private static GpsInterferenceKind? GetKindFromPath(string path)
        {
            // The file name is one of the segments, and jamming is tested first, so a path that
            // holds both words counts as jamming.
            var parts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (parts.Any(p => p.Equals("jamming", StringComparison.OrdinalIgnoreCase)))
                return GpsInterferenceKind.Jamming;
            if (parts.Any(p => p.Equals("spoofing", StringComparison.OrdinalIgnoreCase)))
                return GpsInterferenceKind.Spoofing;
            return null;
        }

        private static void ExtractEvents(
            JToken token,
            string path,
            GpsInterferenceKind kind,
            IReadOnlyDictionary<string, GpsSpoofingDetail> spoofingDetails,
            List<GpsInterferenceZone> zones)
        {
            // A top-level array gives each item the fallback name event_1, event_2 and so on; the
            // counter advances even for items that TryAddEvent rejects.
            var array = token as JArray;
            if (array != null)
            {
                var index = 1;
                foreach (var item in array)
                {
                    TryAddEvent(item, path, "event_" + (index++), kind, spoofingDetails, zones);
                }
                return;
            }

            var obj = token as JObject;
            if (obj == null) return;

            // In an object, a property whose value has latitude and longitude is one event named
            // after the property; an array value yields name_1, name_2 and so on; other values are
            // ignored.
            foreach (var property in obj.Properties())
            {
                var value = property.Value;
                if (LooksLikeEvent(value))
                {
                    TryAddEvent(value, path, property.Name, kind, spoofingDetails, zones);
                }
                else if (value is JArray valueArray)
                {
                    var i = 1;
                    foreach (var item in valueArray)
                    {
                        TryAddEvent(item, path, property.Name + "_" + (i++), kind, spoofingDetails, zones);
                    }
                }
            }
        }

        private static bool LooksLikeEvent(JToken token)
        {
            return token is JObject
                && JsonHelpers.HasPropertyIgnoreCase(token, "latitude")
                && JsonHelpers.HasPropertyIgnoreCase(token, "longitude");
        }

        private static void TryAddEvent(
            JToken token,
            string path,
            string name,
            GpsInterferenceKind kind,
            IReadOnlyDictionary<string, GpsSpoofingDetail> spoofingDetails,
            List<GpsInterferenceZone> zones)
        {
            // numFltAffected must be a JSON integer from 5 to int.MaxValue; a float such as 5.0 or
            // a string is rejected, and the upper bound makes the later int cast lossless.
            var affectedCount = (token as JObject)?["numFltAffected"];
            if (affectedCount == null || affectedCount.Type != JTokenType.Integer) return;
            if ((long)affectedCount < 5 || (long)affectedCount > int.MaxValue) return;

            double lat;
            if (!JsonHelpers.TryGetDouble(token, "latitude", out lat)) return;
            double lon;
            if (!JsonHelpers.TryGetDouble(token, "longitude", out lon)) return;

            var start = JsonHelpers.TryGetDateTime(token, "startTime");
            var end = JsonHelpers.TryGetDateTime(token, "endTime");
            var eventId = JsonHelpers.TryGetString(token, "eventId");
            // The folder date is required even when both times are present, since it supplies the
            // defaults below.
            DateTime daySourceDate;
            if (!StanfordGpsInterferenceCache.TryGetDateFromPath(path, out daySourceDate))
                return;
            // Missing times default to the whole folder day in UTC, from midnight to the last tick
            // before the next midnight.
            if (!start.HasValue)
                start = new DateTimeOffset(daySourceDate, TimeSpan.Zero);
            if (!end.HasValue)
                end = new DateTimeOffset(daySourceDate.AddDays(1).AddTicks(-1), TimeSpan.Zero);
            if (end.HasValue && start.HasValue && end.Value < start.Value) return;

            var triggerLat = lat;
            var triggerLon = lon;
            double? spoofLat = null;
            double? spoofLon = null;
            double? spoofAltFt = null;
            double? derivedRadiusNm = null;

            // A matching detail replaces the events.json position with the averaged trigger
            // position and supplies the spoofed position, altitude and radius; without an eventId
            // no lookup happens.
            if (kind == GpsInterferenceKind.Spoofing && eventId != null)
            {
                var key = StanfordGpsSpoofingDetailLoader.BuildKeyFromPath(path, eventId);
                GpsSpoofingDetail detail;
                if (spoofingDetails.TryGetValue(key, out detail))
                {
                    triggerLat = detail.TriggerLatDeg;
                    triggerLon = detail.TriggerLonDeg;
                    spoofLat = detail.SpoofLatDeg;
                    spoofLon = detail.SpoofLonDeg;
                    spoofAltFt = detail.SpoofAltFt;
                    derivedRadiusNm = detail.DerivedRadiusNm;
                }
            }

            // Jamming events never set these values, so they always stop here, as do spoofing
            // events without a matching detail.
            if (!spoofLat.HasValue || !spoofLon.HasValue || !spoofAltFt.HasValue)
                return;

            // The id uses only the day folder's name, not the full date: kind Spoofing, day folder
            // 14 and eventId 7 give Spoofing_14_event_7. The fallback name is used when eventId is
            // missing.
            zones.Add(new GpsInterferenceZone(
                "Stanford RFI",
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}_{1}_event_{2}",
                    kind,
                    Path.GetFileName(Path.GetDirectoryName(path)),
                    eventId ?? name),
                eventId,
                kind,
                triggerLat,
                triggerLon,
                start,
                end,
                spoofLat,
                spoofLon,
                spoofAltFt,
                derivedRadiusNm,
                (int)affectedCount,
                null,
                0));
        }
    }
}
