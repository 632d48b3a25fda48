/*
 * Relays ground-handling state between this application and peers over a line-based text channel.
 * Incoming lines enter through ObserveNorridorLine, which sends them to one of four places:
 * compact STATE3 updates go to a state receiver, company lines go to the company-selection logic,
 * OWNER lines drive authority tracking, and FUEL.READY events complete pending fuel waits.
 * Outgoing messages go through the send delegate supplied at construction. One lock object guards
 * all mutable state, and a stale or rejected state leads to a throttled baseline QUERY. A company
 * selection is proposed locally, or built from a nearest-airport fallback, and a received STATE
 * confirms it only when its authority matches the current state session and cycle.
 * RemoteGpsStatusMapper separately condenses free-text GPS interference status into a few display
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORRIDOR.Velveno.Core;
using Syvalia.GroundServices;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class OrchestrationLink
    {
        private const string Prefix = "addon=GROUND.HANDLING;;;;V1|";
        /// <summary>
        /// Single lock for the dictionaries, the state receiver and the company fields;
        /// StateDiagnostic and CompanyStatusChanged are raised while it is held in several paths,
        /// so their handlers run inside the lock.
        /// </summary>
        private readonly object gate = new object();
        private readonly Action<string> send;
        /// <summary>
        /// Each pending fuel preparation, keyed by its generated id, resolves true on a matching
        /// FUEL.READY event and false on cancel or on a reset that does not preserve operations.
        /// </summary>
        private readonly Dictionary<string, TaskCompletionSource<bool>> fuel = new Dictionary<string, TaskCompletionSource<bool>>();
        /// <summary>
        /// Session ids that a newer state session replaced; company STATE lines naming one of them
        /// are ignored.
        /// </summary>
        private readonly HashSet<string> retired = new HashSet<string>();
        private readonly GroundStateReceiver compactState = new GroundStateReceiver();
        private readonly GroundRecoveryRequests recovery = new GroundRecoveryRequests();
        /// <summary>
        /// Random per-instance id sent with each baseline QUERY and its diagnostic.
        /// </summary>
        private readonly string requesterId = "VELVENO-" + Guid.NewGuid().ToString("N");
        private string session;
        private DateTime lastStateQuery;
        private DateTime lastStateReceivedUtc;
        private readonly Func<DateTime> utcNow;
        private string currentSnapshot;
        /// <summary>
        /// Maps each announced owner id to its last revision and the local UTC time it was seen;
        /// entries 30 seconds old or more are pruned on each OWNER line.
        /// </summary>
        private readonly Dictionary<string, Tuple<long, DateTime>> owners = new Dictionary<string, Tuple<long, DateTime>>();
        /// <summary>
        /// Empty means no owner has been selected yet; an owner change counts only once this is
        /// non-empty.
        /// </summary>
        private string ownerId = "";
        /// <summary>
        /// Sends nothing when recovery.TryRequest refuses at the current time, which lets callers
        /// invoke it on every incoming line; reason and session are URI-escaped because the wire
        /// format is pipe-delimited. Every caller holds gate.
        /// </summary>
        private void RequestBaseline(string reason)
        {
            if (!recovery.TryRequest(utcNow())) return;
            lastStateQuery = utcNow();
            StateDiagnostic?.Invoke("Baseline query | requester=" + requesterId + " | reason=" + reason + " | session=" + compactState.Session + " | revision=" + compactState.Revision);
            send(Prefix + "QUERY|" + Guid.NewGuid().ToString("N") + "|" + requesterId + "|turnaround|" + Uri.EscapeDataString(reason) + "|" + Uri.EscapeDataString(compactState.Session) + "|" + compactState.Revision + "\n");
        }
        public event Action<string> StateDiagnostic;
        public string CurrentCycleId { get; private set; }
        public long CurrentRevision { get; private set; }
        public string CurrentMode { get; private set; }
        /// <summary>
        /// Yields null once the last accepted state is 10 seconds old or more; resets set
        /// lastStateReceivedUtc to MinValue, which makes it null at once.
        /// </summary>
        public string CurrentSnapshot { get { lock (gate) return utcNow() - lastStateReceivedUtc < TimeSpan.FromSeconds(10) ? currentSnapshot : null; } private set { currentSnapshot = value; } }
        /// <summary>
        /// The default clock is the wall time captured once plus a Stopwatch, so it advances
        /// steadily even if the system clock is adjusted; a supplied clock replaces it.
        /// </summary>
        public OrchestrationLink(Action<string> sendMessage, Func<DateTime> clock = null) { send = sendMessage; var origin = DateTime.UtcNow; var elapsed = System.Diagnostics.Stopwatch.StartNew(); utcNow = clock ?? (() => origin + elapsed.Elapsed); }
        /// <summary>
        /// Clears the state-tracking and company-confirmation fields, then, in a second lock,
        /// requests a baseline and finally sends a company REQUEST. With preserveOperations true,
        /// pending fuel waiters and the company generation survive, so a CompleteCompanyInit
        /// already in flight still counts as current.
        /// </summary>
        public void ResetSession(string ignored, bool publish = false, bool preserveOperations = false)
        {
            lock (gate)
            {
                ResetCompaniesForConnection(preserveOperations);
                compactState.Reset(); CurrentSnapshot = null; CurrentCycleId = null; CurrentMode = null; session = null; CurrentRevision = 0; retired.Clear(); recovery.Reset(); lastStateReceivedUtc = DateTime.MinValue; owners.Clear(); ownerId = ""; lastStateQuery = DateTime.UtcNow;
                // Waiters complete with false rather than being cancelled, so
                // WaitForFuelReadyAsync returns false instead of throwing.
                if (!preserveOperations) { foreach (var waiter in fuel.Values) waiter.TrySetResult(false); fuel.Clear(); }
            }
            lock (gate) RequestBaseline("connection reset");
            RequestCompanies();
        }
        public void ObserveNorridorLine(string line)
        {
            // Any non-STATE3 line, including company and unrelated lines, arriving 10 seconds or
            // more after the last accepted state invalidates the compact state; whether a query is
            // actually sent is left to RequestBaseline's throttle.
            if (line != null && !line.StartsWith(Prefix + "STATE3|", StringComparison.Ordinal) && utcNow() - lastStateReceivedUtc >= TimeSpan.FromSeconds(10)) lock (gate) { compactState.Invalidate(); RequestBaseline("state expired or missing"); }
            if (line != null && line.StartsWith(Prefix + "STATE3|", StringComparison.Ordinal))
            {
                lock (gate)
                {
                    GroundStateView view;
                    // Apply reports true only for an accepted update, in which case view carries
                    // the session, revision, header fields and items.
                    if (compactState.Apply(line, utcNow(), out view))
                    {
                        var recoveredAge = recovery.AgeSeconds(utcNow());
                        if (recoveredAge.HasValue)
                        {
                            StateDiagnostic?.Invoke("State recovered | seconds=" + recoveredAge.Value.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                        }
                        lastStateReceivedUtc = utcNow();
                        recovery.Reset();
                        // On a session change the old id is retired, so late company STATE lines
                        // from it are dropped.
                        if (session != null && session != view.Session) retired.Add(session);
                        session = view.Session; CurrentCycleId = view.Header[0]; CurrentRevision = view.Revision; CurrentMode = view.Header[2];
                        // The snapshot JSON leaves out items whose keys start with "replica-" and
                        // stamps t with the local clock at acceptance.
                        CurrentSnapshot = Newtonsoft.Json.JsonConvert.SerializeObject(new { v = 3, s = view.Session, c = CurrentCycleId, r = view.Revision, p = view.Header[1], m = CurrentMode, a = view.Header[5], t = utcNow(), i = view.Items.Where(p => !p.Key.StartsWith("replica-", StringComparison.Ordinal)).ToDictionary(p => p.Key, p => p.Value) });
                        // A company STATE that arrived before its session or cycle became current
                        // is retried here.
                        ApplyPendingCompanyState();
                    }
                    else if (!compactState.Known)
                    {
                        // A rejected line only clears the snapshot and requests a baseline when
                        // the receiver no longer holds a known state; otherwise the rejection is
                        // silent.
                        StateDiagnostic?.Invoke("State rejected | reason=" + compactState.LastDiagnostic + " | session=" + compactState.Session + " | revision=" + compactState.Revision);
                        CurrentSnapshot = null;
                        RequestBaseline(compactState.LastDiagnostic);
                    }
                    // STATE3 lines stop here whether or not they were accepted, so they never
                    // reach company or OWNER parsing.
                    return;
                }
            }
            if (ObserveCompanyLine(line)) return;
            // Lines longer than 32768 characters or without the prefix are dropped before
            // splitting.
            if (line == null || line.Length > 32768 || !line.StartsWith(Prefix, StringComparison.Ordinal)) return;
            string[] parts;
            // A malformed percent escape throws UriFormatException, which discards the whole line.
            try { parts = line.Substring(Prefix.Length).Trim().Split('|').Select(Uri.UnescapeDataString).ToArray(); }
            catch (UriFormatException) { return; }
            lock (gate)
            {
                if (parts.Length >= 3 && parts[0] == "OWNER")
                {
                    // An OWNER line with a non-numeric revision is ignored before owners is
                    // touched.
                    long revision; if (!long.TryParse(parts[2], out revision)) return;
                    owners[parts[1]] = Tuple.Create(revision, DateTime.UtcNow);
                    foreach (var key in owners.Where(p => DateTime.UtcNow - p.Value.Item2 >= TimeSpan.FromSeconds(30)).Select(p => p.Key).ToArray()) owners.Remove(key);
                    // Only owners with revision 2 or more qualify; the highest revision wins and
                    // ties go to the ordinally smallest id. Example: {A:3, B:3, C:1} selects A,
                    // while {C:1} alone selects "".
                    var selected = owners.Where(p => p.Value.Item1 >= 2).OrderByDescending(p => p.Value.Item1).ThenBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key).FirstOrDefault() ?? "";
                    // Switching from a known owner to another one, or to none, discards the
                    // compact state and snapshot and forces a baseline; the first selection made
                    // from empty does not.
                    if (ownerId.Length > 0 && selected != ownerId)
                    {
                        compactState.Invalidate(); CurrentSnapshot = null; lastStateReceivedUtc = DateTime.MinValue; recovery.Reset();
                        StateDiagnostic?.Invoke("Authority owner changed; baseline recovery required.");
                        RequestBaseline("owner changed");
                    }
                    ownerId = selected;
                }
                else if (parts.Length >= 4 && parts[0] == "EVENT" && parts[2] == "FUEL.READY" && fuel.TryGetValue(parts[3], out var waiter)) waiter.TrySetResult(true);
            }
        }
        /// <summary>
        /// The waiter is registered before FUEL.PREPARE is sent, so an immediate FUEL.READY finds
        /// it; RunContinuationsAsynchronously keeps awaiting code from running inline while
        /// ObserveNorridorLine holds gate.
        /// </summary>
        public string BeginFuelPreparation(StreamInfo stream, DateTime utcNow)
        {
            var id = "fuel-" + Guid.NewGuid().ToString("N");
            lock (gate) fuel[id] = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The utcNow parameter shadows the clock field, so this stamp comes from the caller.
            stream.FuelPreparationTime = utcNow;
            send(Prefix + "EVENT|2|FUEL.PREPARE|" + id + "\n");
            return id;
        }
        /// <summary>
        /// Returns false for an unknown id, on timeout, or when the waiter resolves false; a
        /// cancelled token makes the delay finish and then throws OperationCanceledException.
        /// </summary>
        public async Task<bool> WaitForFuelReadyAsync(string id, TimeSpan timeout, CancellationToken token)
        {
            TaskCompletionSource<bool> waiter;
            lock (gate) if (!fuel.TryGetValue(id, out waiter)) return false;
            var done = await Task.WhenAny(waiter.Task, Task.Delay(timeout, token)).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            return done == waiter.Task && await waiter.Task.ConfigureAwait(false);
        }
        /// <summary>
        /// A null id is treated as empty. The waiter resolves false and is removed, and
        /// FUEL.RELEASE is sent even when no waiter was known.
        /// </summary>
        public void CancelFuelPreparation(string id, StreamInfo stream = null)
        {
            lock (gate) { TaskCompletionSource<bool> waiter; if (fuel.TryGetValue(id ?? "", out waiter)) waiter.TrySetResult(false); fuel.Remove(id ?? ""); }
            send(Prefix + "EVENT|2|FUEL.RELEASE|" + Uri.EscapeDataString(id ?? "") + "\n");
            // The preparation time is cleared only while fuel has not actually started.
            if (stream != null && !stream.FuelStartTime.HasValue) stream.FuelPreparationTime = null;
        }
        /// <summary>
        /// Identifies this instance in company messages and is separate from requesterId.
        /// </summary>
        private readonly string companyClient = Guid.NewGuid().ToString("N");
        /// <summary>
        /// companyProposal is what this instance asked for, companyEffective the confirmed or
        /// fallback selection, and pendingCompanyState a received STATE waiting for a matching
        /// session and cycle.
        /// </summary>
        private CompanySelection companyProposal, companyEffective, pendingCompanyState;
        private string companyAuthority;
        private long companyRevision;
        /// <summary>
        /// Bumped by BeginCompanyInit, by non-preserving connection resets and by
        /// ResetCompanyFlight; init and fallback work compare against it to drop superseded
        /// results.
        /// </summary>
        private long companyGeneration;
        private CompanyCatalogue companyCatalogue;
        public string CompanyStatus { get; private set; } = "No company selection";
        /// <summary>
        /// The effective selection takes precedence over the proposal.
        /// </summary>
        public CompanySelection CurrentCompanies { get { lock (gate) return (companyEffective ?? companyProposal)?.Copy(); } }
        public event Action<string> CompanyStatusChanged;
        /// <summary>
        /// Expected order: BeginCompanyInit, then async work that may poll IsCompanyInitCurrent,
        /// then CompleteCompanyInit with the same generation.
        /// </summary>
        public long BeginCompanyInit() { lock (gate) return ++companyGeneration; }
        public bool IsCompanyInitCurrent(long generation) { lock (gate) return generation == companyGeneration; }
        public void CompleteCompanyInit(long generation, string flightId, string registration, string departure)
        {
            lock (gate)
            {
                // A stale generation or a departure rejected by ValidAirport is ignored; the
                // airport is trimmed and upper-cased before the check.
                if (generation != companyGeneration || !CompanyCatalogue.ValidAirport((departure ?? "").Trim().ToUpperInvariant())) return;
                EnsureCompanyCatalogue();
                companyProposal = companyCatalogue.Select(new CompanySelection { ClientId = companyClient, Generation = generation, FlightIdentity = flightId ?? "", Registration = (registration ?? "").Trim().ToUpperInvariant(), Airport = departure.Trim().ToUpperInvariant(), Source = "VELVENO INIT" });
                // A locked effective selection survives a new proposal; an unlocked one is
                // dropped, so the proposal shows until an authority confirms it.
                if (companyEffective?.Locked != true) companyEffective = null;
                SendCompanyProposal();
                SetCompanyStatus("Queued: " + companyProposal.Airport + " / fuel " + companyProposal.FuelName);
                RequestCompanies();
            }
        }
        private void EnsureCompanyCatalogue() { if (companyCatalogue == null) companyCatalogue = new CompanyCatalogue(); }
        private void SendCompanyProposal() { if (companyProposal != null) send(CompanyWire.Write("PROPOSE", companyProposal)); }
        private void RequestCompanies() { send(CompanyWire.Write("REQUEST", new CompanySelection { ClientId = companyClient })); }
        /// <summary>
        /// Keeps the proposal so it can be resent after reconnect; preservePending leaves the
        /// generation alone so an init in progress still completes.
        /// </summary>
        private void ResetCompaniesForConnection(bool preservePending = false) { companyEffective = null; pendingCompanyState = null; companyAuthority = null; companyRevision = 0; if (!preservePending) companyGeneration++; SetCompanyStatus(companyProposal == null ? "No company selection" : "Company synchronization pending reconnect"); }
        /// <summary>
        /// Unlike the connection reset, this also drops the proposal and raises no status event.
        /// </summary>
        public void ResetCompanyFlight() { lock (gate) { companyGeneration++; companyProposal = companyEffective = pendingCompanyState = null; } }
        /// <summary>
        /// Claims every line with the company prefix, even a malformed one, so the caller stops
        /// there. A REQUEST from the current session's authority resends the proposal, and a STATE
        /// without an authority or from a retired session is dropped.
        /// </summary>
        private bool ObserveCompanyLine(string line)
        {
            if (line == null || !line.StartsWith("addon=GROUND.COMPANIES;;;;1|", StringComparison.Ordinal)) return false;
            string kind; CompanySelection selection; if (!CompanyWire.TryRead(line, out kind, out selection)) return true;
            lock (gate) {
                if (kind == "REQUEST") { if (!string.IsNullOrEmpty(selection.AuthorityId) && selection.AuthorityId == session) SendCompanyProposal(); return true; }
                if (kind != "STATE" || string.IsNullOrEmpty(selection.AuthorityId) || retired.Contains(selection.AuthorityId)) return true;
                pendingCompanyState = selection; ApplyPendingCompanyState(); }
            return true;
        }
        private void ApplyPendingCompanyState()
        {
            // Runs under gate. The pending state stays queued while its authority differs from the
            // current session or its non-empty cycle id differs, and is consumed once both match.
            var selection = pendingCompanyState; if (selection == null || selection.AuthorityId != session) return;
            if (selection.CycleId != "" && selection.CycleId != CurrentCycleId) return;
            pendingCompanyState = null;
            // Revisions must rise per authority: with 5 stored, an incoming 5 or lower is
            // discarded.
            if (companyAuthority == selection.AuthorityId && selection.Revision <= companyRevision) return;
            // The state is discarded, not requeued, if it answers an older generation of this
            // client's own proposal or if a non-empty flight or registration differs; registration
            // is compared case-insensitively.
            if (companyProposal != null && ((selection.ClientId == companyClient && selection.Generation < companyProposal.Generation) || (selection.FlightIdentity != "" && selection.FlightIdentity != companyProposal.FlightIdentity) || (selection.Registration != "" && !selection.Registration.Equals(companyProposal.Registration, StringComparison.OrdinalIgnoreCase))))
            { SetCompanyStatus("Pending: active turnaround belongs to another flight/selection"); return; }
            companyAuthority = selection.AuthorityId;
            companyRevision = selection.Revision;
            companyEffective = selection.Copy();
            SetCompanyStatus("Confirmed: " + selection.Airport + " / handling " + selection.Handling + " / catering " + selection.Catering + " / fuel " + selection.FuelName + (selection.Locked ? " (locked)" : ""));
        }
        /// <summary>
        /// Only acts when there is neither a proposal nor an effective selection. The airport
        /// lookup runs outside the lock, and its result is dropped if the generation changed or a
        /// selection appeared meanwhile.
        /// </summary>
        public async Task PrepareFallbackCompaniesAsync(string norridorPosition, string registration, CancellationToken token)
        {
            long generation;
            lock (gate) { if (companyEffective != null || companyProposal != null) { RequestCompanies(); return; } generation = companyGeneration; }
            NearbyAirport airport = null;
            try { double latitude, longitude; if (NearestAirportClient.Position(norridorPosition, out latitude, out longitude)) airport = await NearestAirportClient.LookupAsync(latitude, longitude, token).ConfigureAwait(false); }
            catch (Exception ex) when (ex is System.Net.Http.HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException || ex is Newtonsoft.Json.JsonException)
            { SetCompanyStatus("Company airport lookup unavailable: " + ex.Message); }
            token.ThrowIfCancellationRequested();
            lock (gate) {
                if (generation != companyGeneration || companyEffective != null || companyProposal != null) return;
                EnsureCompanyCatalogue();
                // The fallback becomes effective directly without a proposal, and a failed lookup
                // still yields a selection with an empty airport.
                companyEffective = companyCatalogue.Select(new CompanySelection { Registration = registration ?? "", Airport = airport?.Icao ?? "", Source = airport == null ? "No airport match" : "Navdata" });
                RequestCompanies();
            }
        }
        /// <summary>
        /// Raised synchronously on the caller's thread, which often holds gate.
        /// </summary>
        private void SetCompanyStatus(string text) { CompanyStatus = text; CompanyStatusChanged?.Invoke(text); }
    }
    /// <summary>
    /// Matching is by prefix after lower-casing, and order matters: "stanford cache prune failed"
    /// keeps the previous label because it is tested before the general "failed" check maps to
    /// Unavailable.
    /// </summary>
    internal static class RemoteGpsStatusMapper
    {
        internal static string Map(string status, string previous)
        {
            // A blank status keeps the previous label.
            if (string.IsNullOrWhiteSpace(status)) return previous;
            var text = status.StartsWith("GPS Interference: ", StringComparison.OrdinalIgnoreCase)
                ? status.Substring("GPS Interference: ".Length) : status;
            text = text.ToLowerInvariant();
            if (text.StartsWith("entered jamming") || text.StartsWith("active jamming")) return "Jamming active";
            if (text.StartsWith("entered spoofing") || text.StartsWith("active spoofing")) return "Spoofing active";
            if (text.StartsWith("disabled") || text.StartsWith("stopped")) return "Off";
            if (text.StartsWith("no qualifying evidence")) return "Monitoring — no interference";
            if (text.StartsWith("evidence unavailable") || text.StartsWith("cleared - supporting evidence") || text.StartsWith("no cached stanford data") || text.StartsWith("no stanford zones")) return "Unavailable";
            if (text.StartsWith("refreshing") || text.StartsWith("loaded") || text.StartsWith("pruned") || text.StartsWith("stanford cache prune failed")) return previous;
            if (text.Contains("failed")) return "Unavailable";
            if (text.Contains("nearest") || text.StartsWith("exited") || text.StartsWith("outside")) return "Monitoring — no interference";
            return previous;
        }
    }
}
