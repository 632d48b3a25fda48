/*
 * Runs a hidden MainForm as the flight runtime and gives the UI and a remote message host one
 * controller for snapshots, settings and planning-portal aircraft actions. Start loads settings,
 * creates the off-screen form and wires a RemoteVelvenoHost, which a 500 ms timer drives. Remote
 * lines from the form are marshalled onto its thread, and ExecuteRemoteAsync checks the caller's
 * context before it acts. Each checkout, sync and return goes through RunPortalActionAsync, which
 * lets only one run at a time and sets the busy and status fields that Snapshot copies. Start must
 * run before Snapshot or any portal action, because they dereference runtime. Dispose stops the
 * remote side first and then calls Shutdown to close the form.
 */
using Syvalia.RemoteVelveno;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Owns one MainForm for its lifetime and mirrors the checkout, workspace and situation-load
    /// state in the private fields at the end of the class.
    /// </summary>
    sealed class VelvenoRuntimeController : IDisposable
    {
        /// <summary>
        /// Raised when the runtime reports a state change and after each workspace refresh that
        /// succeeds; subscribers call Snapshot again to read the new values.
        /// </summary>
        public event EventHandler SnapshotChanged;

        public void Start()
        {
            // A second call does nothing, so the form and the remote host are created only once.
            if (started) return;
            var settings = settingsService.Load();
            var loadInfo = settingsService.LastLoadInfo;
            // A warning is shown only when the load status begins with "Recovered" (any case) and
            // the warning text is not blank; any other load result starts silently.
            if (loadInfo != null &&
                loadInfo.Status.StartsWith("Recovered", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(loadInfo.Warning))
            {
                PortalMessageDialog.Show(
                    loadInfo.Status + Environment.NewLine + Environment.NewLine +
                    loadInfo.Warning + Environment.NewLine + Environment.NewLine +
                    "Review the configuration on the Settings page before flying.",
                    "VELVENO configuration recovered",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
            started = true;
            // The form is created only after the dialog, so it receives the settings exactly as
            // loaded.
            runtime = new MainForm(settings);
            runtime.RuntimeStateChanged += Runtime_RuntimeStateChanged;
            runtime.ShadowType = MetroFramework.Forms.MetroForm.MetroFormShadowType.None;
            runtime.ShowInTaskbar = false;
            // Zero opacity, no taskbar entry and bounds far off-screen keep the form invisible
            // while it is briefly shown.
            runtime.Opacity = 0;
            runtime.StartPosition = FormStartPosition.Manual;
            runtime.SetBounds(-32000, -32000, 1, 1);
            // Show followed by Hide creates the window handle; without a handle, the later
            // BeginInvoke and Invoke calls on the form would throw.
            runtime.Show();
            runtime.Hide();
            // The host sends through the form, asks the controller whether NORRIDOR is connected,
            // builds context from RemoteSnapshot and runs requests through ExecuteRemoteAsync; the
            // log callback passes an empty detail when there is no error.
            remoteHost = new RemoteVelvenoHost(runtime.RemoteSend, () => NorridorConnected, RemoteSnapshot,
                ExecuteRemoteAsync, (message, error) =>
                {
                    if (error == null) UiDiagnosticsLog.Write(message, "");
                    else UiDiagnosticsLog.Write(message, error);
                }, null);
            runtime.RemoteLine += RemoteLineReceived;
            // A Windows Forms timer fires on the UI thread, so each remoteHost.Tick runs on the
            // same thread as the form.
            remoteTimer = new System.Windows.Forms.Timer { Interval = 500 };
            remoteTimer.Tick += (_, __) => remoteHost.Tick();
            remoteTimer.Start();
        }

        /// <summary>
        /// Forwards the form's state change so UI consumers subscribe only to this controller.
        /// </summary>
        private void Runtime_RuntimeStateChanged(object sender, EventArgs e)
        {
            SnapshotChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RemoteLineReceived(string line)
        {
            // Only lines that start with the exact, case-sensitive prefix are treated as remote
            // requests; null lines, other lines and anything after Dispose are dropped.
            if (disposed || line == null || !line.StartsWith(
                "addon=VELVENO.REMOTE;;;;V1|", StringComparison.Ordinal)) return;
            try
            {
                // The async lambda runs as a fire-and-forget delegate on the form's thread, so
                // ReceiveAsync and everything it calls run there; its own try/catch logs failures
                // because nothing awaits it.
                runtime.BeginInvoke(new Action(async () =>
                {
                    try { await remoteHost.ReceiveAsync(line); }
                    catch (Exception ex) { UiDiagnosticsLog.Write("Remote VELVENO message", ex); }
                }));
            }
            catch (InvalidOperationException)
            {
                // The runtime may close between the socket callback and marshalling.
            }
        }

        /// <summary>
        /// Combines the runtime's snapshot with the controller's fields and the last configuration
        /// load info; the schema version is 0 when no load info exists.
        /// </summary>
        public VelvenoRuntimeSnapshot Snapshot()
        {
            var snapshot = runtime.CreateRuntimeSnapshot();
            snapshot.PortalActionBusy = portalActionBusy;
            snapshot.PortalActionStatus = portalActionStatus;
            snapshot.SelectedWorkspace = selectedWorkspace;
            snapshot.AuthenticatedPortalAccount = authenticatedPortalAccount;
            snapshot.CheckedOutRegistration = checkedOutRegistration;
            snapshot.CheckoutExpiresUtc = checkoutExpiresUtc;
            snapshot.HasActivePortalCheckout = hasActivePortalCheckout;
            snapshot.SituationLoadStage = situationLoadStage;
            snapshot.SituationLoadCompleted = situationLoadCompleted;
            snapshot.SituationLoadTotal = situationLoadTotal;
            snapshot.SituationCatalogueVersion = situationCatalogueVersion;
            snapshot.SituationCatalogueSource = situationCatalogueSource;
            snapshot.SituationCaptureFile = situationCaptureFile;
            snapshot.SituationCaptureDuration = situationCaptureDuration;
            var loadInfo = settingsService.LastLoadInfo;
            snapshot.ConfigurationPath = loadInfo?.ConfigurationPath;
            snapshot.ConfigurationSchemaVersion = loadInfo?.SchemaVersion ?? 0;
            snapshot.ConfigurationStatus = loadInfo?.Status;
            snapshot.ConfigurationWarning = loadInfo?.Warning;

            // A running portal action overrides the runtime's portal state, so the UI shows
            // Processing for its whole duration.
            if (portalActionBusy)
            {
                snapshot.PortalState = OperationsStatusState.Processing;
            }

            if (snapshot.PortalAuthorized)
            {
                // When authorized, a refresh starts at most every 10 seconds. For example, with
                // the last check at 12:00:00, a call at 12:00:09 skips it and one at 12:00:10
                // starts it. The refresh is not awaited, so this snapshot still has the old
                // values, and the new ones arrive through SnapshotChanged.
                if (DateTime.UtcNow - workspaceLastCheckedUtc >= TimeSpan.FromSeconds(10))
                {
                    RefreshPortalWorkspaceAsync();
                }
            }
            else
            {
                // The fields themselves are reset, not only the snapshot, so RemoteSnapshot and
                // later snapshots also show the lost authorization.
                selectedWorkspace = "Authorization required";
                authenticatedPortalAccount = "";
                snapshot.SelectedWorkspace = selectedWorkspace;
                snapshot.AuthenticatedPortalAccount = "";
            }

            return snapshot;
        }

        /// <summary>
        /// Each call loads the settings again from the settings service.
        /// </summary>
        public VelvenoUiSettings Settings()
        {
            return settingsService.Load();
        }

        /// <summary>
        /// Builds the context that remote callers echo back and that ExecuteRemoteAsync and
        /// ValidateRemoteContext compare against; GpsStatus is "Off" whenever GPS interference is
        /// disabled.
        /// </summary>
        private RemoteMessage RemoteSnapshot()
        {
            var response = runtime.RemoteContext();
            response.Workspace = selectedWorkspaceId?.ToString();
            response.WorkspaceName = selectedWorkspace;
            response.CheckedOut = checkedOutRegistration;
            response.Gps = Settings().GpsInterferenceEnabled;
            response.GpsStatus = response.Gps ? runtime.RemoteGpsStatus : "Off";
            response.Busy = portalActionBusy;
            // Authorization is read from a fresh runtime snapshot instead of Snapshot(), which
            // would change the workspace fields or start a refresh.
            response.Authorized = runtime.CreateRuntimeSnapshot().PortalAuthorized;
            return response;
        }

        /// <summary>
        /// Dispatches one remote request by its Action. Results are written back into the request
        /// object, and exceptions report failure to the host.
        /// </summary>
        private async Task ExecuteRemoteAsync(RemoteMessage request)
        {
            var current = RemoteSnapshot();
            // Every remote action first requires NORRIDOR to be connected and the caller's view of the
            // workspace, flight, fleet, registration and checkout to match the current one
            // exactly. A stale request is rejected before anything changes.
            if (!NorridorConnected || current.Workspace != request.Workspace ||
                current.FlightId != request.FlightId || current.FleetId != request.FleetId ||
                current.Registration != request.Registration ||
                current.CheckedOut != request.CheckedOut)
                throw new InvalidOperationException("Remote aircraft context changed. Refresh before retrying.");
            // GPS is handled before the authorization check, so it works without portal
            // authorization. The previous and edited settings come from two separate loads.
            if (request.Action == "GPS")
            {
                var previous = Settings();
                var settings = Settings();
                settings.GpsInterferenceEnabled = request.Gps;
                if (!ApplySettings(settings, previous).IsValid)
                    throw new InvalidOperationException("GPS setting validation failed.");
                return;
            }
            // Every action below GPS requires portal authorization.
            if (!current.Authorized) throw new InvalidOperationException("Portal authorization required.");
            // LIST sorts by registration and then fleet id and returns pages of 10.
            if (request.Action == "LIST")
            {
                var aircraft = (await PortalAircraftAsync()).OrderBy(x => x.Registration)
                    .ThenBy(x => x.FleetId).ToArray();
                // Checked again after the await, because the context can change while the list is
                // being fetched.
                ValidateRemoteContext(request);
                // The page is clamped to the range from 0 to the last page. With 23 aircraft the
                // last page is (23-1)/10 = 2, so a request for page 5 becomes 2 and page -1
                // becomes 0. With no aircraft, (0-1)/10 truncates to 0.
                request.Page = Math.Max(0, Math.Min(
                    request.Page, Math.Max(0, (aircraft.Length - 1) / 10)));
                request.Total = aircraft.Length;
                request.Aircraft = aircraft.Skip(request.Page * 10).Take(10).Select(x => new RemoteAircraft
                {
                    FleetId = x.FleetId,
                    Registration = x.Registration,
                    Location = x.LocationIcao,
                    Eligible = AircraftCloudSyncForm.CanSynchronize(x)
                }).ToArray();
            }
            else if (request.Action == "PREPARE_RETURN")
            {
                // PREPARE_RETURN only fills in the target and description fields for confirmation;
                // nothing is captured or uploaded. Because it runs as a portal action, it fails
                // while another action is running.
                await RunPortalActionAsync("Checking aircraft return eligibility…",
                    async () =>
                    {
                        var selected = await ResolveCheckInAircraftAsync();
                        ValidateRemoteContext(request);
                        request.TargetFleet = selected.FleetId;
                        request.TargetRegistration = selected.Registration;
                        // Personal aircraft only get their state uploaded; other ownerships also
                        // have custody released.
                        request.ReturnDescription = string.Equals(selected.Ownership, "Personal",
                            StringComparison.OrdinalIgnoreCase)
                            ? "The current NORRIDOR state will be saved and uploaded to your personal aircraft."
                            : "The current NORRIDOR state will be saved and uploaded, and aircraft custody released.";
                        if (!string.IsNullOrWhiteSpace(SelectedAircraftStand))
                            request.ReturnDescription += " Recorded stand " +
                                SelectedAircraftStand + " will be retained.";
                    });
            }
            else if (request.Action == "LOAD")
            {
                // The match uses fleet id plus normalized registration, so formatting differences
                // such as case or dashes do not matter; SingleOrDefault throws if more than one
                // aircraft matches.
                var aircraft = (await PortalAircraftAsync()).SingleOrDefault(x =>
                    x.FleetId == request.TargetFleet && NormalizeRegistration(x.Registration)
                    == NormalizeRegistration(request.TargetRegistration));
                if (!AircraftCloudSyncForm.CanSynchronize(aircraft))
                    throw new RemoteRequestException("This aircraft is no longer available for checkout.");
                // The request is passed as expected, so SyncAircraftAsync fetches the aircraft and
                // checks its context again inside the portal action.
                await SyncAircraftAsync(aircraft, request);
            }
            else if (request.Action == "RETURN")
            {
                // No parking id is passed here; CaptureAndReturnAircraftAsync derives it from
                // request.Parking when the aircraft needs a stand.
                await CaptureAndReturnAircraftAsync(request.Reason, null, request);
            }
            else throw new InvalidOperationException("Unsupported remote action.");
        }

        /// <summary>
        /// The runtime applies the settings only when Save reports them valid; an invalid result is
        /// returned unchanged for the caller to show.
        /// </summary>
        public SettingsApplyResult ApplySettings(
            VelvenoUiSettings settings, VelvenoUiSettings previous)
        {
            var result = settingsService.Save(settings, previous);
            if (result.IsValid)
            {
                runtime.ApplyUiSettings(settings, result);
            }
            return result;
        }

        public Task AuthorizePortalAsync()
        {
            return RunPortalActionAsync("Waiting for browser approval…", async () =>
            {
                await runtime.AuthorizePortalFromModernUiAsync();
                // force skips the 10-second window, but the refresh is still skipped if another
                // refresh holds its gate.
                await RefreshPortalWorkspaceAsync(true);
                portalActionStatus = "Portal authorization completed.";
            });
        }

        public Task SyncAircraftStateAsync()
        {
            return RunPortalActionAsync("Synchronizing model and situation…", async () =>
            {
                // Checked inside the action, so the failure message becomes the portal status.
                if (!runtime.IsNorridorConnected)
                {
                    throw new InvalidOperationException("Connect VELVENO to NORRIDOR before synchronizing an aircraft.");
                }

                var sync = await runtime.SyncPortalAircraftFromModernUiAsync(UpdateSituationProgress);
                // The checkout is recorded before the situation loads, so it stays recorded even
                // if the load then fails.
                SetCheckout(sync.ActiveAircraft);
                var situation = await runtime.LoadDownloadedSituationAsync(sync.Files,
                    UpdateSituationProgress);
                RecordSituationResult(situation);
                // The registration is adopted before ACARS is reset.
                runtime.AdoptPortalAircraftRegistration(sync.ActiveAircraft.Registration);
                runtime.ResetAcarsAfterPortalAircraftSync();
                portalActionStatus = sync.ActiveAircraft.Registration +
                    " synchronized and loaded into NORRIDOR. ACARS has been reset.";
            });
        }

        public Task UploadAircraftStateAsync(string situationPath)
        {
            return RunPortalActionAsync("Uploading aircraft state…", async () =>
            {
                var aircraft = await runtime.UploadPortalSituationFromModernUiAsync(situationPath);
                SetCheckout(aircraft);
                // Upload keeps the checkout; only the return paths clear it.
                portalActionStatus = aircraft.Registration + " state uploaded. The aircraft remains checked out.";
            });
        }

        public Task<List<PortalAircraftOption>> PortalAircraftAsync()
        {
            return runtime.GetPortalAircraftAsync();
        }

        /// <summary>
        /// Besides listing the workspaces, this updates the selected workspace and its check
        /// timestamp.
        /// </summary>
        public async Task<List<PortalWorkspaceOption>> PortalWorkspacesAsync()
        {
            var workspaces = await runtime.GetPortalWorkspacesAsync();
            UpdateSelectedWorkspace(workspaces);
            return workspaces;
        }

        private async Task RefreshPortalWorkspaceAsync(bool force = false)
        {
            // When not forced, this repeats the 10-second check from Snapshot, so calls that run
            // close together do not refresh twice.
            if (!force && DateTime.UtcNow - workspaceLastCheckedUtc < TimeSpan.FromSeconds(10))
                return;
            // A zero timeout makes this non-blocking: if a refresh is already running, this call
            // returns at once instead of queuing.
            if (!await workspaceRefreshGate.WaitAsync(0)) return;
            try
            {
                var account = await runtime.GetAuthenticatedPortalAccountAsync();
                authenticatedPortalAccount = (account ?? "").Trim();
                // Workspaces are read before aircraft because a workspace change clears
                // explicitPortalFleetId, which RefreshActiveCheckout then uses.
                var workspaces = await runtime.GetPortalWorkspacesAsync();
                UpdateSelectedWorkspace(workspaces);
                var aircraft = await runtime.GetPortalAircraftAsync();
                RefreshActiveCheckout(aircraft);
                SnapshotChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (InvalidOperationException)
            {
                selectedWorkspace = "Authorization required";
                authenticatedPortalAccount = "";
                workspaceLastCheckedUtc = DateTime.UtcNow;
            }
            catch (Exception error)
            {
                // Other failures also wait 10 seconds. A known workspace name is kept, and only a
                // blank name or "Authorization required" changes to "Temporarily unavailable".
                workspaceLastCheckedUtc = DateTime.UtcNow;
                UiDiagnosticsLog.Write("Portal workspace refresh failed", error);
                if (string.IsNullOrWhiteSpace(selectedWorkspace) ||
                    string.Equals(selectedWorkspace, "Authorization required",
                        StringComparison.OrdinalIgnoreCase))
                    selectedWorkspace = "Temporarily unavailable";
            }
            finally { workspaceRefreshGate.Release(); }
        }

        /// <summary>
        /// Picks the first workspace marked current; it falls back to "Not selected" when there is
        /// none, or to "Personal" or "Team" when the name is blank.
        /// </summary>
        private void UpdateSelectedWorkspace(IEnumerable<PortalWorkspaceOption> workspaces)
        {
            var current = workspaces?.FirstOrDefault(x => x.IsCurrent);
            var previousWorkspaceId = selectedWorkspaceId;
            selectedWorkspaceId = current?.TeamId;
            selectedWorkspace = current == null
                ? "Not selected"
                : string.IsNullOrWhiteSpace(current.Name)
                    ? current.IsPersonal ? "Personal" : "Team"
                    : current.Name.Trim();
            // Each call counts as a successful check, which is how a successful refresh moves the
            // 10-second window.
            workspaceLastCheckedUtc = DateTime.UtcNow;
            // A switch from no id to an id counts as a change too, so the first selection also
            // notifies the runtime. A list without a current workspace clears the id but does not
            // notify.
            if (current != null && previousWorkspaceId != selectedWorkspaceId)
            {
                // Register selection has no independent lifetime. The new workspace
                // owns the available register list and NORRIDOR must follow it once.
                explicitPortalFleetId = null;
                selectedPortalAircraft = null;
                runtime?.NotifyPortalWorkspaceChanged(current.TeamId, selectedWorkspace);
            }
        }

        private void RefreshActiveCheckout(IEnumerable<PortalAircraftOption> aircraft)
        {
            // A synchronization is authoritative for its checkout; never let a
            // concurrent poll clear the SYNC result because its registration read
            // was taken just before, or during, the transaction.
            if (portalActionBusy) return;
            // The explicit fleet id from the last sync takes part in the resolution, together with
            // the aircraft the runtime reports.
            var active = PortalAircraftSelection.Resolve(
                aircraft, explicitPortalFleetId, runtime.CreateRuntimeSnapshot().Aircraft);
            if (active != null)
            {
                selectedPortalAircraft = active;
                checkedOutRegistration = active.Registration ?? "";
                // Only Global aircraft keep an expiry; for every other ownership it is null.
                checkoutExpiresUtc = string.Equals(active.Ownership, "Global",
                    StringComparison.OrdinalIgnoreCase) ? active.ExpiresUtc : null;
                hasActivePortalCheckout = IsActivePortalCheckout(active);
                return;
            }

            // When nothing resolves, all checkout fields are cleared together so they never
            // describe different aircraft.
            hasActivePortalCheckout = false;
            checkedOutRegistration = "";
            checkoutExpiresUtc = null;
            selectedPortalAircraft = null;
        }

        /// <summary>
        /// Counts only non-personal aircraft held by the current user. A Global aircraft also needs
        /// no expiry or a future one. For example, a Global aircraft that expired an hour ago is
        /// inactive, while a non-Global one with the same past expiry is still active.
        /// </summary>
        private static bool IsActivePortalCheckout(PortalAircraftOption aircraft)
        {
            return aircraft != null && !aircraft.IsPersonal && !string.Equals(
                aircraft.Ownership, "Personal", StringComparison.OrdinalIgnoreCase)
                && aircraft.HeldByCurrentUser && (!string.Equals(aircraft.Ownership, "Global",
                StringComparison.OrdinalIgnoreCase) || !aircraft.ExpiresUtc.HasValue
                || aircraft.ExpiresUtc.Value > DateTime.UtcNow);
        }

        /// <summary>
        /// Checks out the aircraft and loads its situation into NORRIDOR; expected is set only for
        /// remote LOAD requests.
        /// </summary>
        public Task SyncAircraftAsync(PortalAircraftOption aircraft, RemoteMessage expected = null)
        {
            return RunPortalActionAsync("Checking out and synchronizing aircraft…", async () =>
            {
                if (!runtime.IsNorridorConnected)
                    throw new InvalidOperationException("Connect VELVENO to NORRIDOR before synchronizing an aircraft.");
                if (expected != null)
                {
                    ValidateRemoteContext(expected);
                    // The remote path replaces the caller's aircraft with a fresh portal copy and
                    // checks the context before and after that fetch.
                    var current = (await PortalAircraftAsync()).SingleOrDefault(
                        x => x.FleetId == expected.TargetFleet &&
                            NormalizeRegistration(x.Registration) ==
                            NormalizeRegistration(expected.TargetRegistration));
                    if (!AircraftCloudSyncForm.CanSynchronize(current))
                        throw new RemoteRequestException("Aircraft checkout eligibility changed.");
                    aircraft = current;
                    ValidateRemoteContext(expected);
                }

                var sync = await runtime.CheckoutAndSyncPortalAircraftAsync(aircraft, UpdateSituationProgress);
                selectedPortalAircraft = sync.SelectedAircraft;
                // Pinning the fleet id makes later refreshes and check-in resolve to this aircraft
                // until a return or a workspace change clears it.
                explicitPortalFleetId = selectedPortalAircraft.FleetId;
                checkedOutRegistration = selectedPortalAircraft.Registration ?? "";
                checkoutExpiresUtc = string.Equals(selectedPortalAircraft.Ownership, "Global",
                    StringComparison.OrdinalIgnoreCase) ? selectedPortalAircraft.ExpiresUtc : null;
                hasActivePortalCheckout = IsActivePortalCheckout(selectedPortalAircraft);
                var situation = await runtime.LoadDownloadedSituationAsync(sync.Files,
                    UpdateSituationProgress);
                RecordSituationResult(situation);
                // The checkout fields are set before the situation load, so a failed load still
                // leaves the checkout visible.
                runtime.AdoptPortalAircraftRegistration(selectedPortalAircraft.Registration);
                runtime.ResetAcarsAfterPortalAircraftSync();
                portalActionStatus = selectedPortalAircraft.Registration +
                    " synchronized and sent to NORRIDOR. ACARS has been reset.";
            });
        }

        /// <summary>
        /// Reports false before Start and after the form reference is gone.
        /// </summary>
        public bool NorridorConnected => runtime?.IsNorridorConnected ?? false;

        /// <summary>
        /// Progress callback used by sync and capture. Negative counts are clamped to 0, and the
        /// status reads like "Mapping · 3/10", or "Mapping…" when total is 0. Invariant culture
        /// keeps the digits the same under every locale.
        /// </summary>
        private void UpdateSituationProgress(string stage, int completed, int total)
        {
            situationLoadStage = stage ?? "Working";
            situationLoadCompleted = Math.Max(0, completed);
            situationLoadTotal = Math.Max(0, total);
            portalActionStatus = situationLoadStage + (situationLoadTotal > 0
                ? " · " + situationLoadCompleted.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "/" + situationLoadTotal.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : "…");
        }

        private void RecordSituationResult(NorridorSituationLoadResult result)
        {
            // A null result keeps the previous progress and catalogue values.
            if (result == null) return;
            situationCatalogueVersion = result.CatalogueVersion ?? "";
            situationCatalogueSource = result.CatalogueSource ?? "";
            situationLoadStage = "Loaded successfully";
            // Completed and total are both set to the mapped count, so the progress shows as
            // finished.
            situationLoadCompleted = result.MappedVariableCount;
            situationLoadTotal = result.MappedVariableCount;
        }

        public async Task RefreshSelectedAircraftAsync()
        {
            // Without a selected aircraft there is nothing to revalidate.
            if (selectedPortalAircraft == null) return;
            selectedPortalAircraft = await runtime.ValidatePortalAircraftAsync(selectedPortalAircraft);
        }

        public async Task<PortalAircraftOption> ResolveCheckInAircraftAsync()
        {
            // The result is stored as the selected aircraft, so later parking lookups and returns
            // use it.
            var selected = PortalAircraftSelection.RequireMatch(
                await runtime.GetPortalAircraftAsync(), explicitPortalFleetId,
                runtime.CreateRuntimeSnapshot().Aircraft);
            selectedPortalAircraft = selected;
            return selectedPortalAircraft;
        }

        /// <summary>
        /// Keeps only letters and digits in upper case; for example "n-123ab" becomes "N123AB", and
        /// null becomes an empty string.
        /// </summary>
        private static string NormalizeRegistration(string value)
        {
            return new string((value ?? "").Where(char.IsLetterOrDigit).ToArray())
                .ToUpperInvariant();
        }

        /// <summary>
        /// Returns null when no stand is needed, either because the aircraft is personal or because
        /// it already has a stand; otherwise it lists positions for its fleet. The aircraft is
        /// revalidated first, so that decision uses current portal data.
        /// </summary>
        public async Task<PortalParkingResult> PortalParkingPositionsAsync()
        {
            if (selectedPortalAircraft == null)
                throw new InvalidOperationException("Select and synchronize an aircraft first.");
            await RefreshSelectedAircraftAsync();
            return string.Equals(selectedPortalAircraft.Ownership, "Personal",
                StringComparison.OrdinalIgnoreCase) ||
                !string.IsNullOrWhiteSpace(selectedPortalAircraft.CurrentStand)
                ? null
                : await runtime.GetPortalParkingPositionsAsync(selectedPortalAircraft.FleetId);
        }

        public string SelectedAircraftLocation => selectedPortalAircraft?.LocationIcao;
        public string SelectedAircraftStand => selectedPortalAircraft?.CurrentStand;

        public Task CaptureAndReturnAircraftAsync(string reason, string parkingPositionId,
            RemoteMessage expected = null, PortalAircraftOption target = null)
        {
            return RunPortalActionAsync("Capturing current NORRIDOR state…", async () =>
            {
                // The reason is checked before any portal call, so a blank reason fails without
                // side effects.
                reason = RequireReturnReason(reason);
                if (expected != null) ValidateRemoteContext(expected);
                // Precedence: an explicit target is revalidated; otherwise the check-in aircraft
                // is resolved when none is selected, or the selected one is revalidated.
                var selected = target != null
                    ? await runtime.ValidatePortalAircraftAsync(target)
                    : (selectedPortalAircraft == null
                        ? await ResolveCheckInAircraftAsync()
                        : await runtime.ValidatePortalAircraftAsync(selectedPortalAircraft));
                if (expected != null)
                {
                    ValidateRemoteContext(expected);
                    // The remote caller confirmed a specific aircraft, so a different fleet or
                    // normalized registration stops the return.
                    if (selected.FleetId != expected.TargetFleet ||
                        NormalizeRegistration(selected.Registration) != NormalizeRegistration(
                            expected.TargetRegistration)) throw new InvalidOperationException("Aircraft checkout changed.");
                    var parking = await PortalParkingPositionsAsync();
                    if (parking != null)
                    {
                        // The stand is matched case-insensitively against the trimmed text. Zero
                        // or several matches stop the return before anything is captured, which
                        // keeps the message's "nothing uploaded" true.
                        var matches = parking.Positions.Where(p => string.Equals(p.Stand,
                            expected.Parking?.Trim(), StringComparison.OrdinalIgnoreCase)).ToArray();
                        if (matches.Length != 1) throw new RemoteRequestException(
                            "Enter a valid, unambiguous stand at " + parking.Icao +
                            ". No aircraft state was uploaded.");
                        parkingPositionId = matches[0].Id;
                    }
                    // Checked a last time after the parking await, just before state is captured.
                    ValidateRemoteContext(expected);
                }
                // Cleared before capturing, so a failed capture never shows the previous file or
                // duration.
                situationCaptureFile = "";
                situationCaptureDuration = null;
                var capture = await runtime.CaptureCurrentSituationAsync(
                    selected, UpdateSituationProgress);
                situationCatalogueVersion = capture.CatalogueVersion ?? "";
                situationCatalogueSource = capture.CatalogueSource ?? "";
                situationCaptureFile = capture.SituationPath ?? "";
                situationCaptureDuration = capture.Duration;
                situationLoadStage = "Uploading captured state";
                // Uploads the captured file as the return. The checkout fields below are cleared
                // only after this succeeds; on failure they stay as they were.
                await runtime.ReturnPortalAircraftFromModernUiAsync(
                    selected, capture.SituationPath, reason, parkingPositionId);
                portalActionStatus = selected.Registration + " checked in at " +
                    (selected.LocationIcao ?? "recorded location") +
                    (string.IsNullOrWhiteSpace(selected.CurrentStand)
                        ? "" : " " + selected.CurrentStand) +
                    " · " + Path.GetFileName(capture.SituationPath);
                selectedPortalAircraft = null;
                explicitPortalFleetId = null;
                checkedOutRegistration = "";
                checkoutExpiresUtc = null;
                hasActivePortalCheckout = false;
            });
        }

        /// <summary>
        /// Returns using an existing situation file instead of capturing one. A personal aircraft
        /// stays selected and checked out afterwards; any other is released and its checkout fields
        /// are cleared.
        /// </summary>
        public Task ReturnAircraftAsync(string situationPath, string reason,
            string parkingPositionId, PortalAircraftOption target = null)
        {
            return RunPortalActionAsync("Uploading state and returning aircraft…", async () =>
            {
                reason = RequireReturnReason(reason);
                var selected = target != null
                    ? await runtime.ValidatePortalAircraftAsync(target)
                    : (selectedPortalAircraft == null
                        ? await ResolveCheckInAircraftAsync()
                        : await runtime.ValidatePortalAircraftAsync(selectedPortalAircraft));
                selectedPortalAircraft = selected;
                await runtime.ReturnPortalAircraftFromModernUiAsync(selectedPortalAircraft,
                    situationPath, reason, parkingPositionId);
                portalActionStatus = string.Equals(selectedPortalAircraft.Ownership,
                    "Personal", StringComparison.OrdinalIgnoreCase)
                    ? selectedPortalAircraft.Registration + " state synchronized."
                    : selectedPortalAircraft.Registration + " checked in and released.";
                if (!string.Equals(selectedPortalAircraft.Ownership, "Personal",
                    StringComparison.OrdinalIgnoreCase))
                {
                    selectedPortalAircraft = null;
                    explicitPortalFleetId = null;
                    checkedOutRegistration = "";
                    checkoutExpiresUtc = null;
                    hasActivePortalCheckout = false;
                }
            });
        }

        /// <summary>
        /// Trims the reason and rejects an empty result; the trimmed text is what gets sent.
        /// </summary>
        private static string RequireReturnReason(string reason)
        {
            var trimmed = (reason ?? "").Trim();
            if (trimmed.Length == 0)
                throw new InvalidOperationException("Enter an aircraft return reason before continuing check-in.");
            return trimmed;
        }

        /// <summary>
        /// Same comparison as at the top of ExecuteRemoteAsync, but it throws
        /// RemoteRequestException; callers run it after each await that could let the context move.
        /// </summary>
        private void ValidateRemoteContext(RemoteMessage expected)
        {
            var current = RemoteSnapshot();
            if (!NorridorConnected || current.Workspace != expected.Workspace ||
                current.FlightId != expected.FlightId || current.FleetId != expected.FleetId ||
                current.Registration != expected.Registration ||
                current.CheckedOut != expected.CheckedOut)
                throw new RemoteRequestException(
                    "Flight or aircraft context changed. Refresh and confirm again.");
        }

        /// <summary>
        /// Runs one portal action at a time. A zero-timeout wait makes a second action fail at once
        /// instead of queuing behind the first.
        /// </summary>
        private async Task RunPortalActionAsync(string workingStatus, Func<Task> action)
        {
            if (!await portalActionGate.WaitAsync(0))
            {
                throw new InvalidOperationException("Another portal action is already running.");
            }

            portalActionBusy = true;
            // If the action sets no status of its own, as PREPARE_RETURN does not, this working
            // text stays as the final status.
            portalActionStatus = workingStatus;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                // The exception message becomes the visible status, and the bare throw rethrows
                // the same exception to the caller.
                portalActionStatus = ex.Message;
                throw;
            }
            finally
            {
                // The busy flag is cleared before the gate is released, so a new action cannot
                // start while the flag still reads true.
                portalActionBusy = false;
                portalActionGate.Release();
            }
        }

        /// <summary>
        /// A null aircraft clears the checkout. This does not change selectedPortalAircraft or
        /// explicitPortalFleetId.
        /// </summary>
        private void SetCheckout(CheckedOutAircraft aircraft)
        {
            checkedOutRegistration = aircraft?.Registration ?? "";
            checkoutExpiresUtc = string.Equals(aircraft?.Ownership, "Global",
                StringComparison.OrdinalIgnoreCase) ? aircraft?.ExpiresUtc : null;
            hasActivePortalCheckout = aircraft != null;
        }

        public void Shutdown()
        {
            // Runs only once, whether it is called directly or from Dispose.
            if (shutdown) return;
            shutdown = true;
            UiDiagnosticsLog.Write("Runtime shutdown", "Starting");
            try
            {
                if (runtime != null && !runtime.IsDisposed)
                {
                    runtime.RuntimeStateChanged -= Runtime_RuntimeStateChanged;
                    // Close runs on the form's own thread; Invoke waits until it has finished.
                    if (runtime.InvokeRequired)
                    {
                        runtime.Invoke(new Action(() => runtime.Close()));
                    }
                    else
                    {
                        runtime.Close();
                    }
                }
                UiDiagnosticsLog.Write("Runtime shutdown", "Complete");
            }
            catch (Exception ex)
            {
                // Shutdown failures are logged and not thrown, so Dispose can still release the
                // gate.
                UiDiagnosticsLog.Write("Runtime shutdown failed", ex);
            }
        }

        /// <summary>
        /// The remote host and timer are stopped and RemoteLine is unhooked before the form closes,
        /// so no tick or remote line reaches a closing form; the action gate is disposed last.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            remoteHost?.Dispose();
            remoteTimer?.Stop();
            remoteTimer?.Dispose();
            if (runtime != null) runtime.RemoteLine -= RemoteLineReceived;
            Shutdown();
            portalActionGate.Dispose();
        }

        private MainForm runtime;
        private RemoteVelvenoHost remoteHost;
        private System.Windows.Forms.Timer remoteTimer;
        private readonly VelvenoSettingsService settingsService = new VelvenoSettingsService();
        /// <summary>
        /// Held for the full length of one RunPortalActionAsync call.
        /// </summary>
        private readonly SemaphoreSlim portalActionGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Lets only one workspace refresh run at a time; other callers skip instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim workspaceRefreshGate = new SemaphoreSlim(1, 1);
        private bool started;
        private bool shutdown;
        private bool disposed;
        private string portalActionStatus = "Authorize the planning portal to synchronize aircraft files.";
        private string authenticatedPortalAccount = "";
        private string selectedWorkspace = "Authorization required";
        /// <summary>
        /// MinValue makes the first authorized Snapshot start a refresh at once.
        /// </summary>
        private DateTime workspaceLastCheckedUtc = DateTime.MinValue;
        private string checkedOutRegistration = "";
        private DateTime? checkoutExpiresUtc;
        /// <summary>
        /// Volatile because it is written by portal actions and read by Snapshot and
        /// RefreshActiveCheckout.
        /// </summary>
        private volatile bool portalActionBusy;
        private Guid? selectedWorkspaceId;
        private string situationLoadStage = "Not requested";
        private int situationLoadCompleted;
        private int situationLoadTotal;
        private string situationCatalogueVersion = "";
        private string situationCatalogueSource = "";
        private string situationCaptureFile = "";
        private TimeSpan? situationCaptureDuration;
        private volatile bool hasActivePortalCheckout;
        private PortalAircraftOption selectedPortalAircraft;
        /// <summary>
        /// Set by sync and cleared by returns or a workspace change; while it is set, aircraft
        /// resolution prefers this fleet.
        /// </summary>
        private int? explicitPortalFleetId;
    }
}
