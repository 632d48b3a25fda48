/*
 * Runs LinkedForm and PortalClient against a loopback HttpListener portal and checks what the
 * portal receives and what the form shows or logs. The Portal answers GETs from its Files map,
 * accepts any POST and records it as "path body", and returns 401 unless the Authorization header
 * is exactly "Bearer t". Each test first calls Form to open the form and wait for the
 * registration, then calls the form's members directly through Member. Results are read back from
 * Portal.WaitFor and from the diagnostics log file, and both of these poll for up to 20 s.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.UI;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    // The tests read UiDiagnosticsLog, whose path is one for the process, so they run alone.
    [CollectionDefinition("UiDiagnosticsLog", DisableParallelization = true)]
    public class UiDiagnosticsLogCollection { }

    [Collection("UiDiagnosticsLog")]
    public class PortalTests : IDisposable
    {
        // A portal on loopback that wants the token "t", serves Files by path and keeps the POSTs.
        private sealed class Portal : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Serves the fleet id 7 for D-ABCD, which the tech-log and heartbeat tests expect.
            /// </summary>
            public readonly Dictionary<string, string> Files = new Dictionary<string, string> { ["/api/aircraft"] = "[{\"Registration\":\"D-ABCD\",\"FleetId\":7}]" };
            /// <summary>
            /// Written by the listener task and read by the test thread, so access goes through
            /// lock.
            /// </summary>
            public readonly List<string> Received = new List<string>();
            public readonly string Url;

            public Portal(int port = 0)
            {
                // Port 0 picks a free port; an explicit port lets a portal appear later at an
                // address a client already uses.
                Url = "http://127.0.0.1:" + (port == 0 ? FreePort() : port) + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var c = await listener.GetContextAsync();
                        // The body is read for every request; answer starts as "{}" for POSTs.
                        string body = new StreamReader(c.Request.InputStream).ReadToEnd(), path = c.Request.Url.AbsolutePath, answer = "{}";
                        bool post = c.Request.HttpMethod == "POST";
                        // Checked in order: a wrong header gives 401, a POST gives 200, and a GET
                        // gives 200 only for a path in Files, otherwise 404.
                        c.Response.StatusCode = c.Request.Headers["Authorization"] != "Bearer t" ? 401 : post || Files.TryGetValue(path, out answer) ? 200 : 404;
                        // Only authorised POSTs are kept, as "path body", for example
                        // "/api/techlog {\"DefectId\":\"D1\",\"State\":1}".
                        if (post && c.Response.StatusCode == 200) lock (Received) Received.Add(path + " " + body);
                        // On a 404, TryGetValue has set answer to null, so the body falls back to
                        // "{}".
                        var bytes = Encoding.UTF8.GetBytes(answer ?? "{}");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
            }

            public List<string> WaitFor(int count)
            {
                // Polls every 50 ms for up to 400 rounds (20 s), then returns whatever has
                // arrived, so a count assertion shows any shortfall.
                for (int i = 0; i < 400 && Received.Count < count; i++) Thread.Sleep(50);
                lock (Received) return Received.ToList();
            }

            public void Dispose() => listener.Close();
        }

        private readonly Portal portal = new Portal();
        /// <summary>
        /// GetTempFileName creates the file, so Log can open it with FileMode.Open before anything
        /// is written.
        /// </summary>
        private readonly string log = Path.GetTempFileName();

        /// <summary>
        /// Set before any form exists, so every entry from this test goes to its own file.
        /// </summary>
        public PortalTests() => UiDiagnosticsLog.Path = log;

        private LinkedForm form;

        /// <summary>
        /// form stays null in tests that never call Form.
        /// </summary>
        public void Dispose() { form?.Dispose(); portal.Dispose(); File.Delete(log); }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port; stopping frees it again for a
            // client with nothing listening, or for a later Portal.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // A main form linked to NORRIDOR, which sends the registration as Qs0, using the client; the
        // tests run the heartbeat and the sync themselves.
        private void Form(PortalClient client)
        {
            form = new LinkedForm().Open();
            form.Member("StopPortal");
            form.Member("aircraftCheckoutClient", client);
            form.Send("Qs0=D-ABCD");
            // Send does not wait for the form, so this waits until the registration flag is set.
            Assert.True(form.Until(() => (bool)form.Member("_norridorRegistrationReceived")));
        }

        // The log is read shared for writing, as the program drops an entry it cannot write.
        private string[] Log(string title, int count = 0)
        {
            // Splits the log into lines and keeps those containing the title.
            string[] Read() { using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd().Split(new[] { Environment.NewLine }, 0).Where(l => l.Contains(title)).ToArray(); }
            // Retries every 50 ms for up to 20 s until at least count matching lines exist.
            for (int i = 0; i < 400 && Read().Length < count; i++) Thread.Sleep(50);
            return Read();
        }

        private Task Sync() => (Task)form.Member("SyncTechLogAsync");

        [Fact]
        public async Task Tech_log_sync_applies_each_new_defect_once_and_reports_unknown_mappings_failed()
        {
            // D1 maps to a known variable, D2 to an unknown one, and D3 carries State 1.
            portal.Files["/api/defects/D-ABCD"] = "[{\"Id\":\"D1\",\"MEL\":{\"NORRIDOR_Malfunction\":\"APU_GEN-Sev\"}},{\"Id\":\"D2\",\"MEL\":{\"NORRIDOR_Malfunction\":\"COFFEE-Sev\"}},{\"Id\":\"D3\",\"State\":1,\"MEL\":{\"NORRIDOR_Malfunction\":\"PACK1-Sev\"}}]";
            Form(new PortalClient(portal.Url, "t"));
            await Sync();
            // The second sync must not post again: exactly one report per new defect is expected.
            await Sync();
            form.Member("QueueFlightStatus", new object[] { "Boarding", null });

            form.Expect("Qs601=1;6;082547");
            Assert.Equal("Qi130=1", form.Expect(""));
            var received = portal.WaitFor(3);
            // D1 is reported with state 1 and D2 with state 2 (failed); D3 is not posted.
            Assert.Equal(new[] { "/api/techlog {\"DefectId\":\"D1\",\"State\":1}", "/api/techlog {\"DefectId\":\"D2\",\"State\":2}" }, received.Take(2));
            Assert.StartsWith("/api/flightstatus {\"Status\":\"Boarding\"", received[2]);
            Assert.Equal("TECH LOG SYNC\r\nAircraft: D-ABCD (fleet 7)\r\nWorkspace: matched | Active defects: 3 | Managed in NORRIDOR: 2\r\nStatus: D2 failed: NORRIDOR variable is not recognised", form.Text("TechLogSyncDebugBox"));

            // With a wrong token the lookup gets 401, so the box shows "lookup failed" and a dash
            // for the defect count.
            form.Member("aircraftCheckoutClient", new PortalClient(portal.Url, "wrong"));
            await Sync();
            Assert.Contains("Workspace: lookup failed | Active defects: — |", form.Text("TechLogSyncDebugBox"));
        }

        [Theory]
        [InlineData(null, "missing NORRIDOR malfunction mapping")]
        [InlineData("APU_GEN", "invalid NORRIDOR malfunction mapping")]
        public async Task A_defect_mapping_needs_a_catalogued_variable_and_a_severity(string mapping, string error)
        {
            Form(new PortalClient(portal.Url, "t"));
            // A null mapping and one without a severity suffix are both refused, and the defect is
            // still posted with state 2.
            var entry = new AcarsInfo.TechLogEntry { Id = "D9", MEL = new AcarsInfo.TechLogEntry.MelItem { NORRIDOR_Malfunction = mapping } };
            Assert.False(await (Task<bool>)form.Member("ApplyAcarsTechLogAsync", new object[] { entry }));
            Assert.Equal(error, form.Member("_lastTechLogOperationError"));
            Assert.Equal("/api/techlog {\"DefectId\":\"D9\",\"State\":2}", portal.WaitFor(1).Single());
        }

        [Fact]
        public async Task Heartbeat_sends_registration_fleet_and_turnaround_and_starts_the_init_turnaround_once()
        {
            Form(new PortalClient(portal.Url, "t"));
            await Sync();
            // The state line goes through the form to its OrchestrationLink, whose cycle the next
            // line waits for.
            form.Send("addon=GROUND.HANDLING;;;;V1|STATE3|s1|5|BASE|TA-1|ARRIVAL|AUTO|DEBOARDING|None|D-ABCD|0");
            Assert.True(form.Until(() => form.Field<OrchestrationLink>("orchestrationLink").CurrentCycleId == "TA-1"));
            // Set as if init had asked for a departure turnaround, so the first heartbeat carries
            // a reset.
            form.Member("_departureTurnaroundRequestedByInit", true);
            form.Member("_departureTurnaroundRequestedUtc", (DateTime?)DateTime.UtcNow);
            form.Member("UpdateTelemetryAsync");
            // Waiting here keeps the first heartbeat ahead of the second in Received.
            portal.WaitFor(1);
            form.Member("UpdateTelemetryAsync");

            var sent = portal.WaitFor(2).Select(r => JObject.Parse(r.Substring("/api/telemetry ".Length))).ToArray();
            Assert.Equal(("D-ABCD", 7, "TA-1", 5L, "AUTO"), ((string)sent[0]["Registration"], (int)sent[0]["FleetId"], (string)sent[0]["TurnaroundCycleId"], (long)sent[0]["TurnaroundRevision"], (string)sent[0]["TurnaroundMode"]));
            // The reset and its 32-character token go out on the first heartbeat only.
            Assert.Equal((true, false), ((bool)sent[0]["TurnaroundReset"], (bool)sent[1]["TurnaroundReset"]));
            Assert.Equal(32, ((string)sent[0]["TurnaroundResetToken"]).Length);
        }

        [Fact]
        public void Without_a_token_the_heartbeat_reports_portal_authorization_required_once()
        {
            Form(new PortalClient(portal.Url, ""));
            form.Member("UpdateTelemetryAsync");
            form.Member("UpdateTelemetryAsync");
            // Two heartbeats with an empty token leave exactly one log line.
            Assert.EndsWith("Turnaround telemetry idle: portal authorization required", Assert.Single(Log("Turnaround telemetry idle")));
        }

        [Fact]
        public async Task Reports_go_out_in_queue_order_and_a_failed_one_is_logged_without_stopping_the_queue()
        {
            var client = new PortalClient(portal.Url, "t");
            for (int i = 0; i < 5; i++)
            {
                client.QueueStreamInfo(new StreamInfo { Registration = "R" + i });
                client.QueueTechLogState("D" + i, 1);
                client.QueueFlightStatus("Boarding", null, "VEL" + i, "R" + i, i);
            }
            var expected = Enumerable.Range(0, 5).SelectMany(i => new[] { "/api/telemetry R" + i, "/api/techlog D" + i, "/api/flightstatus VEL" + i });
            // Fifteen reports of three kinds arrive in the order they were queued; the regex takes
            // each one's identifying field.
            Assert.Equal(expected, portal.WaitFor(15).Select(r => r.Split(' ')[0] + " " + Regex.Match(r, "\"(Registration|DefectId|FlightNumber)\":\"(\\w+)\"").Groups[2].Value));

            // A 401 on a queued report is logged, not thrown.
            new PortalClient(portal.Url, "wrong").QueueTechLogState("D1", 1);
            Assert.EndsWith("Portal report not sent: api/techlog: Response status code does not indicate success: 401 (Unauthorized).", Log("Portal report not sent", 1)[0]);
            // FindAircraftAsync throws on the same 401 instead of logging it.
            await Assert.ThrowsAsync<HttpRequestException>(() => new PortalClient(portal.Url, "wrong").FindAircraftAsync("D-ABCD"));

            int port = FreePort();
            var down = new PortalClient("http://127.0.0.1:" + port, "t");
            // Nothing listens on this port, so the connection failure becomes the second log
            // entry.
            down.QueueTechLogState("D1", 1);
            Assert.Contains("Portal report not sent: api/techlog: ", Log("Portal report not sent", 2)[1]);
            using (var late = new Portal(port))
            {
                // The same client keeps its queue after a failure, and the next report reaches the
                // portal now started on that port.
                down.QueueTechLogState("D2", 2);
                Assert.Equal("/api/techlog {\"DefectId\":\"D2\",\"State\":2}", late.WaitFor(1).Single());
            }
        }
    }
}
