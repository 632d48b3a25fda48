using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// The planning portal client. Its base address and access token are the appSettings PortalUrl
    /// and PortalToken; every request carries the token as "Authorization: Bearer". Paths under
    /// the base address:
    ///   GET  api/aircraft        → [{"Registration":"D-ABCD","FleetId":12}, …] (the workspace's aircraft)
    ///   GET  api/defects/{REG}   → the aircraft's active defects: [{"Id","MalfunctionName",
    ///                              "MEL":{"NORRIDOR_Malfunction":"variable-severity"},"State"}]
    ///   POST api/telemetry       ← StreamInfo
    ///   POST api/techlog         ← {"DefectId","State"}: 1 applied in NORRIDOR, 2 apply failed
    ///   POST api/flightstatus    ← {"Status","Detail","FlightNumber","Registration","FlightId","ReportedUtc"}
    /// A GET answered 404 gives null. The reports are queued and sent one at a time in the order
    /// they were queued; a report that fails is logged and dropped.
    /// </summary>
    internal sealed class PortalClient
    {
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly object gate = new object();
        private Task queueTail = Task.CompletedTask;
        private string idleReason, sendError;

        /// <summary>
        /// The portal's browser sign-in belongs to the kept-out shell; here a configured token is
        /// the sign-in. An address that is not absolute leaves the client without one, so its
        /// requests fail and are logged.
        /// </summary>
        public PortalClient(string url, string token)
        {
            Uri root;
            if (Uri.TryCreate((url ?? "").Trim().TrimEnd('/') + "/", UriKind.Absolute, out root)) http.BaseAddress = root;
            IsAuthorized = !string.IsNullOrWhiteSpace(token);
            if (IsAuthorized) http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
        }

        public bool IsAuthorized { get; }
        public int? SelectedFleetId { get; private set; }

        public void QueueStreamInfo(StreamInfo info)
        {
            idleReason = null;
            Queue("api/telemetry", info);
        }

        public void QueueTechLogState(string defectId, int state) => Queue("api/techlog", new { DefectId = defectId, State = state });

        public void QueueFlightStatus(string status, string detail, string flightNumber, string registration, long? flightId) =>
            Queue("api/flightstatus", new { Status = status, Detail = detail, FlightNumber = flightNumber, Registration = registration, FlightId = flightId, ReportedUtc = DateTime.UtcNow });

        /// <summary>
        /// The reason is logged only when it differs from the last one, so a heartbeat that stays
        /// idle does not repeat it; queued telemetry clears it.
        /// </summary>
        public void ReportTurnaroundTelemetryIdle(string reason)
        {
            if (reason == idleReason) return;
            idleReason = reason;
            UiDiagnosticsLog.Write("Turnaround telemetry idle", reason);
        }

        /// <summary>
        /// The workspace aircraft with the registration (case ignored), or null when there is none;
        /// its fleet becomes SelectedFleetId.
        /// </summary>
        public async Task<PortalAircraftOption> FindAircraftAsync(string registration)
        {
            var aircraft = await GetJsonAsync<List<PortalAircraftOption>>("api/aircraft").ConfigureAwait(false);
            var match = aircraft?.FirstOrDefault(a => string.Equals(a.Registration?.Trim(), registration.Trim(), StringComparison.OrdinalIgnoreCase));
            SelectedFleetId = match?.FleetId;
            return match;
        }

        public async Task<List<PortalDefect>> GetActiveDefectsAsync(string registration) =>
            await GetJsonAsync<List<PortalDefect>>("api/defects/" + Uri.EscapeDataString(registration.Trim())).ConfigureAwait(false) ?? new List<PortalDefect>();

        /// <summary>
        /// GET api/flights/{flight number}: the company data the INIT DATA uplink applies. Null when
        /// the portal does not know the flight (404); other failures throw.
        /// </summary>
        internal Task<PortalFlightContext> LookupFlightAsync(string flightNumber) =>
            GetJsonAsync<PortalFlightContext>("api/flights/" + Uri.EscapeDataString(flightNumber));

        private async Task<T> GetJsonAsync<T>(string path) where T : class
        {
            using (var response = await http.GetAsync(path).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.NotFound) return null;
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// The body is serialized now, as the caller goes on changing its object; each send is
        /// chained after the one queued before it, so one send runs at a time in queue order.
        /// Without a token nothing is sent.
        /// </summary>
        private void Queue(string path, object body)
        {
            if (!IsAuthorized) return;
            string json = JsonConvert.SerializeObject(body);
            lock (gate) queueTail = queueTail.ContinueWith(_ => SendAsync(path, json), TaskScheduler.Default).Unwrap();
        }

        private async Task SendAsync(string path, string json)
        {
            try
            {
                using (var response = await http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                    response.EnsureSuccessStatusCode();
                sendError = null;
            }
            catch (Exception ex)
            {
                // A portal that stays down or refuses the token is logged once per distinct error.
                if (ex.Message != sendError) UiDiagnosticsLog.Write("Portal report not sent", path + ": " + ex.Message);
                sendError = ex.Message;
            }
        }
    }

    /// <summary>
    /// An aircraft of the portal workspace.
    /// </summary>
    internal sealed class PortalAircraftOption
    {
        public string Registration { get; set; }
        public int? FleetId { get; set; }
    }

    /// <summary>
    /// An active portal defect with its last reported state (0 none yet, 1 applied, 2 failed).
    /// </summary>
    internal sealed class PortalDefect : AcarsInfo.TechLogEntry
    {
        public int State { get; set; }
    }
}
