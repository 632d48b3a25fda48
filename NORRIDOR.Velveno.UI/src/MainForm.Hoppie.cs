using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.Shared;

namespace NORRIDOR.Velveno.UI
{
    // Hoppie ACARS, the company data uplink and the AZF message.
    public partial class MainForm
    {
        private readonly HoppieClient Hoppie = new HoppieClient();
        private long? _activePortalFlightId;
        private PortalFlightContext _activePortalFlightContext;
        private readonly Timer AcarsFinalRepTimer = new Timer();
        private Timer hoppiePollTimer;
        private System.Threading.CancellationTokenSource _pendingAzf;

        private string HoppieAirline => LongAirLineCode.Length > 0 ? LongAirLineCode : AirLineCode;

        private async void HoppieConnection_Click(object sender, EventArgs e)
        {
            if (Hoppie.Connected)
            {
                Hoppie.Disconnect();
                hoppiePollTimer?.Stop();
                ShowHoppieState();
                return;
            }
            RestoreConfiguredAirlineIdentity();
            Hoppie.Logon = AcarsLogonBox.Text.Trim();
            HoppieConnection.Text = Hoppie.Callsign + " · CONNECTING";
            if (!await Hoppie.ConnectAsync()) { ShowHoppieState(); return; }
            if (hoppiePollTimer == null)
            {
                // The network asks clients to poll about once a minute.
                hoppiePollTimer = new Timer { Interval = 60000 };
                hoppiePollTimer.Tick += async (s, a) => { await Hoppie.PollAsync(); ShowHoppieState(); };
            }
            hoppiePollTimer.Start();
            await Hoppie.PollAsync();
            ShowHoppieState();
        }

        /// <summary>
        /// The Hoppie tile shows the callsign and the connection state or the last error.
        /// </summary>
        private void ShowHoppieState()
        {
            HoppieConnection.Text = (Hoppie.Callsign.Length > 0 ? Hoppie.Callsign : "HOPPIE") + " · " + (Hoppie.LastError ?? (Hoppie.Connected ? "CONNECTED" : "DISCONNECTED"));
            HoppieConnection.Style = Hoppie.LastError != null ? MetroColorStyle.Red : Hoppie.Connected ? MetroColorStyle.Green : MetroColorStyle.White;
        }

        private async void CrewUplinkTile_Click(object sender, EventArgs e)
        {
            if (await DispatchDataUplinkAsync("crew")) WriteXML();
        }

        private async void RouteUplinkTile_Click(object sender, EventArgs e)
        {
            if (await DispatchDataUplinkAsync("route")) WriteXML();
        }

