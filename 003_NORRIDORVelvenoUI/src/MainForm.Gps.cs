using System;
using System.Globalization;
using System.IO;
using NORRIDOR.Velveno.Core.Classes;
using Syvalia.GroundServices;

namespace NORRIDOR.Velveno.UI
{
    // GPS interference zones sent into NORRIDOR.
    public partial class MainForm
    {
        private readonly GpsInterferenceSettings gpsInterferenceSettings = new GpsInterferenceSettings();
        private GpsInterferenceMonitor gpsInterferenceMonitor;
        private string gpsInterferenceLastSent = "";

        private void GpsInterferenceEnabledToggle_CheckedChanged(object sender, EventArgs e)
        {
            if (gpsInterferenceMonitor == null)
            {
                gpsInterferenceMonitor = new GpsInterferenceMonitor(gpsInterferenceSettings);
                gpsInterferenceMonitor.Qs572Ready += (s, a) => SendQs572(a.Payload);
                // Status comes from timer and NORRIDOR threads; the controls are set on the UI thread.
                gpsInterferenceMonitor.StatusChanged += (s, a) => OnGpsUi(() => ShowGpsStatus(a.Status));
                GpsInterferenceIgnoreTimesToggle.CheckedChanged += (s, a) => gpsInterferenceSettings.IgnoreStanfordEventTimes = GpsInterferenceIgnoreTimesToggle.Checked;
            }
            gpsInterferenceSettings.IgnoreStanfordEventTimes = GpsInterferenceIgnoreTimesToggle.Checked;
            if (GpsInterferenceEnabledToggle.Checked) gpsInterferenceMonitor.Start();
            else StopGpsMonitor();
        }

        // Every NORRIDOR line is handed here; the aircraft position is "Qs121=lat;lon" in degrees.
        private void ObserveGpsPosition(string variable, string value)
        {
            double lat, lon;
            if (variable == "Qs121" && gpsInterferenceMonitor != null && NearestAirportClient.Position(value, out lat, out lon))
                gpsInterferenceMonitor.Evaluate(lat, lon);
        }

        private void StopGpsMonitor()
        {
            gpsInterferenceMonitor?.Stop();
        }

        private void SendQs572(string payload)
        {
            var line = "Qs572=" + payload;
            try
            {
                NORRIDORSocket.SendMessage(line + "\n");
                gpsInterferenceLastSent = "Sent " + line;
            }
            catch (IOException ex)
            {
                gpsInterferenceLastSent = "Not sent " + line + ": " + ex.Message;
                UiDiagnosticsLog.Write("GPS interference", ex);
            }
        }

        private void ShowGpsStatus(string status)
        {
            GpsInterferenceStatusTile.Text = status;
            var zone = gpsInterferenceMonitor.ActiveZone;
            GpsInterferenceDetailBox.Text = status
                + (zone == null ? "" : Environment.NewLine + string.Format(CultureInfo.InvariantCulture,
                    "Zone {0} ({1}): {2} at {3:0.0000}, {4:0.0000}, radius {5:0} NM, {6} flights affected, event {7:yyyy-MM-dd HH:mm} to {8:yyyy-MM-dd HH:mm} UTC",
                    zone.Name, zone.Source, zone.Kind, zone.LatitudeDeg, zone.LongitudeDeg, gpsInterferenceMonitor.RadiusNm(zone),
                    zone.AffectedFlights, zone.StartUtc?.UtcDateTime, zone.EndUtc?.UtcDateTime))
                + (gpsInterferenceLastSent.Length == 0 ? "" : Environment.NewLine + gpsInterferenceLastSent);
        }

        private void OnGpsUi(Action show)
        {
            if (!InvokeRequired) show();
            // A window closed meanwhile drops the update.
            else try { BeginInvoke(show); } catch (InvalidOperationException) { }
        }
    }
}
