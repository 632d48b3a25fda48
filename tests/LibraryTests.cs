/*
 * Contains unit tests for the alternates database and its tile, ACARS page merging and word
 * grouping, the interference event loader, the cache window and pruning, zone evidence and Qs572
 * encoding, loadsheet fuel rewriting, and update release selection. The alternates tests change
 * the process working directory, so they sit in a collection that runs alone and restore the
 * directory in finally. The cache tests build a throwaway folder tree under the temp directory and
 * run the loaders against it with a fixed clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using H3;
using H3.Model;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.Core.Classes;
using NORRIDOR.Velveno.Shared;
using NORRIDOR.Velveno.UI;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    // AlternateCalculator reads Resources\alternates.db from the working directory, which these
    // tests change, so they run alone (MONO_IOMAP=all maps the backslash, see tests.runsettings).
    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }

    [Collection("Working directory")]
    public class AlternatesTests
    {
        /// <summary>
        /// The test output folder, from the assembly's CodeBase URI turned into a local path; the
        /// shipped database is read from Resources below it.
        /// </summary>
        internal static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(AlternatesTests).Assembly.CodeBase).LocalPath);

        private static string AltnDBTileAfterLoad(string workingDirectory)
        {
            string old = Environment.CurrentDirectory;
            try
            {
                // LoadAlternates finds Resources relative to the working directory, so the
                // directory is switched for the call and restored in finally.
                Environment.CurrentDirectory = workingDirectory;
                using (var form = new MainForm())
                {
                    // The private method and field are reached through reflection.
                    typeof(MainForm).GetMethod("LoadAlternates", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                    return ((Control)typeof(MainForm).GetField("AltnDBTile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text;
                }
            }
            finally { Environment.CurrentDirectory = old; }
        }

        [Fact]
        public void AltnDB_tile_shows_how_many_destinations_the_shipped_database_holds()
        {
            // Each line is one destination, so the tile's count equals the line count. Requiring
            // at least five keeps an empty file from passing.
            int lines = File.ReadAllLines(Path.Combine(Bin, "Resources", "alternates.db")).Length;
            Assert.True(lines >= 5);
            Assert.Equal("AltnDB: " + lines + " destinations loaded", AltnDBTileAfterLoad(Bin));
        }

        [Fact]
        public void LoadData_splits_destination_and_alternates_and_the_tile_shows_failures()
        {
            string dir = LibraryTests.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "Resources"));
            // The destination comes before ';' and the alternates after it, separated by commas;
            // CRLF line endings are accepted.
            File.WriteAllText(Path.Combine(dir, "Resources", "alternates.db"), "EGLL;EGKK,EGSS\r\nEDDF;EDDK\r\n");
            string old = Environment.CurrentDirectory;
            var calc = new AlternateCalculator();
            // LoadData also reads relative to the current directory.
            try { Environment.CurrentDirectory = dir; Assert.True(calc.LoadData()); }
            finally { Environment.CurrentDirectory = old; }
            Assert.Equal(new[] { "EGLL", "EDDF" }, calc.AltnList.Select(a => a.DestAirport));
            Assert.Equal(new[] { "EGKK", "EGSS" }, calc.AltnList[0].Alternates);

            dir = LibraryTests.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "Resources"));
            // The second line has no ';', so reading its alternates part indexes past the split
            // and throws; the tile shows that message.
            File.WriteAllText(Path.Combine(dir, "Resources", "alternates.db"), "EGLL;EGKK\nEDDF\n");
            Assert.StartsWith("AltnDB not loaded: Index was outside", AltnDBTileAfterLoad(dir));
            // An empty folder with no database also shows the failure on the tile.
            Assert.StartsWith("AltnDB not loaded: ", AltnDBTileAfterLoad(LibraryTests.TempDir()));
        }
    }

    public class LibraryTests
    {
        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "velveno-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void Write(string root, string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static AcarsMessages Msg(string from, string state, string text) => new AcarsMessages { From = from, ReadState = state, MessageContent = text };

        [Fact]
        public void Paged_messages_merge_in_page_order_after_the_unpaged_ones()
        {
            // The input holds an unpaged message, a null entry, a message with null content, and
            // three OPS pages out of order. The page headers vary in case, spacing and line
            // endings.
            var messages = new List<AcarsMessages> { Msg("OPS", "OLD", "PG 2/2\nCONTINUED"), Msg("DISP", "OLD", "WX EDDF 1420Z"), null, Msg("OPS", "NEW", "pg 1 / 2\r\n\r\nFIRST PAGE"), Msg("X", "NEW", null), Msg("OPS", "OLD", "PG 3/3\rTHIRD\rPAGE") };
            AcarsHelper.MergePagedMessagesInPlace(messages);
            // The null entries are dropped and the unpaged message stays first. The pages merge in
            // page order into one message, with carriage returns turned into '\n' and the blank
            // line after a header removed.
            Assert.Equal(new[] { "WX EDDF 1420Z", "FIRST PAGE\nCONTINUED\nTHIRD\nPAGE" }, messages.Select(m => m.MessageContent));
            // The merged message carries the sender and read state of page 1.
            Assert.Equal(("OPS", "NEW"), (messages[1].From, messages[1].ReadState));
            // A null list is accepted.
            AcarsHelper.MergePagedMessagesInPlace(null);
        }

        [Fact]
        public void Word_groups_stay_under_the_limit_without_empty_groups()
        {
            // With a limit of 10, "AB CDE" has 6 characters, and adding " FGHIJ" would exceed the
            // limit.
            Assert.Equal(new[] { "AB CDE", "FGHIJ" }, AcarsMessageForm.GetWordGroups("AB CDE FGHIJ", 10));
            // A 12-character word stands alone rather than being split, "AB" plus " CDEFGHIJ"
            // would be 11, and runs of spaces and line breaks make no empty groups.
            Assert.Equal(new[] { "ABCDEFGHIJKL", "AB", "CDEFGHIJ" }, AcarsMessageForm.GetWordGroups("ABCDEFGHIJKL  AB\r\n\nCDEFGHIJ", 10));
        }

        // A cache at root/kind/yyyy/MM/dd: spoofing events with their details, a jamming event,
        // today's heatmap and an old spoofing day.
        private static readonly DateTime Now = new DateTime(2024, 5, 14, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The two placeholders are the pre-spoof latitude and the spoofed-into altitude; the
        /// doubled braces escape string.Format.
        /// </summary>
        private const string Sample = "{{\"beforeSpoofing\":{{\"lat\":{0},\"lon\":33.0,\"alt\":11000}},\"spoofedInto\":{{\"lat\":31.99,\"lon\":35.0,\"alt\":{1}}}}}";
        /// <summary>
        /// Returns the resolution-4 cell string for a point given in degrees.
        /// </summary>
        private static string Cell(double latDeg, double lonDeg) => H3Index.FromLatLng(new LatLng(latDeg * Math.PI / 180, lonDeg * Math.PI / 180), 4).ToString();
        private static string Heat(string cell, int low, int total, string day = "2024-05-14") => "{\"h3Index\":\"" + cell + "\",\"timestamp\":\"" + day + "T00:00:00Z\",\"granularity\":\"DAILY\",\"lowQualityCount\":" + low + ",\"totalAircraftCount\":" + total + "}";

        private static string Cache()
        {
            string root = TempDir();
            // Holds a non-object entry, event 7 with a start and end time, event 8 with 4 flights,
            // event 9 with numeric times where the start is after the end, and event 10 with no
            // detail.
            Write(root, "spoofing/2024/05/14/events.json", "{\"events\":[\"n/a\"," +
                "{\"eventId\":\"7\",\"latitude\":34.5,\"longitude\":33.0,\"numFltAffected\":12,\"startTime\":\"2024-05-14T06:00:00Z\",\"endTime\":\"2024-05-14T09:00:00Z\"}," +
                "{\"eventId\":\"8\",\"latitude\":34.5,\"longitude\":33.0,\"numFltAffected\":4}," +
                "{\"eventId\":\"9\",\"latitude\":34.5,\"longitude\":33.0,\"numFltAffected\":9,\"startTime\":1715680000,\"endTime\":1715670000}," +
                "{\"eventId\":\"10\",\"latitude\":34.5,\"longitude\":33.0,\"numFltAffected\":20}]}");
            // Event 7 has three samples, one at latitude 95. Events 8 and 9 have one each, keyed
            // without the event_ prefix.
            Write(root, "spoofing/2024/05/14/beforeAndDuringSpoofing.json", "{\"data\":{\"event_7\":[" + string.Format(Sample, 34.0, 1000) + "," + string.Format(Sample, 35.0, 1200) + "," + string.Format(Sample, 95.0, 0) +
                "],\"8\":" + string.Format(Sample, 34.5, 900) + ",\"9\":" + string.Format(Sample, 34.5, 900) + "}}");
            Write(root, "jamming/2024/05/14/events.json", "[{\"eventId\":\"3\",\"latitude\":54.0,\"longitude\":20.0,\"numFltAffected\":40}]");
            // Three heatmap cells with 3 of 10, 3 of 11 and 2 of 2 aircraft affected; only the
            // first becomes a zone.
            Write(root, "jamming/2024/05/14/heatmap.json", "{\"data\":[" + Heat(Cell(54.7, 20.5), 3, 10) + "," + Heat(Cell(59.4, 24.8), 3, 11) + "," + Heat(Cell(40.0, 30.0), 2, 2) + "]}");
            // This old day lies outside the 7-day window around Now.
            Write(root, "spoofing/2024/04/01/events.json", "{\"old\":{\"eventId\":\"1\",\"latitude\":34.5,\"longitude\":33.0,\"numFltAffected\":6}}");
            Write(root, "spoofing/2024/04/01/beforeAndDuringSpoofing.json", "{\"data\":{\"1\":" + string.Format(Sample, 34.5, 500) + "}}");
            return root;
        }

        [Fact]
        public void Stanford_cache_loads_recent_spoofing_and_heatmap_zones_and_prunes_old_days()
        {
            string root = Cache();
            var recent = StanfordGpsInterferenceEventLoader.LoadRecentEvents(root, 7, Now);
            // Of all the cached events, only spoofing event 7 and the 3-of-10 heatmap cell come
            // through.
            Assert.Equal(new[] { "Spoofing_14_event_7", "Jamming_" + Cell(54.7, 20.5) }, recent.Select(z => z.Name));
            var spoof = recent[0];
            Assert.Equal((34.5, 33.0, 31.99, 35.0, 12), (spoof.LatitudeDeg, spoof.LongitudeDeg, spoof.SpoofTargetLatDeg.Value, spoof.SpoofTargetLonDeg.Value, spoof.AffectedFlights));
            // 3281 ft matches the 1000 sample read as metres.
            Assert.Equal(3281, spoof.SpoofTargetAltFt.Value, 0);
            Assert.Equal(55, spoof.DerivedRadiusNm.Value, 0);
            Assert.Equal(new DateTimeOffset(2024, 5, 14, 6, 0, 0, TimeSpan.Zero), spoof.StartUtc);
            var jam = recent[1];
            Assert.Equal((GpsInterferenceKind.Jamming, 3, 10), (jam.Kind, jam.AffectedFlights, jam.TotalFlights));
            Assert.True(spoof.HasEvidence && jam.HasEvidence);
            // A heatmap zone contains a point in its cell even with a radius of 0.
            Assert.True(jam.Contains(54.7, 20.5, 0));

            var store = new GpsInterferenceZoneStore();
            store.Replace(recent);
            // Replace keeps the given list instance, and Snapshot returns that same instance.
            Assert.Same(recent, store.Snapshot());
            // A null list becomes an empty snapshot.
            store.Replace(null);
            Assert.Empty(store.Snapshot());

            // LoadAllEvents ignores the window, so the old event 1 is included.
            Assert.Equal(new[] { "1", "7" }, StanfordGpsInterferenceEventLoader.LoadAllEvents(root).Select(z => z.EventId).OrderBy(id => id));
            // Only the old spoofing day folder falls outside the window and is deleted.
            Assert.Equal(1, StanfordGpsInterferenceCache.PruneOldDays(root, 7, Now));
            Assert.False(Directory.Exists(Path.Combine(root, "spoofing", "2024", "04")));
            Assert.Single(StanfordGpsInterferenceEventLoader.LoadAllEvents(root));
        }

        [Fact]
        public void Cache_window_is_inclusive_and_an_old_cache_keeps_its_newest_days()
        {
            var tenth = new DateTime(2024, 5, 10);
            // A 7-day window ending on day 10 holds days 4 to 10: day 3 is too early and day 11 is
            // after the end.
            Assert.Equal(new[] { false, true, true, false }, new[] { 3, 4, 10, 11 }.Select(d => StanfordGpsInterferenceCache.IsWithinWindow(new DateTime(2024, 5, d), 7, tenth)));
            // A zero-day window excludes the day before.
            Assert.False(StanfordGpsInterferenceCache.IsWithinWindow(tenth.AddDays(-1), 0, tenth));
            // Month 13 in the path fails parsing.
            Assert.False(StanfordGpsInterferenceCache.TryGetDateFromPath("/c/spoofing/2024/13/01/events.json", out _));

            string root = Cache();
            var later = Now.AddDays(60);
            // With the clock 60 days past the cache, the window ends at the newest cached day, not
            // at the clock.
            Assert.Equal(Now.Date, StanfordGpsInterferenceCache.GetWindowEndDate(root, 7, later));
            // So pruning removes only the old day and keeps the newest one.
            Assert.Equal(1, StanfordGpsInterferenceCache.PruneOldDays(root, 7, later));
            Assert.True(File.Exists(Path.Combine(root, "jamming", "2024", "05", "14", "heatmap.json")));
            // LoadRecentEvents still returns nothing for that clock.
            Assert.Empty(StanfordGpsInterferenceEventLoader.LoadRecentEvents(root, 7, later));
            // A root that does not exist prunes nothing.
            Assert.Equal(0, StanfordGpsInterferenceCache.PruneOldDays(Path.Combine(root, "missing"), 7, later));
        }

        [Fact]
        public void Malformed_heatmaps_fail_whole_and_unknown_kinds_yield_nothing()
        {
            string root = TempDir();
            // The same cell appears twice, once upper-cased, and the file yields no zones at all.
            Write(root, "jamming/2024/05/14/heatmap.json", "{\"data\":[" + Heat(Cell(54.7, 20.5), 5, 10) + "," + Heat(Cell(54.7, 20.5).ToUpperInvariant(), 5, 10) + "]}");
            // Event files under an unknown kind folder yield nothing.
            Write(root, "other/2024/05/14/events.json", "{\"e\":{\"eventId\":\"1\",\"latitude\":1,\"longitude\":1,\"numFltAffected\":9}}");
            Assert.Empty(StanfordGpsInterferenceEventLoader.LoadRecentEvents(root, 7, Now));
            // A record dated to a day other than the parse date throws.
            Assert.Throws<FormatException>(() => StanfordJammingHeatmap.Parse("{\"data\":[" + Heat(Cell(54.7, 20.5), 5, 10, "2024-05-13") + "]}", Now));
            // An invalid cell string throws, and so does JSON without data.
            Assert.Throws<FormatException>(() => StanfordJammingHeatmap.Parse("{\"data\":[" + Heat("8f", 5, 10) + "]}", Now));
            Assert.Throws<FormatException>(() => StanfordJammingHeatmap.Parse("{}", Now));
            // A missing events file yields an empty list rather than an exception.
            Assert.Empty(StanfordGpsInterferenceEventLoader.LoadEventsFile(Path.Combine(root, "missing.json"), GpsInterferenceKind.NotConfident, null));
        }

        /// <summary>
        /// The centre is 34.5, 33.0 with radius 55. The spoof target latitude is set only when an
        /// altitude is given.
        /// </summary>
        private static GpsInterferenceZone Zone(GpsInterferenceKind kind, int affected, double? spoofAlt, string cell = null, int total = 0) =>
            new GpsInterferenceZone("test", "z", null, kind, 34.5, 33.0, null, null, spoofAlt.HasValue ? 31.99 : (double?)null, 35.0, spoofAlt, 55, affected, cell, total);

        [Fact]
        public void Evidence_membership_and_Qs572_follow_the_zone_kind()
        {
            // Spoofing counts with 5 affected flights but not 4. Confirmed with 9 flights and no
            // spoof data has no evidence. Jamming counts at 3 of 10 but not at 3 of 11.
            Assert.Equal(new[] { true, false, false, true, false },
                new[] { Zone(GpsInterferenceKind.Spoofing, 5, 3281), Zone(GpsInterferenceKind.Spoofing, 4, 3281), Zone(GpsInterferenceKind.Confirmed, 9, null),
                    Zone(GpsInterferenceKind.Jamming, 3, null, Cell(54.7, 20.5), 10), Zone(GpsInterferenceKind.Jamming, 3, null, Cell(54.7, 20.5), 11) }.Select(z => z.HasEvidence));
            // Jamming without a cell never counts, even with every flight affected.
            Assert.False(Zone(GpsInterferenceKind.Jamming, 9, null, null, 9).HasEvidence);

            var heat = Zone(GpsInterferenceKind.Jamming, 3, null, Cell(54.7, 20.5), 10);
            // A heatmap zone tests membership by cell, so a point in another cell is outside even
            // with a 1000 NM radius.
            Assert.False(heat.Contains(59.4, 24.8, 1000));
            var spoof = Zone(GpsInterferenceKind.Spoofing, 5, 3280.8);
            // 35.0 is 0.5° north of the centre, about 30.02 NM, so a 30.1 radius contains it and
            // 29.9 does not.
            Assert.True(spoof.Contains(35.0, 33.0, 30.1));
            Assert.False(spoof.Contains(35.0, 33.0, 29.9));

            // Strips the "Pt" prefix and the trailing ';', then parses the fields in the invariant
            // culture.
            double[] Fields(string qs) { Assert.StartsWith("Pt", qs); return qs.Substring(2).TrimEnd(';').Split(';').Select(f => double.Parse(f, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); }
            double rad = Math.PI / 180;
            var s = Fields(spoof.ToQs572(54.5));
            // The layout is centre latitude and longitude in radians, 55, 0, 55, target latitude
            // and longitude in radians, altitude 3281, and 0. An argument of 54.5 gives 55 in the
            // radius fields.
            Assert.Equal(new[] { 34.5 * rad, 33.0 * rad, 55, 0, 55, 31.99 * rad, 35.0 * rad, 3281, 0 }.Select(v => Math.Round(v, 12)), s.Select(v => Math.Round(v, 12)));
            var j = Fields(Zone(GpsInterferenceKind.Jamming, 3, null).ToQs572(-4));
            // A -4 argument leaves fields 2 to 4 at 0. Field 5 holds the centre latitude when no
            // target latitude is set, and fields 7 and 8 are 0.
            Assert.Equal(new[] { 0, 0, 0, 34.5 * rad, 0, 0 }.Select(v => Math.Round(v, 12)), new[] { j[2], j[3], j[4], j[5], j[7], j[8] }.Select(v => Math.Round(v, 12)));
        }

        private const string Prelim = "LOADSHEET PRELIMINARY\nEDDF-EGLL DLH900/14 D-AIZA\nTOF 17500\nTOW 167500\nLAW 152500 MAX 182000\nUNDLD 29500\nFUEL IN TANKS 18000\nSEATROW TRIM\nPAX 12/150\n";
        private const string Final = "LOADSHEET FINAL 0915\nALL WEIGHTS IN KILOS\nTAXI WGT 168000 MAX 174200\nTAKE OFF FUEL 17500\nTAKE OFF WEIGHT EST 167500\nLANDING WEIGHT EST 152500\nFUEL IN TANKS 18000\n";

        [Fact]
        public void Loadsheet_texts_are_rewritten_for_the_final_fuel()
        {
            // Resolve takes the first value given, 21000. Takeoff fuel is 21000 − 500 = 20500,
            // ramp is 150000 + 21000 = 171000, takeoff weight is 171000 − 500 = 170500, and
            // landing weight is 170500 − 15000 = 155500.
            var fuel = LoadsheetFuel.Calculate(LoadsheetFuel.Resolve(21000m, 19000m, 18000m), 150000m, 500m, 15000m);
            Assert.Equal((20500m, 171000m, 170500m, 155500m), (fuel.TakeoffFuelKg, fuel.RampWeightKg, fuel.TakeoffWeightKg, fuel.LandingWeightKg));
            string prelim = fuel.Preliminary(Prelim);
            // TOF, TOW and LAW are rewritten with their MAX values kept. UNDLD drops by the 3000
            // rise in TOW to 26500, and FUEL IN TANKS moves to the end with 21000.
            Assert.Equal("LOADSHEET PRELIMINARY\nEDDF-EGLL DLH900/14 D-AIZA\nTOF 20500\nTOW 170500\nLAW 155500 MAX 182000\nUNDLD 26500\nSEATROW TRIM\nPAX 12/150\nFUEL IN TANKS 21000\n", prelim);
            // Taxi fuel and taxi weight go in after SEATROW TRIM, with MAX taken from the final
            // sheet; applying it twice gives the same text.
            Assert.Equal(prelim.Replace("SEATROW TRIM\n", "SEATROW TRIM\nSI TAXI FUEL 500\nTAXI WGT 171000 MAX 174200\n"), fuel.PreliminaryWithTaxiDetails(fuel.PreliminaryWithTaxiDetails(Prelim, Final), Final));
            // Every weight line of the final sheet is rewritten, and the header lines are kept.
            Assert.Equal("LOADSHEET FINAL 0915\nALL WEIGHTS IN KILOS\nTAXI WGT 171000 MAX 174200\nTAKE OFF FUEL 20500\nTAKE OFF WEIGHT EST 170500\nLANDING WEIGHT EST 155500\nFUEL IN TANKS 21000\n", fuel.Detailed(Final));
            // FWT becomes 21000, TOW 170500, and OWT rises by 21000 − 18000 to 46000.
            Assert.Equal("- FWT/021000\n- TOW/170500\n- OWT/046000\n", fuel.Azf("- FWT/018000\n- TOW/167500\n- OWT/043000\n", 18000m));
        }

        [Fact]
        public void Loadsheet_units_precedence_and_limits()
        {
            // Resolve uses the first non-null value in argument order.
            Assert.Equal(new[] { 19000m, 18000m }, new[] { LoadsheetFuel.Resolve(null, 19000m, 18000m), LoadsheetFuel.Resolve(null, null, 18000m) });
            Assert.True(LoadsheetFuel.UsesPounds(Final.Replace("KILOS", "POUNDS")) && !LoadsheetFuel.UsesPounds(null));
            // 2204.62 lb converts to 1000 kg; with false, the value is returned as is.
            Assert.Equal(1000m, Math.Round(LoadsheetFuel.ToKg(2204.6226218487757m, true), 6));
            Assert.Equal(2204m, LoadsheetFuel.ToKg(2204m, false));
            var fuel = LoadsheetFuel.Calculate(1000m, 40000m, 0m, 0m);
            // The taxi weight is 40000 + 1000 = 41000, and a MAX of 0 on the final sheet is left
            // off the line.
            Assert.Equal("SEATROW TRIM\nSI TAXI FUEL 0\nTAXI WGT 41000\nFUEL IN TANKS 1000\n", fuel.PreliminaryWithTaxiDetails("SEATROW TRIM\n", "TAXI WGT 41000 MAX 0"));
            // Each of these inputs throws InvalidOperationException: fuel 400 with taxi 500, fuel
            // 200001, a zero second argument, and parsing an empty text.
            foreach (var bad in new Action[] { () => LoadsheetFuel.Calculate(400m, 150000m, 500m, 0m), () => LoadsheetFuel.Calculate(200001m, 150000m, 0m, 0m), () => LoadsheetFuel.Calculate(1000m, 0m, 0m, 0m), () => LoadsheetFuel.Parse("") })
                Assert.Throws<InvalidOperationException>(bad);
        }

        [Fact]
        public void Update_validation_needs_the_protocol_and_selection_a_sound_published_release()
        {
            string dir = TempDir();
            File.Copy(Path.Combine(AlternatesTests.Bin, VelvenoUpdateService.Executable), Path.Combine(dir, VelvenoUpdateService.Executable));
            File.WriteAllText(Path.Combine(dir, "velveno-update-protocol.json"), "{\"schemaVersion\":1,\"helper\":\"NORRIDOR.Velveno.UI.exe\",\"startupAcknowledgement\":false}");
            // Validate rejects this protocol file even against the executable's own file version.
            Assert.Throws<InvalidDataException>(() => VelvenoUpdateService.Validate(dir, System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(dir, VelvenoUpdateService.Executable)).FileVersion));

            string Releases(string hash) => "[{\"appKey\":\"velveno\",\"releases\":[" +
                "{\"id\":3,\"version\":\"1.2.0\",\"status\":\"Draft\",\"packages\":[]}," +
                "{\"id\":2,\"version\":\"1.1.0\",\"status\":\"Published\",\"packages\":[{\"id\":20,\"packageSize\":1000,\"sha256\":\"" + hash + "\"}]}," +
                "{\"id\":1,\"version\":\"1.0.0\",\"status\":\"Published\",\"packages\":[]}]}]";
            // Select skips the Draft release and release 1, which has no packages, and picks
            // release 2 with package 20.
            var release = VelvenoUpdateService.Select(Releases(new string('a', 64)));
            Assert.Equal((2L, 20L, "1.1.0"), (release.Id, release.PackageId, release.Version));
            // A hash that is not 64 characters long is rejected.
            Assert.Throws<InvalidDataException>(() => VelvenoUpdateService.Select(Releases("abc")));
            // With every release a Draft, nothing can be selected and Select throws.
            Assert.Throws<InvalidDataException>(() => VelvenoUpdateService.Select(Releases(new string('a', 64)).Replace("Published", "Draft")));
        }
    }
}
