using System;

namespace NORRIDOR.Velveno.UI
{
    // GPS interference zones sent into NORRIDOR.
    public partial class MainForm
    {
        private void GpsInterferenceEnabledToggle_CheckedChanged(object sender, EventArgs e)
        {
        }
    }
}