        /// <summary>
        /// Asks the airline's station over Hoppie for the flight's data ("full" for INIT DATA,
        /// "crew" or "route" for one part) and applies the planning portal's flight for the entered
        /// flight number and registration. True only when Hoppie accepted the request and the
        /// portal's flight arrived.
        /// </summary>
        private async Task<bool> DispatchDataUplinkAsync(string scope)
        {
            bool full = scope == "full", crew = full || scope == "crew", route = full || scope == "route";
            if (full) { _activePortalFlightId = null; _activePortalFlightContext = null; }
            if (crew) MarkUplinkTile(CrewUplinkTile, "Crew Uplink", null);
            if (route) MarkUplinkTile(RouteUplinkTile, "Route", null);
            if (full) { MarkUplinkTile(WindUplinkTile, "Wind", null); MarkUplinkTile(PlanUplinkTile, "Plan", null); }

            PortalFlightContext flight = null;
            string flightNumber = Acars.FltNo;
            if (flightNumber.Length > 0)
            {
                var request = await Hoppie.SendAsync("telex", HoppieAirline, "REQUEST " + (full ? "INIT" : scope.ToUpperInvariant()) + " DATA " + Hoppie.Callsign);
                ShowHoppieState();
                try { if (request.Ok && aircraftCheckoutClient != null) flight = await aircraftCheckoutClient.LookupFlightAsync(flightNumber); }
                catch (Exception ex) when (ex is System.Net.Http.HttpRequestException || ex is TaskCanceledException || ex is Newtonsoft.Json.JsonException || ex is UriFormatException || ex is ArgumentException || ex is InvalidOperationException)
                {
                    UiDiagnosticsLog.Write("Portal flight " + flightNumber, ex);
                }
                // The flight must be the one of the aircraft NORRIDOR reports, when it reports one.
                if (flight != null && NORRIDORReg.Length > 0 && !string.IsNullOrEmpty(flight.Registration) && !flight.Registration.Equals(NORRIDORReg, StringComparison.OrdinalIgnoreCase)) flight = null;
            }
            // Acars.FltNo changes when a new flight number is entered during the await; that
            // flight's data is not applied.
            if (flight == null || flightNumber != Acars.FltNo)
            {
                if (crew) MarkUplinkTile(CrewUplinkTile, "Crew Uplink", false);
                if (route) MarkUplinkTile(RouteUplinkTile, "Route", false);
                if (full) { MarkUplinkTile(WindUplinkTile, "Wind", false); MarkUplinkTile(PlanUplinkTile, "Plan", false); ShowCduScratchpadMessage("UPLINK FAILED"); }
                RedrawUplinkedPage();
                return false;
            }

            _activePortalFlightId = flight.Id;
            _activePortalFlightContext = flight;
            if (crew)
            {
                Acars.Captain = flight.Captain ?? "";
                Acars.FirstOfficer = flight.FirstOfficer ?? "";
                MarkUplinkTile(CrewUplinkTile, "Crew Uplink", Acars.Captain.Length > 0);
            }
            if (route)
            {
                if (!string.IsNullOrEmpty(flight.DepartureIcao)) Acars.Dept = flight.DepartureIcao.ToUpperInvariant();
                if (!string.IsNullOrEmpty(flight.DestinationIcao)) Acars.Dest = flight.DestinationIcao.ToUpperInvariant();
                MarkUplinkTile(RouteUplinkTile, "Route", WriteRouteFile(flight.Route));
            }
            if (full)
            {
                // The winds reach the crew as an uplinked message.
                bool winds = !string.IsNullOrWhiteSpace(flight.Winds);
                if (winds) Hoppie.Messages.Add(new AcarsMessages { From = "WINDS", ReadState = "NEW", MessageContent = flight.Winds });
                MarkUplinkTile(WindUplinkTile, "Wind", winds);
                if (flight.Std.HasValue) Acars.STD = flight.Std.Value.ToUniversalTime().ToString("HHmm", CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(flight.Ete)) Acars.ETE = flight.Ete.PadLeft(4, '0');
                decimal fuelKg = LoadsheetFuel.Resolve((decimal?)flight.OrderedFuelKg, (decimal?)Acars.InitFobOverrideKg, flight.PlannedFuelKg);
                if (fuelKg > 0m) Acars.FOB = LoadsheetFuel.Display(fuelKg / 1000m, UnitsOfMeasure == "LB", "0.0").PadRight(5, '_');
                MarkUplinkTile(PlanUplinkTile, "Plan", flight.Std.HasValue);
                ClearCDUScratchPad();
            }
            RedrawUplinkedPage();
            return true;
        }

        private static void MarkUplinkTile(MetroTile tile, string part, bool? received)
        {
            tile.Text = part + (received == null ? " ..." : received.Value ? " OK" : " --");
            tile.Style = received == null ? MetroColorStyle.Orange : received.Value ? MetroColorStyle.Green : MetroColorStyle.Red;
        }

        private void RedrawUplinkedPage()
        {
            if (ActiveVelveno == (int)VelvenoPage.Init) DrawInitPage(false);
            else if (ActiveVelveno == (int)VelvenoPage.InitAfterOff) DrawInitPage2(false);
            else if (ActiveVelveno == (int)VelvenoPage.Crew) DrawCrewMenu();
        }

