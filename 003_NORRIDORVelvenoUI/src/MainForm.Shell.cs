using System;
using System.Diagnostics;
using System.Windows.Forms;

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
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            lblVersion.Text = "v" + FileVersionInfo.GetVersionInfo(typeof(MainForm).Assembly.Location).FileVersion;
            if (MinimiseonStartupCheckbox.Checked) WindowState = FormWindowState.Minimized;
            ReadXML();
            LoadAlternates();
            StartNorridorLink();
            StartPortal();
        }

        private void LoadAlternates()
        {
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopGpsMonitor();
            StopPortal();
            StopNorridorLink();
        }

        // X closes the window.
        private void metroButton1_Click_1(object sender, EventArgs e) => Close();

        // _ minimises it.
        private void metroButton2_Click(object sender, EventArgs e) => WindowState = FormWindowState.Minimized;

        private void RouteBrowse_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = NORRIDORRouteFolderBox.Text;
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK) NORRIDORRouteFolderBox.Text = folderBrowserDialog1.SelectedPath;
        }
    }
}
