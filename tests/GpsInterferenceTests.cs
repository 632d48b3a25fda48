/*
 * Tests the GPS interference path at two levels: a real MainForm linked to a fake NORRIDOR through
 * LinkedForm, and GpsInterferenceMonitor driven directly with a controllable clock. Each test
 * writes JSON into the cache folder that GpsInterferenceSettings resolves and starts a monitor. It
 * waits for the first load status, then feeds positions and checks the status text, the mapped
 * remote status and the Qs572 payload. The constructor and Dispose delete that folder and Dispose
 * stops every monitor, so no cached data or running timer passes between tests. Tests in the
 * MainForm collection run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using H3;
using H3.Model;
using NORRIDOR.Velveno.Core.Classes;
using NORRIDOR.Velveno.UI;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    [Collection("MainForm")]
    public class GpsInterferenceTests : IDisposable
    {
        /// <summary>
        /// This is the real cache location, not a temporary copy, which is why it is deleted around
        /// every test.
        /// </summary>
        private static readonly string Root = new GpsInterferenceSettings().ResolveStanfordDataRoot();
        /// <summary>
        /// About 60.04 NM per degree of latitude. Tests use it to place a point a given number of
        /// NM north of a zone centre.
        /// </summary>
        private static readonly double NmPerDegree = 3440.065 * Math.PI / 180;
        /// <summary>
        /// Fake clock read by monitors built in Started. Tests move it to bring event times into or
        /// out of range.
        /// </summary>
        private DateTime now = new DateTime(2024, 5, 10, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The same instance is handed to the monitor, so a test flipping IgnoreStanfordEventTimes
        /// changes the next Evaluate.
        /// </summary>
        private readonly GpsInterferenceSettings settings = new GpsInterferenceSettings { IgnoreStanfordEventTimes = false };
        private readonly List<string> statuses = new List<string>();
        private readonly List<GpsInterferenceMonitor> monitors = new List<GpsInterferenceMonitor>();

        public GpsInterferenceTests() { if (Directory.Exists(Root)) Directory.Delete(Root, true); }

        public void Dispose()
        {
            foreach (var monitor in monitors) monitor.Stop();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        private static void Write(string path, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, path)));
            File.WriteAllText(Path.Combine(Root, path), json);
        }

        // A daily heatmap cell with 5 of 12 flights affected; returns the cell's centre.
        private static LatLng Heatmap(DateTime day)
        {
            // Resolution-5 cell at 50°N 8°E, with the angles given in radians. The cell centre is
            // returned because that is where the zone sits.
            var cell = H3Index.FromLatLng(new LatLng(50 * Math.PI / 180, 8 * Math.PI / 180), 5);
            // One DAILY record with 5 of 12 aircraft low quality, stamped with the folder's own
            // day; a timestamp on another day makes Parse throw.
            Write("jamming/" + day.ToString("yyyy/MM/dd") + "/heatmap.json", "{\"data\":[{\"h3Index\":\"" + cell + "\",\"timestamp\":\"" + day.ToString("yyyy-MM-dd")
                + "T00:00:00Z\",\"granularity\":\"DAILY\",\"lowQualityCount\":5,\"totalAircraftCount\":12}]}");
            return cell.ToLatLng();
        }

        private GpsInterferenceMonitor Started()
        {
            // The clock lambda reads the field on each call, so later changes to now reach this
            // monitor.
            var monitor = new GpsInterferenceMonitor(settings, () => now);
            var done = new ManualResetEventSlim();
            // The first load ends with either a "loaded" or a "no cached" status. Waiting for it
            // means Store is filled before the test evaluates.
            monitor.StatusChanged += (s, e) => { statuses.Add(e.Status); if (e.Status.Contains(": loaded") || e.Status.Contains(": no cached")) done.Set(); };
            monitors.Add(monitor);
            monitor.Start();
            // Waits up to 60 seconds for that first load.
            Assert.True(done.Wait(60000));
            return monitor;
        }

        /// <summary>
        /// Turns a result into the remote status text that the assertions compare, such as "Jamming
        /// active" or "Off".
        /// </summary>
        private static string Mapped(GpsInterferenceEvaluationResult result) => RemoteGpsStatusMapper.Map(result.Status, "?");

        [Fact]
        public void Enabled_toggle_sends_the_zone_the_aircraft_enters_and_clears_it_on_exit()
        {
            // The form's monitor has no injected clock, so the heatmap is dated to today's UTC
            // date.
            var centre = Heatmap(DateTime.UtcNow.Date);
            // The same zone is loaded separately to build the expected name and Qs572 line.
            var zone = StanfordJammingHeatmap.LoadRecent(Root, 3, DateTime.UtcNow).Single();
            using (var form = new LinkedForm().Open())
            {
                var toggle = form.Field<CheckBox>("GpsInterferenceEnabledToggle");
                // Waits until the tile shows the status, then asserts, so a timeout fails showing
                // the actual text.
                void Until(string status) { form.Until(() => form.Text("GpsInterferenceStatusTile").StartsWith(status)); Assert.StartsWith(status, form.Text("GpsInterferenceStatusTile")); }

                UiThread.Run(() => toggle.Checked = true);
                Until("GPS Interference: loaded 1 Stanford zones (1 with evidence)");
                // Formatted invariantly so the coordinates use '.' and parse as the form expects.
                form.Send(FormattableString.Invariant($"Qs121={centre.LatitudeDegrees};{centre.LongitudeDegrees}"));
                // Entering sends the zone with its derived radius.
                Assert.Equal("Qs572=" + zone.ToQs572(zone.DerivedRadiusNm.Value), form.Expect("Qs572="));
                Until("GPS Interference: entered jamming zone " + zone.Name);
                Assert.Contains("Zone " + zone.Name + " (Stanford daily heatmap): Jamming", form.Text("GpsInterferenceDetailBox"));
                form.Send("Qs121=10.5;-20.25");
                // A point far outside the zone sends the clear payload.
                Assert.Equal("Qs572=" + GpsInterferenceMonitor.ClearQs572, form.Expect("Qs572="));
                Until("GPS Interference: exited jamming zone");
                // Re-entered, the link lost: switching off clears the zone, but that line is not sent.
                form.Send(FormattableString.Invariant($"Qs121={centre.LatitudeDegrees};{centre.LongitudeDegrees}"));
                // Consumes the re-entry line before the link is dropped.
                form.Expect("Qs572=");
                form.Drop();
                form.Until(() => form.Text("NORRIDORStatusTile").StartsWith("Lost"));
                // Disabling emits a clear, which SendQs572 records as not sent while disconnected.
                UiThread.Run(() => toggle.Checked = false);
                Until("GPS Interference: disabled");
                Assert.EndsWith("Not sent Qs572=" + GpsInterferenceMonitor.ClearQs572 + ": NORRIDOR not connected", form.Text("GpsInterferenceDetailBox"));
            }
        }

        [Fact]
        public void Staying_inside_or_outside_sends_nothing_and_a_stopped_monitor_is_off()
        {
            var centre = Heatmap(now);
            Write("spoofing/2024/05/10/events.json", "[]");
            Write("spoofing/2024/04/01/events.json", "[]");
            var monitor = Started();
            // The older spoofing day lies outside the window around the test clock and is pruned
            // on start; the current day stays.
            Assert.Contains("GPS Interference: pruned 1 old Stanford day folders", statuses);
            Assert.False(Directory.Exists(Path.Combine(Root, "spoofing/2024/04")));
            // The empty events files add no zones, so the heatmap zone is the only one.
            var zone = monitor.Store.Snapshot().Single();

            // The first call at a place reports the change. The repeated call is the steady state,
            // which sends nothing.
            monitor.Evaluate(centre.LatitudeDegrees, centre.LongitudeDegrees);
            var staying = monitor.Evaluate(centre.LatitudeDegrees, centre.LongitudeDegrees);
            Assert.Equal((false, "Jamming active"), (staying.HasPayload, Mapped(staying)));
            Assert.StartsWith("GPS Interference: active jamming", staying.Status);
            monitor.Evaluate(40, 8);
            var outside = monitor.Evaluate(40, 8);
            Assert.Equal((false, "Monitoring — no interference"), (outside.HasPayload, Mapped(outside)));
            // Outside every zone, the status names the nearest one.
            Assert.Contains("nearest " + zone.Name, outside.Status);

            monitor.Stop();
            // After Stop, Evaluate still answers, and the answer maps to Off.
            var disabled = monitor.Evaluate(centre.LatitudeDegrees, centre.LongitudeDegrees);
            Assert.Equal((false, "Off"), (disabled.HasPayload, Mapped(disabled)));
        }

        [Fact]
        public void Event_times_count_unless_ignored_and_the_event_radius_bounds_the_zone()
        {
            // One sample at the trigger point: the detail loader's radius is its minimum, 40 NM.
            Write("spoofing/2024/05/10/events.json", "[{\"eventId\":\"7\",\"latitude\":54,\"longitude\":18,\"numFltAffected\":6,\"startTime\":\"2024-05-10T08:00:00Z\",\"endTime\":\"2024-05-10T10:00:00Z\"}]");
            Write("spoofing/2024/05/10/beforeAndDuringSpoofing.json", "{\"data\":{\"event_7\":[{\"beforeSpoofing\":{\"lat\":54,\"lon\":18,\"alt\":9000},\"spoofedInto\":{\"lat\":52,\"lon\":13,\"alt\":1000}}]}}");
            // The test clock sits outside the event's start and end times.
            var monitor = Started();

            // While times count, the event gives no evidence, so the monitor reports no
            // interference.
            Assert.Equal("Monitoring — no interference", Mapped(monitor.Evaluate(54, 18)));
            Assert.StartsWith("GPS Interference: no qualifying evidence", monitor.Evaluate(54, 18).Status);
            settings.IgnoreStanfordEventTimes = true;
            // 39 NM north of the centre is inside the 40 NM radius once times are ignored.
            var ignored = monitor.Evaluate(54 + 39 / NmPerDegree, 18);
            Assert.Equal("Spoofing active", Mapped(ignored));
            // The radius appears in the payload as 40;0;40.
            Assert.Contains(";40;0;40;", ignored.Qs572Payload);
            // 41 NM north is outside the zone, so leaving sends the clear payload.
            Assert.Equal(GpsInterferenceMonitor.ClearQs572, monitor.Evaluate(54 + 41 / NmPerDegree, 18).Qs572Payload);

            settings.IgnoreStanfordEventTimes = false;
            // Moving the clock inside the event's time range makes the event count again without
            // ignoring times.
            now = new DateTime(2024, 5, 10, 9, 0, 0, DateTimeKind.Utc);
            Assert.Equal("Spoofing active", Mapped(monitor.Evaluate(54, 18)));
        }

        [Fact]
        public void Only_zones_with_evidence_count_and_a_zone_without_radius_takes_the_default()
        {
            var monitor = Started();
            // With an empty cache and no zones at all, the result maps to Unavailable.
            Assert.Equal("Unavailable", Mapped(monitor.Evaluate(50, 8)));
            Assert.StartsWith("GPS Interference: no cached Stanford data", statuses.Last());

            // A jamming zone with radius 30 and 10 flights but no heatmap cell or totals, so it
            // has no evidence.
            var noEvidence = new GpsInterferenceZone("test", "jam", null, GpsInterferenceKind.Jamming, 50, 8, null, null, null, null, null, 30, 10);
            // A spoofing zone with a spoof target, 5 affected flights and a null radius.
            var spoofing = new GpsInterferenceZone("test", "spoof", "1", GpsInterferenceKind.Spoofing, 60, 20, null, null, 52, 13, 3000, null, 5);
            monitor.Store.Replace(new[] { noEvidence, spoofing });
            // The zone without evidence is skipped even with the aircraft on its centre, so the
            // nearest zone reported is the spoofing one.
            Assert.Contains("nearest spoof", monitor.Evaluate(50, 8).Status);
            // With no radius, the spoofing zone takes 80 NM: 79 NM north is inside.
            Assert.Contains(";80;0;80;", monitor.Evaluate(60 + 79 / NmPerDegree, 20).Qs572Payload);
            // 81 NM north is outside, so the clear payload is sent.
            Assert.Equal(GpsInterferenceMonitor.ClearQs572, monitor.Evaluate(60 + 81 / NmPerDegree, 20).Qs572Payload);

            monitor.Store.Replace(new[] { noEvidence });
            // A store holding only zones without evidence reports that none qualifies, with the
            // cached count.
            Assert.StartsWith("GPS Interference: no qualifying evidence in 1 cached zones", monitor.Evaluate(50, 8).Status);
        }
    }
}