        /// <summary>
        /// Writes the route string to &lt;DEP&gt;&lt;DEST&gt;.rte in the NORRIDOR route folder.
        /// </summary>
        private bool WriteRouteFile(string route)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(route) || !Directory.Exists(NORRIDORRouteFolderBox.Text.Trim())) return false;
                File.WriteAllText(Path.Combine(NORRIDORRouteFolderBox.Text.Trim(), Acars.Dept + Acars.Dest + ".rte"), route.Trim() + Environment.NewLine);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                UiDiagnosticsLog.Write("Route file", ex);
                return false;
            }
        }

        /// <summary>
        /// The Hoppie callsign is the configured airline code (the long one when set) followed by
        /// the flight number.
        /// </summary>
        private void ConfirmFallbackHoppieCallsign(string flightNumber)
        {
            Hoppie.Callsign = HoppieAirline + flightNumber;
            ShowHoppieState();
        }

        private void ClearHoppieFlightIdentity()
        {
            Hoppie.Callsign = "";
            Hoppie.ClearStoredMessages();
            ShowHoppieState();
        }

        /// <summary>
        /// Takes the callsign again from the airline boxes and the current flight number.
        /// </summary>
        private void RestoreConfiguredAirlineIdentity()
        {
            if (Acars.FltNo.Length > 0) ConfirmFallbackHoppieCallsign(Acars.FltNo);
            else ClearHoppieFlightIdentity();
        }

        private void CancelPendingAzf(string reason)
        {
            if (_pendingAzf == null) return;
            _pendingAzf.Cancel();
            _pendingAzf = null;
            UiDiagnosticsLog.Write("AZF cancelled", reason);
        }

        /// <summary>
        /// Sends the flight's AZF over Hoppie 25 minutes before STD, with the fuel as it stands
        /// then (ordered, else manual, else planned), unless CancelPendingAzf comes first.
        /// </summary>
        private async void ScheduleAzfMessage(PortalFlightContext flight)
        {
            CancelPendingAzf("AZF rescheduled");
            if (flight?.Std == null || string.IsNullOrWhiteSpace(flight.Azf)) return;
            var pending = _pendingAzf = new System.Threading.CancellationTokenSource();
            DateTime dueUtc = flight.Std.Value.ToUniversalTime().AddMinutes(-25);
            try
            {
                // Waits in steps of at most an hour, as a single delay is limited to 24 days.
                while (DateTime.UtcNow < dueUtc) await Task.Delay(TimeSpan.FromMilliseconds(Math.Min((dueUtc - DateTime.UtcNow).TotalMilliseconds + 1, 3600000)), pending.Token);
                _pendingAzf = null;
                decimal fuelKg = LoadsheetFuel.Resolve((decimal?)flight.OrderedFuelKg, (decimal?)Acars.InitFobOverrideKg, flight.PlannedFuelKg);
                string azf = LoadsheetFuel.Calculate(fuelKg, flight.ZfwKg, flight.TaxiKg, flight.TripKg).Azf(flight.Azf, flight.PlannedFuelKg, UnitsOfMeasure == "LB");
                var reply = await Hoppie.SendAsync("telex", Hoppie.Callsign, azf);
                UiDiagnosticsLog.Write("AZF", reply.Ok ? "sent to " + Hoppie.Callsign : reply.Text);
                ShowHoppieState();
            }
            catch (TaskCanceledException) { }
            catch (InvalidOperationException ex) { UiDiagnosticsLog.Write("AZF", ex); }
        }

        /// <summary>
        /// Reads a CDU time ("HHmm", UTC) as its occurrence nearest to now, within 12 hours either way.
        /// </summary>
        private bool TryConvertToDateTime(string value, out DateTime time)
        {
            if (!DateTime.TryParseExact(value, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)) return false;
            time = DateTime.UtcNow.Date + time.TimeOfDay;
            if (time < DateTime.UtcNow.AddHours(-12)) time = time.AddDays(1);
            else if (time > DateTime.UtcNow.AddHours(12)) time = time.AddDays(-1);
            return true;
        }

        private bool IsWithin25Minutes(DateTime time) => time.ToUniversalTime() - DateTime.UtcNow <= TimeSpan.FromMinutes(25);
    }

    /// <summary>
    /// The portal's flight for the entered flight number and registration, as its JSON gives it
    /// (api/flights/&lt;flight number&gt;).
    /// </summary>
    internal sealed class PortalFlightContext
    {
        public long Id { get; set; }
        public string Registration { get; set; }
        public string DepartureIcao { get; set; }
        public string DestinationIcao { get; set; }
        public DateTime? Std { get; set; }
        public string Ete { get; set; }
        public double? OrderedFuelKg { get; set; }
        public decimal PlannedFuelKg { get; set; }
        public decimal ZfwKg { get; set; }
        public decimal TaxiKg { get; set; }
        public decimal TripKg { get; set; }
        public string Captain { get; set; }
        public string FirstOfficer { get; set; }
        public string Route { get; set; }
        public string Winds { get; set; }
        public string Azf { get; set; }
    }
}
