using System;

namespace NORRIDOR.Velveno.UI
{
    // GPS interference zones sent into NORRIDOR.
    public partial class MainForm
    {
        private void GpsInterferenceEnabledToggle_CheckedChanged(object sender, EventArgs e)
        {
        }

        // Every NORRIDOR line is handed here; the aircraft position is "Qs121=lat;lon" in degrees.
        private void ObserveGpsPosition(string variable, string value)
        {
        }

        private void StopGpsMonitor()
        {
        }
    }
}
