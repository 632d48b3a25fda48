using System.Windows.Forms;
using MetroFramework.Controls;

namespace NORRIDOR.Velveno.UI
{
    public partial class MainForm
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            ServerIP = new MetroTextBox();
            HoppieConnection = new MetroTile();
            this.MinimiseonStartupCheckbox = new MetroFramework.Controls.MetroToggle();
            this.metroLabel3 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.ServerPort = new MetroFramework.Controls.MetroTextBox();
            NORRIDORStatusTile = new MetroTile();
            this.metroLabel5 = new MetroFramework.Controls.MetroLabel();
            this.NORRIDORRouteFolderBox = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel11 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel9 = new MetroFramework.Controls.MetroLabel();
            this.ShortAirlineCodeBox = new MetroFramework.Controls.MetroTextBox();
            this.LongAirlineCodeBox = new MetroFramework.Controls.MetroTextBox();
            this.RouteFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.RouteBrowse = new MetroFramework.Controls.MetroButton();
            this.metroLabel16 = new MetroFramework.Controls.MetroLabel();
            this.AcarsLogonBox = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel20 = new MetroFramework.Controls.MetroLabel();
            this.CloudUserName = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel22 = new MetroFramework.Controls.MetroLabel();
            this.CloudToggle = new MetroFramework.Controls.MetroToggle();
            this.metroLabel17 = new MetroFramework.Controls.MetroLabel();
            this.CabinReadyLabel = new MetroFramework.Controls.MetroLink();
            this.lblVersion = new MetroFramework.Controls.MetroLabel();
            this.LoadSheetTimeRem = new MetroFramework.Controls.MetroLink();
            this.metroLabel6 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel7 = new MetroFramework.Controls.MetroLabel();
            this.MCalcProgress = new MetroFramework.Controls.MetroProgressBar();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.metroProgressSpinner1 = new MetroFramework.Controls.MetroProgressSpinner();
            this.CabinReady = new MetroFramework.Controls.MetroToggle();
            this.metroLabel8 = new MetroFramework.Controls.MetroLabel();
            this.DatabaseLoadedStatus = new MetroTile();
            this.AltnDBTile = new MetroTile();
            this.metroLabel4 = new MetroFramework.Controls.MetroLabel();
            this.NORRIDORSentSecond = new MetroFramework.Controls.MetroLabel();
            this.CrewUplinkTile = new MetroTile();
            this.RouteUplinkTile = new MetroTile();
            this.WindUplinkTile = new MetroTile();
            this.PlanUplinkTile = new MetroTile();
            this.CloseButton = new MetroFramework.Controls.MetroButton();
            this.MinimiseButton = new MetroFramework.Controls.MetroButton();
            this.TechLogSyncDebugBox = new MetroFramework.Controls.MetroTextBox();
            this.GpsInterferenceHeaderLabel = new MetroFramework.Controls.MetroLabel();
            this.GpsInterferenceEnabledLabel = new MetroFramework.Controls.MetroLabel();
            this.GpsInterferenceEnabledToggle = new MetroFramework.Controls.MetroToggle();
            this.GpsInterferenceIgnoreTimesLabel = new MetroFramework.Controls.MetroLabel();
            this.GpsInterferenceIgnoreTimesToggle = new MetroFramework.Controls.MetroToggle();
            this.GpsInterferenceStatusTile = new MetroTile();
            this.GpsInterferenceDetailBox = new MetroFramework.Controls.MetroTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            //
            // errorProvider1
            //
            this.errorProvider1.ContainerControl = this;
            //
            // ServerIP
            //
            ServerIP.Location = new System.Drawing.Point(164, 79);
            ServerIP.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            ServerIP.Name = "ServerIP";
            ServerIP.Size = new System.Drawing.Size(102, 25);
            ServerIP.Style = MetroFramework.MetroColorStyle.Default;
            ServerIP.TabIndex = 41;
            ServerIP.Text = "127.0.0.1";
            ServerIP.Theme = MetroFramework.MetroThemeStyle.Dark;
            ServerIP.UseStyleColors = true;
            //
            // MinimiseonStartupCheckbox
            //
            this.MinimiseonStartupCheckbox.AutoSize = true;
            this.MinimiseonStartupCheckbox.Checked = true;
            this.MinimiseonStartupCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MinimiseonStartupCheckbox.Location = new System.Drawing.Point(408, 158);
            this.MinimiseonStartupCheckbox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.MinimiseonStartupCheckbox.Name = "MinimiseonStartupCheckbox";
            this.MinimiseonStartupCheckbox.Size = new System.Drawing.Size(80, 20);
            this.MinimiseonStartupCheckbox.Style = MetroFramework.MetroColorStyle.White;
            this.MinimiseonStartupCheckbox.TabIndex = 38;
            this.MinimiseonStartupCheckbox.Text = "On";
            this.MinimiseonStartupCheckbox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.MinimiseonStartupCheckbox.UseVisualStyleBackColor = true;
            //
            // metroLabel3
            //
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.Location = new System.Drawing.Point(402, 126);
            this.metroLabel3.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(104, 20);
            this.metroLabel3.TabIndex = 39;
            this.metroLabel3.Text = "Start Minimised";
            this.metroLabel3.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // metroLabel1
            //
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.Location = new System.Drawing.Point(96, 80);
            this.metroLabel1.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(47, 20);
            this.metroLabel1.TabIndex = 35;
            this.metroLabel1.Text = "NORRIDOR IP";
            this.metroLabel1.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // metroLabel2
            //
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.Location = new System.Drawing.Point(284, 79);
            this.metroLabel2.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(61, 20);
            this.metroLabel2.TabIndex = 37;
            this.metroLabel2.Text = "NORRIDOR Port";
            this.metroLabel2.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // ServerPort
            //
            this.ServerPort.Location = new System.Drawing.Point(365, 80);
            this.ServerPort.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.ServerPort.Name = "ServerPort";
            this.ServerPort.Size = new System.Drawing.Size(100, 25);
            this.ServerPort.Style = MetroFramework.MetroColorStyle.Default;
            this.ServerPort.TabIndex = 43;
            this.ServerPort.Text = "10747";
            this.ServerPort.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.ServerPort.UseStyleColors = true;
            //
            // HoppieConnection
            //
            HoppieConnection.Location = new System.Drawing.Point(38, 338);
            HoppieConnection.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            HoppieConnection.Name = "HoppieConnection";
            HoppieConnection.Size = new System.Drawing.Size(254, 40);
            HoppieConnection.Style = MetroFramework.MetroColorStyle.White;
            HoppieConnection.TabIndex = 44;
            HoppieConnection.Text = "- - - - - - - ";
            HoppieConnection.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            HoppieConnection.Theme = MetroFramework.MetroThemeStyle.Dark;
            HoppieConnection.Click += HoppieConnection_Click;
            //
            // NORRIDORStatusTile
            //
            NORRIDORStatusTile.Location = new System.Drawing.Point(38, 282);
            NORRIDORStatusTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            NORRIDORStatusTile.Name = "NORRIDORStatusTile";
            NORRIDORStatusTile.Size = new System.Drawing.Size(254, 40);
            NORRIDORStatusTile.Style = MetroFramework.MetroColorStyle.White;
            NORRIDORStatusTile.TabIndex = 40;
            NORRIDORStatusTile.Text = "Idle — waiting to connect";
            NORRIDORStatusTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            NORRIDORStatusTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            NORRIDORStatusTile.TextChanged += NORRIDORStatusTile_TextChanged;
            //
            // DatabaseLoadedStatus
            //
            DatabaseLoadedStatus.Location = new System.Drawing.Point(305, 282);
            DatabaseLoadedStatus.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            DatabaseLoadedStatus.Name = "DatabaseLoadedStatus";
            DatabaseLoadedStatus.Size = new System.Drawing.Size(254, 40);
            DatabaseLoadedStatus.Style = MetroFramework.MetroColorStyle.White;
            DatabaseLoadedStatus.TabIndex = 52;
            DatabaseLoadedStatus.Text = "PerfDB";
            DatabaseLoadedStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            DatabaseLoadedStatus.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // AltnDBTile
            //
            AltnDBTile.Location = new System.Drawing.Point(305, 338);
            AltnDBTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            AltnDBTile.Name = "AltnDBTile";
            AltnDBTile.Size = new System.Drawing.Size(254, 40);
            AltnDBTile.Style = MetroFramework.MetroColorStyle.White;
            AltnDBTile.TabIndex = 53;
            AltnDBTile.Text = "AltnDB";
            AltnDBTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            AltnDBTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // CrewUplinkTile
            //
            CrewUplinkTile.Location = new System.Drawing.Point(38, 392);
            CrewUplinkTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            CrewUplinkTile.Name = "CrewUplinkTile";
            CrewUplinkTile.Size = new System.Drawing.Size(254, 40);
            CrewUplinkTile.Style = MetroFramework.MetroColorStyle.White;
            CrewUplinkTile.TabIndex = 56;
            CrewUplinkTile.Text = "Crew Uplink";
            CrewUplinkTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            CrewUplinkTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            CrewUplinkTile.Click += CrewUplinkTile_Click;
            //
            // RouteUplinkTile
            //
            RouteUplinkTile.Location = new System.Drawing.Point(305, 392);
            RouteUplinkTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            RouteUplinkTile.Name = "RouteUplinkTile";
            RouteUplinkTile.Size = new System.Drawing.Size(82, 40);
            RouteUplinkTile.Style = MetroFramework.MetroColorStyle.White;
            RouteUplinkTile.TabIndex = 57;
            RouteUplinkTile.Text = "Route";
            RouteUplinkTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            RouteUplinkTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            RouteUplinkTile.Click += RouteUplinkTile_Click;
            //
            // WindUplinkTile
            //
            WindUplinkTile.Location = new System.Drawing.Point(391, 392);
            WindUplinkTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            WindUplinkTile.Name = "WindUplinkTile";
            WindUplinkTile.Size = new System.Drawing.Size(82, 40);
            WindUplinkTile.Style = MetroFramework.MetroColorStyle.White;
            WindUplinkTile.TabIndex = 60;
            WindUplinkTile.Text = "Wind";
            WindUplinkTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            WindUplinkTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // PlanUplinkTile
            //
            PlanUplinkTile.Location = new System.Drawing.Point(476, 392);
            PlanUplinkTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            PlanUplinkTile.Name = "PlanUplinkTile";
            PlanUplinkTile.Size = new System.Drawing.Size(82, 40);
            PlanUplinkTile.Style = MetroFramework.MetroColorStyle.White;
            PlanUplinkTile.TabIndex = 61;
            PlanUplinkTile.Text = "Plan";
            PlanUplinkTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            PlanUplinkTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // metroLabel5
            //
            this.metroLabel5.AutoSize = true;
            this.metroLabel5.Location = new System.Drawing.Point(52, 201);
            this.metroLabel5.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new System.Drawing.Size(85, 20);
            this.metroLabel5.TabIndex = 62;
            this.metroLabel5.Text = "Short Airline";
            this.metroLabel5.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // metroLabel9
            //
            this.metroLabel9.AutoSize = true;
            this.metroLabel9.Location = new System.Drawing.Point(234, 201);
            this.metroLabel9.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel9.Name = "metroLabel9";
            this.metroLabel9.Size = new System.Drawing.Size(83, 20);
            this.metroLabel9.TabIndex = 63;
            this.metroLabel9.Text = "Long Airline";
            this.metroLabel9.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // ShortAirlineCodeBox
            //
            this.ShortAirlineCodeBox.Location = new System.Drawing.Point(164, 201);
            this.ShortAirlineCodeBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.ShortAirlineCodeBox.Name = "ShortAirlineCodeBox";
            this.ShortAirlineCodeBox.Size = new System.Drawing.Size(30, 25);
            this.ShortAirlineCodeBox.Style = MetroFramework.MetroColorStyle.Default;
            this.ShortAirlineCodeBox.TabIndex = 64;
            this.ShortAirlineCodeBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.ShortAirlineCodeBox.UseStyleColors = true;
            //
            // LongAirlineCodeBox
            //
            this.LongAirlineCodeBox.Location = new System.Drawing.Point(350, 201);
            this.LongAirlineCodeBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.LongAirlineCodeBox.Name = "LongAirlineCodeBox";
            this.LongAirlineCodeBox.Size = new System.Drawing.Size(40, 25);
            this.LongAirlineCodeBox.Style = MetroFramework.MetroColorStyle.Default;
            this.LongAirlineCodeBox.TabIndex = 65;
            this.LongAirlineCodeBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.LongAirlineCodeBox.UseStyleColors = true;
            //
            // NORRIDORRouteFolderBox
            //
            this.NORRIDORRouteFolderBox.Location = new System.Drawing.Point(164, 241);
            this.NORRIDORRouteFolderBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.NORRIDORRouteFolderBox.Name = "NORRIDORRouteFolderBox";
            this.NORRIDORRouteFolderBox.Size = new System.Drawing.Size(226, 25);
            this.NORRIDORRouteFolderBox.Style = MetroFramework.MetroColorStyle.Default;
            this.NORRIDORRouteFolderBox.TabIndex = 66;
            this.NORRIDORRouteFolderBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.NORRIDORRouteFolderBox.UseStyleColors = true;
            //
            // metroLabel11
            //
            this.metroLabel11.AutoSize = true;
            this.metroLabel11.Location = new System.Drawing.Point(15, 242);
            this.metroLabel11.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel11.Name = "metroLabel11";
            this.metroLabel11.Size = new System.Drawing.Size(115, 20);
            this.metroLabel11.TabIndex = 67;
            this.metroLabel11.Text = "NORRIDOR Route Folder";
            this.metroLabel11.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // RouteBrowse
            //
            this.RouteBrowse.Location = new System.Drawing.Point(404, 242);
            this.RouteBrowse.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.RouteBrowse.Name = "RouteBrowse";
            this.RouteBrowse.Size = new System.Drawing.Size(94, 29);
            this.RouteBrowse.TabIndex = 72;
            this.RouteBrowse.Text = "Browse...";
            this.RouteBrowse.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.RouteBrowse.Click += RouteBrowse_Click;
            //
            // metroLabel16
            //
            this.metroLabel16.AutoSize = true;
            this.metroLabel16.Location = new System.Drawing.Point(32, 158);
            this.metroLabel16.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel16.Name = "metroLabel16";
            this.metroLabel16.Size = new System.Drawing.Size(103, 20);
            this.metroLabel16.TabIndex = 45;
            this.metroLabel16.Text = "Hoppies Logon";
            this.metroLabel16.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // AcarsLogonBox
            //
            this.AcarsLogonBox.Location = new System.Drawing.Point(164, 158);
            this.AcarsLogonBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.AcarsLogonBox.Name = "AcarsLogonBox";
            this.AcarsLogonBox.Size = new System.Drawing.Size(226, 25);
            this.AcarsLogonBox.Style = MetroFramework.MetroColorStyle.Default;
            this.AcarsLogonBox.TabIndex = 47;
            this.AcarsLogonBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.AcarsLogonBox.UseStyleColors = true;
            //
            // metroLabel20
            //
            this.metroLabel20.AutoSize = true;
            this.metroLabel20.Location = new System.Drawing.Point(40, 118);
            this.metroLabel20.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel20.Name = "metroLabel20";
            this.metroLabel20.Size = new System.Drawing.Size(96, 20);
            this.metroLabel20.TabIndex = 48;
            this.metroLabel20.Text = "Email Address";
            this.metroLabel20.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // CloudUserName
            //
            this.CloudUserName.Location = new System.Drawing.Point(164, 118);
            this.CloudUserName.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.CloudUserName.Name = "CloudUserName";
            this.CloudUserName.Size = new System.Drawing.Size(226, 25);
            this.CloudUserName.Style = MetroFramework.MetroColorStyle.Default;
            this.CloudUserName.TabIndex = 50;
            this.CloudUserName.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.CloudUserName.UseStyleColors = true;
            //
            // metroLabel22
            //
            this.metroLabel22.AutoSize = true;
            this.metroLabel22.Location = new System.Drawing.Point(688, 715);
            this.metroLabel22.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel22.Name = "metroLabel22";
            this.metroLabel22.Size = new System.Drawing.Size(78, 20);
            this.metroLabel22.TabIndex = 32;
            this.metroLabel22.Text = "CloudCARS";
            this.metroLabel22.Visible = false;
            //
            // CloudToggle
            //
            this.CloudToggle.AutoSize = true;
            this.CloudToggle.Checked = true;
            this.CloudToggle.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CloudToggle.Location = new System.Drawing.Point(561, 678);
            this.CloudToggle.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.CloudToggle.Name = "CloudToggle";
            this.CloudToggle.Size = new System.Drawing.Size(80, 20);
            this.CloudToggle.TabIndex = 31;
            this.CloudToggle.Text = "On";
            this.CloudToggle.UseVisualStyleBackColor = true;
            this.CloudToggle.Visible = false;
            //
            // metroLabel17
            //
            this.metroLabel17.AutoSize = true;
            this.metroLabel17.Location = new System.Drawing.Point(561, 678);
            this.metroLabel17.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel17.Name = "metroLabel17";
            this.metroLabel17.Size = new System.Drawing.Size(100, 20);
            this.metroLabel17.TabIndex = 20;
            this.metroLabel17.Text = "CabinReady In:";
            this.metroLabel17.Visible = false;
            //
            // CabinReadyLabel
            //
            this.CabinReadyLabel.Location = new System.Drawing.Point(690, 665);
            this.CabinReadyLabel.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.CabinReadyLabel.Name = "CabinReadyLabel";
            this.CabinReadyLabel.Size = new System.Drawing.Size(115, 55);
            this.CabinReadyLabel.TabIndex = 21;
            this.CabinReadyLabel.Text = "----";
            this.CabinReadyLabel.Visible = false;
            //
            // lblVersion
            //
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(214, 36);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(39, 20);
            this.lblVersion.TabIndex = 17;
            this.lblVersion.Text = "- - - ";
            this.lblVersion.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // LoadSheetTimeRem
            //
            this.LoadSheetTimeRem.Location = new System.Drawing.Point(316, 665);
            this.LoadSheetTimeRem.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.LoadSheetTimeRem.Name = "LoadSheetTimeRem";
            this.LoadSheetTimeRem.Size = new System.Drawing.Size(115, 55);
            this.LoadSheetTimeRem.TabIndex = 14;
            this.LoadSheetTimeRem.Text = "----";
            this.LoadSheetTimeRem.Visible = false;
            //
            // metroLabel6
            //
            this.metroLabel6.AutoSize = true;
            this.metroLabel6.Location = new System.Drawing.Point(204, 678);
            this.metroLabel6.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel6.Name = "metroLabel6";
            this.metroLabel6.Size = new System.Drawing.Size(91, 20);
            this.metroLabel6.TabIndex = 11;
            this.metroLabel6.Text = "Loadsheet In:";
            this.metroLabel6.Visible = false;
            //
            // metroLabel7
            //
            this.metroLabel7.AutoSize = true;
            this.metroLabel7.Location = new System.Drawing.Point(52, 665);
            this.metroLabel7.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel7.Name = "metroLabel7";
            this.metroLabel7.Size = new System.Drawing.Size(137, 20);
            this.metroLabel7.TabIndex = 12;
            this.metroLabel7.Text = "Calculation Progress:";
            this.metroLabel7.Visible = false;
            //
            // MCalcProgress
            //
            this.MCalcProgress.Location = new System.Drawing.Point(328, 695);
            this.MCalcProgress.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.MCalcProgress.Name = "MCalcProgress";
            this.MCalcProgress.Size = new System.Drawing.Size(445, 25);
            this.MCalcProgress.TabIndex = 15;
            this.MCalcProgress.Visible = false;
            //
            // metroProgressSpinner1
            //
            this.metroProgressSpinner1.Location = new System.Drawing.Point(805, 650);
            this.metroProgressSpinner1.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.metroProgressSpinner1.Maximum = 100;
            this.metroProgressSpinner1.Name = "metroProgressSpinner1";
            this.metroProgressSpinner1.Size = new System.Drawing.Size(40, 39);
            this.metroProgressSpinner1.TabIndex = 16;
            this.metroProgressSpinner1.Value = 50;
            this.metroProgressSpinner1.Visible = false;
            //
            // CabinReady
            //
            this.CabinReady.AutoSize = true;
            this.CabinReady.Checked = true;
            this.CabinReady.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CabinReady.Location = new System.Drawing.Point(561, 746);
            this.CabinReady.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.CabinReady.Name = "CabinReady";
            this.CabinReady.Size = new System.Drawing.Size(80, 20);
            this.CabinReady.TabIndex = 14;
            this.CabinReady.Text = "On";
            this.CabinReady.UseVisualStyleBackColor = true;
            this.CabinReady.Visible = false;
            //
            // metroLabel8
            //
            this.metroLabel8.AutoSize = true;
            this.metroLabel8.Location = new System.Drawing.Point(579, 746);
            this.metroLabel8.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel8.Name = "metroLabel8";
            this.metroLabel8.Size = new System.Drawing.Size(86, 20);
            this.metroLabel8.TabIndex = 13;
            this.metroLabel8.Text = "Cabin Ready";
            this.metroLabel8.Visible = false;
            //
            // metroLabel4
            //
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.Location = new System.Drawing.Point(344, 508);
            this.metroLabel4.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(162, 20);
            this.metroLabel4.TabIndex = 54;
            this.metroLabel4.Text = "NORRIDOR Messages Sent /Sec:";
            this.metroLabel4.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // NORRIDORSentSecond
            //
            this.NORRIDORSentSecond.AutoSize = true;
            this.NORRIDORSentSecond.Location = new System.Drawing.Point(531, 508);
            this.NORRIDORSentSecond.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.NORRIDORSentSecond.Name = "NORRIDORSentSecond";
            this.NORRIDORSentSecond.Size = new System.Drawing.Size(27, 20);
            this.NORRIDORSentSecond.TabIndex = 55;
            this.NORRIDORSentSecond.Text = "---";
            this.NORRIDORSentSecond.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // CloseButton
            //
            this.CloseButton.Location = new System.Drawing.Point(544, 14);
            this.CloseButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(41, 29);
            this.CloseButton.TabIndex = 73;
            this.CloseButton.Text = "X";
            this.CloseButton.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.CloseButton.Click += CloseButton_Click;
            //
            // MinimiseButton
            //
            this.MinimiseButton.Location = new System.Drawing.Point(499, 14);
            this.MinimiseButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimiseButton.Name = "MinimiseButton";
            this.MinimiseButton.Size = new System.Drawing.Size(41, 29);
            this.MinimiseButton.TabIndex = 74;
            this.MinimiseButton.Text = "_";
            this.MinimiseButton.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.MinimiseButton.Click += MinimiseButton_Click;
            //
            // TechLogSyncDebugBox
            //
            this.TechLogSyncDebugBox.Location = new System.Drawing.Point(38, 612);
            this.TechLogSyncDebugBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.TechLogSyncDebugBox.Multiline = true;
            this.TechLogSyncDebugBox.Name = "TechLogSyncDebugBox";
            this.TechLogSyncDebugBox.ReadOnly = true;
            this.TechLogSyncDebugBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TechLogSyncDebugBox.Size = new System.Drawing.Size(521, 120);
            this.TechLogSyncDebugBox.Style = MetroFramework.MetroColorStyle.Default;
            this.TechLogSyncDebugBox.TabIndex = 93;
            this.TechLogSyncDebugBox.Text = "TECH LOG SYNC\r\nAircraft: waiting for Qs0 registration\r\nWorkspace: pending | Active defects: — | Managed in NORRIDOR: 0\r\nStatus: Waiting";
            this.TechLogSyncDebugBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.TechLogSyncDebugBox.UseStyleColors = true;
            //
            // GpsInterferenceHeaderLabel
            //
            this.GpsInterferenceHeaderLabel.AutoSize = true;
            this.GpsInterferenceHeaderLabel.Location = new System.Drawing.Point(38, 535);
            this.GpsInterferenceHeaderLabel.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.GpsInterferenceHeaderLabel.Name = "GpsInterferenceHeaderLabel";
            this.GpsInterferenceHeaderLabel.Size = new System.Drawing.Size(117, 20);
            this.GpsInterferenceHeaderLabel.TabIndex = 76;
            this.GpsInterferenceHeaderLabel.Text = "GPS Interference";
            this.GpsInterferenceHeaderLabel.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // GpsInterferenceEnabledLabel
            //
            this.GpsInterferenceEnabledLabel.AutoSize = true;
            this.GpsInterferenceEnabledLabel.Location = new System.Drawing.Point(38, 572);
            this.GpsInterferenceEnabledLabel.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.GpsInterferenceEnabledLabel.Name = "GpsInterferenceEnabledLabel";
            this.GpsInterferenceEnabledLabel.Size = new System.Drawing.Size(58, 20);
            this.GpsInterferenceEnabledLabel.TabIndex = 77;
            this.GpsInterferenceEnabledLabel.Text = "Enabled";
            this.GpsInterferenceEnabledLabel.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // GpsInterferenceEnabledToggle
            //
            this.GpsInterferenceEnabledToggle.AutoSize = true;
            this.GpsInterferenceEnabledToggle.Location = new System.Drawing.Point(164, 572);
            this.GpsInterferenceEnabledToggle.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.GpsInterferenceEnabledToggle.Name = "GpsInterferenceEnabledToggle";
            this.GpsInterferenceEnabledToggle.Size = new System.Drawing.Size(80, 20);
            this.GpsInterferenceEnabledToggle.Style = MetroFramework.MetroColorStyle.White;
            this.GpsInterferenceEnabledToggle.TabIndex = 78;
            this.GpsInterferenceEnabledToggle.Text = "Off";
            this.GpsInterferenceEnabledToggle.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.GpsInterferenceEnabledToggle.UseVisualStyleBackColor = true;
            this.GpsInterferenceEnabledToggle.CheckedChanged += GpsInterferenceEnabledToggle_CheckedChanged;
            //
            // GpsInterferenceIgnoreTimesLabel
            //
            this.GpsInterferenceIgnoreTimesLabel.AutoSize = true;
            this.GpsInterferenceIgnoreTimesLabel.Location = new System.Drawing.Point(284, 572);
            this.GpsInterferenceIgnoreTimesLabel.Margin = new System.Windows.Forms.Padding(9, 0, 9, 0);
            this.GpsInterferenceIgnoreTimesLabel.Name = "GpsInterferenceIgnoreTimesLabel";
            this.GpsInterferenceIgnoreTimesLabel.Size = new System.Drawing.Size(130, 20);
            this.GpsInterferenceIgnoreTimesLabel.TabIndex = 79;
            this.GpsInterferenceIgnoreTimesLabel.Text = "Ignore Event Times";
            this.GpsInterferenceIgnoreTimesLabel.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // GpsInterferenceIgnoreTimesToggle
            //
            this.GpsInterferenceIgnoreTimesToggle.AutoSize = true;
            this.GpsInterferenceIgnoreTimesToggle.Checked = true;
            this.GpsInterferenceIgnoreTimesToggle.CheckState = System.Windows.Forms.CheckState.Checked;
            this.GpsInterferenceIgnoreTimesToggle.Location = new System.Drawing.Point(465, 572);
            this.GpsInterferenceIgnoreTimesToggle.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.GpsInterferenceIgnoreTimesToggle.Name = "GpsInterferenceIgnoreTimesToggle";
            this.GpsInterferenceIgnoreTimesToggle.Size = new System.Drawing.Size(80, 20);
            this.GpsInterferenceIgnoreTimesToggle.Style = MetroFramework.MetroColorStyle.White;
            this.GpsInterferenceIgnoreTimesToggle.TabIndex = 80;
            this.GpsInterferenceIgnoreTimesToggle.Text = "On";
            this.GpsInterferenceIgnoreTimesToggle.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.GpsInterferenceIgnoreTimesToggle.UseVisualStyleBackColor = true;
            //
            // GpsInterferenceStatusTile
            //
            GpsInterferenceStatusTile.Location = new System.Drawing.Point(38, 740);
            GpsInterferenceStatusTile.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            GpsInterferenceStatusTile.Name = "GpsInterferenceStatusTile";
            GpsInterferenceStatusTile.Size = new System.Drawing.Size(521, 40);
            GpsInterferenceStatusTile.Style = MetroFramework.MetroColorStyle.White;
            GpsInterferenceStatusTile.TabIndex = 92;
            GpsInterferenceStatusTile.Text = "GPS Interference: disabled";
            GpsInterferenceStatusTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            GpsInterferenceStatusTile.Theme = MetroFramework.MetroThemeStyle.Dark;
            //
            // GpsInterferenceDetailBox
            //
            this.GpsInterferenceDetailBox.Location = new System.Drawing.Point(38, 788);
            this.GpsInterferenceDetailBox.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.GpsInterferenceDetailBox.Multiline = true;
            this.GpsInterferenceDetailBox.Name = "GpsInterferenceDetailBox";
            this.GpsInterferenceDetailBox.ReadOnly = true;
            this.GpsInterferenceDetailBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.GpsInterferenceDetailBox.Size = new System.Drawing.Size(521, 132);
            this.GpsInterferenceDetailBox.Style = MetroFramework.MetroColorStyle.Default;
            this.GpsInterferenceDetailBox.TabIndex = 84;
            this.GpsInterferenceDetailBox.Text = "GPS Interference: disabled";
            this.GpsInterferenceDetailBox.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.GpsInterferenceDetailBox.UseStyleColors = true;
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(601, 958);
            this.ControlBox = false;
            this.Controls.Add(this.GpsInterferenceDetailBox);
            this.Controls.Add(this.GpsInterferenceStatusTile);
            this.Controls.Add(this.TechLogSyncDebugBox);
            this.Controls.Add(this.GpsInterferenceIgnoreTimesToggle);
            this.Controls.Add(this.GpsInterferenceIgnoreTimesLabel);
            this.Controls.Add(this.GpsInterferenceEnabledToggle);
            this.Controls.Add(this.GpsInterferenceEnabledLabel);
            this.Controls.Add(this.GpsInterferenceHeaderLabel);
            this.Controls.Add(this.MinimiseButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.RouteBrowse);
            this.Controls.Add(this.metroLabel11);
            this.Controls.Add(this.NORRIDORRouteFolderBox);
            this.Controls.Add(this.LongAirlineCodeBox);
            this.Controls.Add(this.ShortAirlineCodeBox);
            this.Controls.Add(this.metroLabel9);
            this.Controls.Add(this.metroLabel5);
            this.Controls.Add(this.PlanUplinkTile);
            this.Controls.Add(this.WindUplinkTile);
            this.Controls.Add(this.RouteUplinkTile);
            this.Controls.Add(this.CrewUplinkTile);
            this.Controls.Add(this.NORRIDORSentSecond);
            this.Controls.Add(this.metroLabel4);
            this.Controls.Add(this.AltnDBTile);
            this.Controls.Add(this.DatabaseLoadedStatus);
            this.Controls.Add(this.CloudUserName);
            this.Controls.Add(this.metroLabel20);
            this.Controls.Add(this.AcarsLogonBox);
            this.Controls.Add(this.metroLabel16);
            this.Controls.Add(this.ServerPort);
            this.Controls.Add(ServerIP);
            this.Controls.Add(HoppieConnection);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.MinimiseonStartupCheckbox);
            this.Controls.Add(this.metroLabel3);
            this.Controls.Add(NORRIDORStatusTile);
            this.Controls.Add(this.metroLabel22);
            this.Controls.Add(this.CloudToggle);
            this.Controls.Add(this.CabinReadyLabel);
            this.Controls.Add(this.metroLabel17);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.metroProgressSpinner1);
            this.Controls.Add(this.MCalcProgress);
            this.Controls.Add(this.metroLabel8);
            this.Controls.Add(this.CabinReady);
            this.Controls.Add(this.LoadSheetTimeRem);
            this.Controls.Add(this.metroLabel7);
            this.Controls.Add(this.metroLabel6);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(50, 145, 50, 49);
            this.Resizable = false;
            this.Style = MetroFramework.MetroColorStyle.White;
            this.Text = "NORRIDOR VELVENO";
            this.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.FormClosing += MainForm_FormClosing;
            this.Load += MainForm_Load;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroLabel metroLabel5;
        private MetroTextBox NORRIDORRouteFolderBox;
        private MetroLabel metroLabel11;
        private MetroLabel metroLabel9;
        private MetroTextBox ShortAirlineCodeBox;
        private MetroTextBox LongAirlineCodeBox;
        private System.Windows.Forms.FolderBrowserDialog RouteFolderBrowserDialog;
        private MetroButton RouteBrowse;
        private MetroLabel metroLabel16;
        private MetroTextBox AcarsLogonBox;
        private MetroLabel metroLabel20;
        private MetroTextBox CloudUserName;
        private MetroLabel metroLabel22;
        private MetroToggle CloudToggle;
        private MetroLabel metroLabel17;
        private MetroLink CabinReadyLabel;
        private MetroLabel lblVersion;
        private MetroLink LoadSheetTimeRem;
        private MetroLabel metroLabel6;
        private MetroLabel metroLabel7;
        private MetroProgressBar MCalcProgress;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private MetroProgressSpinner metroProgressSpinner1;
        private MetroToggle CabinReady;
        private MetroLabel metroLabel8;
        private MetroTile DatabaseLoadedStatus;
        private MetroTile AltnDBTile;
        private MetroLabel metroLabel4;
        private MetroLabel NORRIDORSentSecond;
        private MetroTile CrewUplinkTile;
        private MetroTile RouteUplinkTile;
        private MetroTile WindUplinkTile;
        private MetroTile PlanUplinkTile;
        private MetroButton CloseButton;
        private MetroButton MinimiseButton;
        private MetroTextBox ServerPort;
        private MetroTextBox ServerIP;
        private MetroTile HoppieConnection;
        private MetroToggle MinimiseonStartupCheckbox;
        private MetroLabel metroLabel3;
        private MetroLabel metroLabel1;
        private MetroLabel metroLabel2;
        private MetroTile NORRIDORStatusTile;
        private MetroTextBox TechLogSyncDebugBox;
        private MetroLabel GpsInterferenceHeaderLabel;
        private MetroLabel GpsInterferenceEnabledLabel;
        private MetroToggle GpsInterferenceEnabledToggle;
        private MetroLabel GpsInterferenceIgnoreTimesLabel;
        private MetroToggle GpsInterferenceIgnoreTimesToggle;
        private MetroTile GpsInterferenceStatusTile;
        private MetroTextBox GpsInterferenceDetailBox;
    }
}
