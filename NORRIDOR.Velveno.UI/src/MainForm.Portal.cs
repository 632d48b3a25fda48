using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace NORRIDOR.Velveno.UI
{
    // Turnaround telemetry, tech log sync and flight status for the planning portal.
    public partial class MainForm
    {
        private PortalClient aircraftCheckoutClient;
        private readonly SemaphoreSlim _turnaroundTelemetryGate = new SemaphoreSlim(1, 1);
        private DateTime? _lastTurnaroundQueuedUtc;
        private bool _departureTurnaroundRequestedByInit;
        private DateTime? _departureTurnaroundRequestedUtc;
        private string _lastTechLogOperationError = string.Empty;
        private readonly NorridorVariables norridorVariables = new NorridorVariables();
        // The heartbeat and the tech log sync run every five seconds.
        private readonly System.Windows.Forms.Timer portalTimer = new System.Windows.Forms.Timer { Interval = 5000 };
        private TechLogWorkspaceState _techLogWorkspace = TechLogWorkspaceState.Pending;
        private string _techLogRegistration, _techLogStatus;
        private readonly HashSet<string> _techLogHandled = new HashSet<string>();
        private readonly HashSet<string> _techLogApplied = new HashSet<string>();
        private bool _techLogSyncRunning;

        private void StartPortal()
        {
            aircraftCheckoutClient = new PortalClient(ConfigurationManager.AppSettings["PortalUrl"], ConfigurationManager.AppSettings["PortalToken"]);
            // The heartbeat follows the sync, so it carries the fleet of the aircraft just looked up.
            portalTimer.Tick += async (s, e) => { await SyncTechLogAsync(); UpdateTelemetryAsync(); };
            portalTimer.Start();
        }

        private void StopPortal()
        {
            portalTimer.Stop();
        }

        /// <summary>
        /// The departure turnaround INIT DATA asked for is started once: the next heartbeat carries
        /// TurnaroundReset with a new token, and the heartbeat after the one that was queued with
        /// it clears the reset again.
        /// </summary>
        private void TryStartInitDepartureTurnaround()
        {
            if (streamInfo.TurnaroundReset && _lastTurnaroundQueuedUtc >= _departureTurnaroundRequestedUtc) streamInfo.TurnaroundReset = false;
            if (!_departureTurnaroundRequestedByInit) return;
            _departureTurnaroundRequestedByInit = false;
            streamInfo.TurnaroundReset = true;
            streamInfo.TurnaroundResetToken = Guid.NewGuid().ToString("N");
        }

        private bool FailTechLogOperation(string defectId, string reason)
        {
            _lastTechLogOperationError = reason;
            UiDiagnosticsLog.Write("Tech log defect " + defectId + " not applied", reason);
            aircraftCheckoutClient?.QueueTechLogState(defectId, 2);
            return false;
        }

        private void QueueFlightStatus(string status, string detail)
        {
            aircraftCheckoutClient?.QueueFlightStatus(status, detail, AirLineCode + Acars.FltNo, NORRIDORReg, _activePortalFlightId);
        }

        /// <summary>
        /// Finds the Qs0 registration's aircraft in the portal workspace, applies each of its
        /// active defects that is neither applied by the portal's record nor handled since the
        /// registration arrived, and shows the outcome in TechLogSyncDebugBox. A failed defect is
        /// tried again only when the registration arrives anew (new link or aircraft) or after a
        /// restart.
        /// </summary>
        private async Task SyncTechLogAsync()
        {
            if (_techLogSyncRunning) return;
            _techLogSyncRunning = true;
            int? active = null;
            string note = null;
            try
            {
                if (!IsNorridorConnected || !_norridorRegistrationReceived || string.IsNullOrWhiteSpace(NORRIDORReg) || aircraftCheckoutClient == null || !aircraftCheckoutClient.IsAuthorized)
                {
                    _techLogRegistration = null;
                    _techLogApplied.Clear();
                    _techLogWorkspace = TechLogWorkspaceState.Pending;
                    note = aircraftCheckoutClient?.IsAuthorized == true ? "Waiting" : "Waiting for portal authorization";
                    return;
                }
                if (NORRIDORReg != _techLogRegistration)
                {
                    _techLogRegistration = NORRIDORReg;
                    _techLogHandled.Clear();
                    _techLogApplied.Clear();
                    _techLogStatus = null;
                }
                var aircraft = await aircraftCheckoutClient.FindAircraftAsync(_techLogRegistration);
                _techLogWorkspace = aircraft == null ? TechLogWorkspaceState.NotFound : TechLogWorkspaceState.Matched;
                if (aircraft == null) return;
                var defects = await aircraftCheckoutClient.GetActiveDefectsAsync(_techLogRegistration);
                active = defects.Count;
                foreach (var defect in defects.Where(d => d.State != 1 && _techLogHandled.Add(d.Id)).ToList())
                {
                    if (await ApplyAcarsTechLogAsync(defect)) { _techLogApplied.Add(defect.Id); _techLogStatus = defect.Id + " applied"; }
                    else _techLogStatus = defect.Id + " failed: " + _lastTechLogOperationError;
                }
                _techLogApplied.UnionWith(defects.Where(d => d.State == 1).Select(d => d.Id));
                _techLogApplied.IntersectWith(defects.Select(d => d.Id));
            }
            catch (Exception ex)
            {
                // A portal that stays down is logged when the lookup starts failing, not on every tick.
                if (_techLogWorkspace != TechLogWorkspaceState.LookupFailed) UiDiagnosticsLog.Write("Tech log sync failed", ex);
                _techLogWorkspace = TechLogWorkspaceState.LookupFailed;
                note = "Portal lookup failed: " + ex.Message;
            }
            finally
            {
                _techLogSyncRunning = false;
                string fleet = _techLogWorkspace == TechLogWorkspaceState.Matched && aircraftCheckoutClient.SelectedFleetId is int id ? " (fleet " + id + ")" : "";
                TechLogSyncDebugBox.Text = "TECH LOG SYNC\r\nAircraft: " + (_norridorRegistrationReceived && !string.IsNullOrWhiteSpace(NORRIDORReg) ? NORRIDORReg + fleet : "waiting for Qs0 registration") +
                    "\r\nWorkspace: " + Regex.Replace(_techLogWorkspace.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant() +
                    " | Active defects: " + (active?.ToString() ?? "—") + " | Managed in NORRIDOR: " + _techLogApplied.Count +
                    "\r\nStatus: " + (_techLogWorkspace == TechLogWorkspaceState.NotFound ? "Aircraft not in the portal workspace" : note ?? _techLogStatus ?? "Up to date");
            }
        }
    }

    /// <summary>
    /// NORRIDOR's variable catalogue: malfunction names to their Q codes, from the shipped
    /// Resources/norridor-variables.csv beside the program ("name,qcode" rows; '#' comments and
    /// the header are skipped). Names are matched without regard to case.
    /// </summary>
    internal sealed class NorridorVariables
    {
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public NorridorVariables()
        {
            try
            {
                foreach (var row in File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "norridor-variables.csv")).Select(l => l.Split(',')))
                    if (row.Length == 2 && !row[0].TrimStart().StartsWith("#") && row[0].Trim() != "name") codes[row[0].Trim()] = row[1].Trim();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { UiDiagnosticsLog.Write("NORRIDOR variable catalogue unavailable", ex); }
        }

        public string GetQcode(string name)
        {
            string code;
            return codes.TryGetValue((name ?? "").Trim(), out code) ? code : null;
        }
    }
}
