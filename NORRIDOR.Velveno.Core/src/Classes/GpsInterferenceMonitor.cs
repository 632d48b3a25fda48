using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace NORRIDOR.Velveno.Core.Classes
{
    /// <summary>
    /// Joins the Stanford cache and NORRIDOR's position: while started it (re)loads the zones of
    /// the StanfordData folder every StanfordRefreshInterval and judges each position against the
    /// zones with evidence. Events come from the caller's thread or the refresh timer's thread.
    /// </summary>
    public sealed class GpsInterferenceMonitor
    {
        /// <summary>
        /// The all-zero payload: what ToQs572 writes for a zone at 0,0 with radius 0, i.e. no
        /// interference area, which ends the interference in NORRIDOR.
        /// </summary>
        public const string ClearQs572 = "Pt0;0;0;0;0;0;0;0;0;";
        private const string Prefix = "GPS Interference: ";

        private readonly GpsInterferenceSettings settings;
        private readonly Func<DateTime> utcNow;
        private readonly object sync = new object();
        internal readonly GpsInterferenceZoneStore Store = new GpsInterferenceZoneStore();
        private Timer timer;
        private bool loaded;
        private string status = Prefix + "disabled";

        public event EventHandler<GpsInterferenceStatusEventArgs> StatusChanged;
        public event EventHandler<GpsInterferenceQs572EventArgs> Qs572Ready;

        /// <summary>The zone whose payload NORRIDOR has now, null when none.</summary>
        public GpsInterferenceZone ActiveZone { get; private set; }

        public GpsInterferenceMonitor(GpsInterferenceSettings settings, Func<DateTime> clock = null)
        {
            this.settings = settings;
            utcNow = clock ?? (() => DateTime.UtcNow);
        }

        public void Start()
        {
            lock (sync)
            {
                if (timer != null) return;
                settings.Enabled = true;
                loaded = false;
                Report(GpsInterferenceEvaluationResult.None(Prefix + "refreshing Stanford cache"));
                // The first load runs on the timer's thread at once; each load arms the next one. The
                // timer is its own callback state.
                timer = new Timer(Refresh);
                timer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>Clears a zone still in NORRIDOR, then reports disabled.</summary>
        public void Stop()
        {
            lock (sync)
            {
                settings.Enabled = false;
                if (timer != null) timer.Dispose();
                timer = null;
                loaded = false;
                Store.Replace(null);
                var cleared = ActiveZone != null;
                ActiveZone = null;
                Report(cleared
                    ? GpsInterferenceEvaluationResult.Send(ClearQs572, Prefix + "disabled")
                    : GpsInterferenceEvaluationResult.None(Prefix + "disabled"));
            }
        }

        /// <summary>Zone's own radius, else the settings' default for its kind.</summary>
        public double RadiusNm(GpsInterferenceZone zone)
        {
            return zone.DerivedRadiusNm ?? (zone.Kind == GpsInterferenceKind.Jamming
                ? settings.DefaultJammingRadiusNm : settings.DefaultSpoofingRadiusNm);
        }

        /// <summary>
        /// Judges a position in degrees. Entering a zone sends its payload, leaving it sends
        /// ClearQs572, staying sends nothing.
        /// </summary>
        public GpsInterferenceEvaluationResult Evaluate(double lat, double lon)
        {
            lock (sync)
            {
                if (!settings.Enabled) return GpsInterferenceEvaluationResult.None(Prefix + "disabled");
                // Until the first load is done the refresh status stands.
                if (!loaded) return GpsInterferenceEvaluationResult.None(status);

                var now = new DateTimeOffset(utcNow(), TimeSpan.Zero);
                var zones = Store.Snapshot();
                var qualifying = zones.Where(z => z.HasEvidence && (settings.IgnoreStanfordEventTimes
                    || ((!z.StartUtc.HasValue || z.StartUtc.Value <= now) && (!z.EndUtc.HasValue || now <= z.EndUtc.Value)))).ToList();
                var containing = qualifying.Where(z => z.Contains(lat, lon, RadiusNm(z))).OrderBy(z => DistanceNm(z, lat, lon)).ToList();
                // The zone in use is kept while the position stays in it, even if another is nearer.
                var inside = containing.FirstOrDefault(z => ActiveZone != null && z.Name == ActiveZone.Name) ?? containing.FirstOrDefault();

                if (inside != null)
                {
                    var staying = ActiveZone != null && ActiveZone.Name == inside.Name;
                    ActiveZone = inside;
                    return Report(staying
                        ? GpsInterferenceEvaluationResult.None(Prefix + "active " + KindText(inside) + " zone " + inside.Name)
                        : GpsInterferenceEvaluationResult.Send(inside.ToQs572(RadiusNm(inside)), string.Format(CultureInfo.InvariantCulture,
                            "{0}entered {1} zone {2} ({3:0} NM)", Prefix, KindText(inside), inside.Name, RadiusNm(inside))));
                }

                if (ActiveZone != null)
                {
                    var left = ActiveZone;
                    ActiveZone = null;
                    return Report(GpsInterferenceEvaluationResult.Send(ClearQs572, Prefix + "exited " + KindText(left) + " zone " + left.Name));
                }

                if (zones.Count == 0)
                    return Report(GpsInterferenceEvaluationResult.None(Prefix + "no cached Stanford data in " + settings.ResolveStanfordDataRoot()));
                if (qualifying.Count == 0)
                    return Report(GpsInterferenceEvaluationResult.None(Prefix + "no qualifying evidence in " + zones.Count + " cached zones"));

                var nearest = qualifying.OrderBy(z => DistanceNm(z, lat, lon)).First();
                return Report(GpsInterferenceEvaluationResult.None(string.Format(CultureInfo.InvariantCulture,
                    "{0}outside {1} zones, nearest {2} {3:0} NM", Prefix, qualifying.Count, nearest.Name, DistanceNm(nearest, lat, lon))));
            }
        }

        private void Refresh(object state)
        {
            var root = settings.ResolveStanfordDataRoot();
            var now = utcNow();
            var reports = new List<string>();
            IReadOnlyList<GpsInterferenceZone> zones = null;
            // Any failure is reported: an exception on a timer thread would end the program.
            try
            {
                var pruned = StanfordGpsInterferenceCache.PruneOldDays(root, settings.StanfordDaysBack, now);
                if (pruned > 0) reports.Add("pruned " + pruned + " old Stanford day folders");
            }
            catch (Exception ex) { reports.Add("Stanford cache prune failed: " + ex.Message); }
            try
            {
                // The window is the one the prune keeps, so an older cache is still read.
                zones = StanfordGpsInterferenceEventLoader.LoadRecentEvents(root, settings.StanfordDaysBack,
                    StanfordGpsInterferenceCache.GetWindowEndDate(root, settings.StanfordDaysBack, now));
                reports.Add(zones.Count == 0
                    ? "no cached Stanford data in " + root
                    : "loaded " + zones.Count + " Stanford zones (" + zones.Count(z => z.HasEvidence) + " with evidence)");
            }
            catch (Exception ex) { reports.Add("Stanford cache load failed: " + ex.Message); }

            lock (sync)
            {
                // A timer stopped (or replaced) meanwhile must not bring its zones back.
                if (timer == null || !ReferenceEquals(timer, state)) return;
                if (zones != null)
                {
                    Store.Replace(zones);
                    loaded = true;
                }
                foreach (var report in reports) Report(GpsInterferenceEvaluationResult.None(Prefix + report));
                timer.Change(settings.StanfordRefreshInterval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>Raises the payload first, then the status when its text changed.</summary>
        private GpsInterferenceEvaluationResult Report(GpsInterferenceEvaluationResult result)
        {
            if (result.HasPayload) Qs572Ready?.Invoke(this, new GpsInterferenceQs572EventArgs(result.Qs572Payload));
            if (result.Status != status)
            {
                status = result.Status;
                StatusChanged?.Invoke(this, new GpsInterferenceStatusEventArgs(status));
            }
            return result;
        }

        private static string KindText(GpsInterferenceZone zone)
        {
            // Mirrors HasEvidence: every kind other than Jamming counts as spoofing.
            return zone.Kind == GpsInterferenceKind.Jamming ? "jamming" : "spoofing";
        }

        private static double DistanceNm(GpsInterferenceZone zone, double lat, double lon)
        {
            return GpsInterferenceGeo.DistanceNm(lat * Math.PI / 180.0, lon * Math.PI / 180.0,
                zone.LatitudeDeg * Math.PI / 180.0, zone.LongitudeDeg * Math.PI / 180.0);
        }
    }
}
