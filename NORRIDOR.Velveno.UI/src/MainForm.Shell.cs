/*
 * Covers the form's lifetime: construction, load-time setup of the version label, settings,
 * alternates database and the two links, and teardown on closing. Load reads the settings before
 * it starts the NORRIDOR link and the portal. Closing stops the GPS monitor first, then the
 * portal, then the NORRIDOR link.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    public partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        public MainForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose and only if it was
            // created.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Uses the file version of the running assembly file, not its assembly version.
            lblVersion.Text = "v" + FileVersionInfo.GetVersionInfo(typeof(MainForm).Assembly.Location).FileVersion;
            if (MinimiseonStartupCheckbox.Checked) WindowState = FormWindowState.Minimized;
            ReadXML();
            LoadAlternates();
            StartNorridorLink();
            StartPortal();
        }

        /// <summary>
        /// Created with the form; its data is read only by LoadAlternates.
        /// </summary>
        private readonly AlternateCalculator AltnCalc = new AlternateCalculator();

        // The AltnDB tile shows how many destinations Resources\alternates.db holds, or why it failed.
        private void LoadAlternates()
        {
            // Any failure turns the tile red with the exception message and writes the full
            // exception to the diagnostics log, and form load carries on. For example, a database
            // line with no ';' shows "Index was outside…".
            try
            {
                AltnCalc.LoadData();
                AltnDBTile.Text = "AltnDB: " + AltnCalc.AltnList.Count + " destinations loaded";
                AltnDBTile.Style = MetroFramework.MetroColorStyle.Green;
            }
            catch (Exception ex)
            {
                AltnDBTile.Text = "AltnDB not loaded: " + ex.Message;
                AltnDBTile.Style = MetroFramework.MetroColorStyle.Red;
                UiDiagnosticsLog.Write("Alternates database", ex);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping the monitor emits a clear line, so it runs while the NORRIDOR link is still
            // up and that line can still be sent.
            StopGpsMonitor();
            StopPortal();
            StopNorridorLink();
        }

        // X closes the window.
        private void CloseButton_Click(object sender, EventArgs e) => Close();

        // _ minimises it.
        private void MinimiseButton_Click(object sender, EventArgs e) => WindowState = FormWindowState.Minimized;

        private void RouteBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder currently typed; cancelling leaves the box unchanged.
            RouteFolderBrowserDialog.SelectedPath = NORRIDORRouteFolderBox.Text;
            if (RouteFolderBrowserDialog.ShowDialog(this) == DialogResult.OK) NORRIDORRouteFolderBox.Text = RouteFolderBrowserDialog.SelectedPath;
        }
    }
}
