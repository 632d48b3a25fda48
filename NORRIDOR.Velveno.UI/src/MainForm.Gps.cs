/*
 * Connects the form to a GpsInterferenceMonitor. The enable toggle creates the monitor once and
 * then starts or stops it. Each Qs121 position line is parsed and passed to Evaluate, and the
 * Qs572 payloads the monitor raises go back out over NORRIDORSocket. StatusChanged events are
 * moved onto the UI thread, where the status tile and detail box are rebuilt from the monitor's
 * ActiveZone and the last send result. gpsInterferenceSettings is shared with the monitor, so the
 * ignore-times checkbox takes effect on the next evaluation without a restart.
 */
using System;
using System.Globalization;
using NORRIDOR.Velveno.Core.Classes;
using Syvalia.GroundServices;

namespace NORRIDOR.Velveno.UI
{
    // GPS interference zones sent into NORRIDOR.
    public partial class MainForm
    {
        /// <summary>
        /// The monitor gets this same instance, so writes here change its next evaluation.
        /// </summary>
        private readonly GpsInterferenceSettings gpsInterferenceSettings = new GpsInterferenceSettings();
        /// <summary>
        /// Stays null until the enable toggle first changes; ObserveGpsPosition and StopGpsMonitor
        /// do nothing while it is null.
        /// </summary>
        private GpsInterferenceMonitor gpsInterferenceMonitor;
        /// <summary>
        /// Text of the latest Qs572 attempt, sent or not. While it is empty, the detail box adds no
        /// send line.
        /// </summary>
        private string gpsInterferenceLastSent = "";

        private void GpsInterferenceEnabledToggle_CheckedChanged(object sender, EventArgs e)
        {
            // The monitor and its handlers are wired on the first toggle only, so later toggles
            // reuse them and no handler is attached twice.
            if (gpsInterferenceMonitor == null)
            {
                gpsInterferenceMonitor = new GpsInterferenceMonitor(gpsInterferenceSettings);
                gpsInterferenceMonitor.Qs572Ready += (s, a) => SendQs572(a.Payload);
                // Status comes from timer and NORRIDOR threads; the controls are set on the UI thread.
                gpsInterferenceMonitor.StatusChanged += (s, a) => OnUiThread(() => ShowGpsStatus(a.Status));
                GpsInterferenceIgnoreTimesToggle.CheckedChanged += (s, a) => gpsInterferenceSettings.IgnoreStanfordEventTimes = GpsInterferenceIgnoreTimesToggle.Checked;
            }
            // Copied on every toggle as well, because the checkbox may have changed before its
            // handler existed.
            gpsInterferenceSettings.IgnoreStanfordEventTimes = GpsInterferenceIgnoreTimesToggle.Checked;
            if (GpsInterferenceEnabledToggle.Checked) gpsInterferenceMonitor.Start();
            else StopGpsMonitor();
        }

        // Every NORRIDOR line is handed here; the aircraft position is "Qs121=lat;lon" in degrees.
        private void ObserveGpsPosition(string variable, string value)
        {
            double lat, lon;
            // Ignores lines for other variables, lines that arrive before the monitor exists, and
            // values that NearestAirportClient.Position cannot parse.
            if (variable == "Qs121" && gpsInterferenceMonitor != null && NearestAirportClient.Position(value, out lat, out lon))
                gpsInterferenceMonitor.Evaluate(lat, lon);
        }

        private void StopGpsMonitor()
        {
            gpsInterferenceMonitor?.Stop();
        }

        // NorridorSocket drops a line while the link is down, so that line is recorded as not sent.
        private void SendQs572(string payload)
        {
            var line = "Qs572=" + payload;
            // Either way the outcome is recorded, so an unsent clear also shows in the detail box,
            // as the enable-toggle test checks after the link drops.
            if (!NORRIDORSocket.IsConnected) { gpsInterferenceLastSent = "Not sent " + line + ": NORRIDOR not connected"; return; }
            NORRIDORSocket.SendMessage(line + "\n");
            gpsInterferenceLastSent = "Sent " + line;
        }

        private void ShowGpsStatus(string status)
        {
            GpsInterferenceStatusTile.Text = status;
            // ActiveZone is read when the status is shown. When it is null, only the status and
            // send lines appear.
            var zone = gpsInterferenceMonitor.ActiveZone;
            // The invariant culture keeps '.' as the decimal point on any machine locale. A zone
            // with null start or end times prints those slots empty.
            GpsInterferenceDetailBox.Text = status
                + (zone == null ? "" : Environment.NewLine + string.Format(CultureInfo.InvariantCulture,
                    "Zone {0} ({1}): {2} at {3:0.0000}, {4:0.0000}, radius {5:0} NM, {6} flights affected, event {7:yyyy-MM-dd HH:mm} to {8:yyyy-MM-dd HH:mm} UTC",
                    zone.Name, zone.Source, zone.Kind, zone.LatitudeDeg, zone.LongitudeDeg, gpsInterferenceMonitor.RadiusNm(zone),
                    zone.AffectedFlights, zone.StartUtc?.UtcDateTime, zone.EndUtc?.UtcDateTime))
                + (gpsInterferenceLastSent.Length == 0 ? "" : Environment.NewLine + gpsInterferenceLastSent);
        }
    }
}
