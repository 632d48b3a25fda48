/*
 * Tests the Hoppie client and MainForm's INIT DATA, route and AZF uplinks against one loopback
 * HttpListener that stands in for both Hoppie and the portal. The constructor picks a free port,
 * starts the listener and points the HoppieUrl, PortalUrl and PortalToken app settings at it
 * through Setting; Dispose puts the saved values back. Next records every Hoppie form post and
 * portal POST in queues and answers flight lookups from the flights dictionary. Tests drive the
 * form with key presses and clicks, then assert on what reached the server, the fake NORRIDOR
 * lines and the tiles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using NORRIDOR.Velveno.UI;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    // Hoppie and the INIT DATA uplink through MainForm, with NORRIDOR a listener and one loopback
    // server for Hoppie (its connect endpoint) and the portal (token TOKEN; api/flights/<n>).
    [Collection("MainForm")]
    public class HoppieTests : LinkedForm
    {
        /// <summary>
        /// The app settings this test class overrides and later restores.
        /// </summary>
        private static readonly string[] Settings = { "HoppieUrl", "PortalUrl", "PortalToken" };
        /// <summary>
        /// Field initialisers run before the constructor body, so these are the values from before
        /// the test overwrote them.
        /// </summary>
        private readonly Dictionary<string, string> saved = Settings.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
        private readonly HttpListener server = new HttpListener();
        /// <summary>
        /// Each Hoppie request, as decoded form fields, in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<Dictionary<string, string>> hoppie = new ConcurrentQueue<Dictionary<string, string>>();
        /// <summary>
        /// Each portal POST, stored as "path body".
        /// </summary>
        private readonly ConcurrentQueue<string> portal = new ConcurrentQueue<string>();
        /// <summary>
        /// Portal GET answers keyed by request path; a path with no entry gets 404.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> flights = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// A separate route folder per test, so tests do not see each other's .rte files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "hoppie-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Reply to poll requests that carry the right logon; a test changes it to inject messages.
        /// </summary>
        private string pollAnswer = "ok";

        public HoppieTests()
        {
            // Binding port 0 lets the OS pick a free port, which is released again for
            // HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/"; probe.Stop();
            server.Prefixes.Add(url); server.Start();
            // Accepting starts here, and Next re-arms itself for each request.
            server.BeginGetContext(Next, null);
            // Hoppie gets the connect page path; the portal gets the base address.
            Setting("HoppieUrl", url + "acars/system/connect.html"); Setting("PortalUrl", url); Setting("PortalToken", "TOKEN");
            Directory.CreateDirectory(folder);
        }

        // .NET Framework keeps the AppSettings collection; Mono rebuilds it from the configuration.
        internal static void Setting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only at runtime, so its private IsReadOnly flag is cleared to
            // allow the write.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
            // When a loaded Configuration object is reachable, the key is replaced there too, so a
            // rebuilt collection sees it. Otherwise the null-conditional chain skips this step.
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            var loaded = system?.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(system) as Configuration;
            if (loaded != null) { loaded.AppSettings.Settings.Remove(key); loaded.AppSettings.Settings.Add(key, value); }
        }

        public override void Dispose()
        {
            base.Dispose();
            server.Close();
            // Restores every saved key, including keys whose saved value was null.
            foreach (var s in saved) Setting(s.Key, s.Value);
            Directory.Delete(folder, true);
        }

        private void Next(IAsyncResult result)
        {
            HttpListenerContext context;
            // BeginGetContext is re-armed before handling, so the next request is accepted while
            // this one runs. Once the listener is stopped or closed, EndGetContext throws and the
            // loop ends.
            try { context = server.EndGetContext(result); server.BeginGetContext(Next, null); } catch (Exception) { return; }
            // The body is read in full before routing; text stays empty for replies that have no
            // body.
            string path = context.Request.Url.AbsolutePath, body = new StreamReader(context.Request.InputStream).ReadToEnd(), text = "";
            if (path.StartsWith("/api/"))
            {
                // Portal requests need the bearer token or get 401. POSTs are queued and answered
                // empty, and GETs return the stored flight JSON or 404.
                if (context.Request.Headers["Authorization"] != "Bearer TOKEN") context.Response.StatusCode = 401;
                else if (context.Request.HttpMethod == "POST") portal.Enqueue(path + " " + body);
                else if (!flights.TryGetValue(path, out text)) context.Response.StatusCode = 404;
            }
            else
            {
                // Decodes a urlencoded form: pieces without exactly one '=' are dropped and '+'
                // means a space. For example "logon=SECRET&packet=A+B" gives packet "A B".
                var form = body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                hoppie.Enqueue(form);
                // A wrong logon gets Hoppie's error reply, whose text in braces later shows on the
                // tile. A poll gets pollAnswer, and anything else gets "ok".
                text = form["logon"] != "SECRET" ? "error {illegal logon code}" : form["type"] == "poll" ? pollAnswer : "ok";
            }
            // A failed TryGetValue leaves text null, hence the fallback to an empty body.
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Portal record for flight id 4711 with the STD in round-trip format. It includes fuel and
        /// weights in kg, crew, route, winds and an AZF template that the AZF test expects
        /// rewritten.
        /// </summary>
        private static string Flight(DateTime std) => "{\"id\":4711,\"registration\":\"D-ANRD\",\"departureIcao\":\"EDDF\",\"destinationIcao\":\"EGLL\",\"std\":\"" + std.ToString("o") +
            "\",\"ete\":\"125\",\"orderedFuelKg\":9000,\"plannedFuelKg\":8500,\"zfwKg\":60000,\"taxiKg\":200,\"tripKg\":5000,\"captain\":\"J SMITH\",\"firstOfficer\":\"A JONES\"," +
            "\"route\":\"EDDF SULUS UZ29 EGLL\",\"winds\":\"FL350 270/45\",\"azf\":\"AZF\\n- FWT/008500\\n- TOW/000000\\n- OWT/068500\"}";

        /// <summary>
        /// Shorthand for Member, used to invoke private MainForm handlers by name.
        /// </summary>
        private object Call(string name, params object[] args) => Member(name, args);
        /// <summary>
        /// Reads the tile's text and colour style together on the UI thread.
        /// </summary>
        private (string, MetroColorStyle) Tile(string name) => UiThread.Run(() => (Text(name), Field<MetroTile>(name).Style));

        // MainForm loaded with airline NR/NRD, logon SECRET, the route folder and flight number 123.
        private void OpenFlight()
        {
            Open();
            // Fills the airline codes, logon and route folder on the UI thread, before the flight
            // number is keyed.
            UiThread.Run(() => { foreach (var box in new[] { ("ShortAirlineCodeBox", "NR"), ("LongAirlineCodeBox", "NRD"), ("AcarsLogonBox", "SECRET"), ("NORRIDORRouteFolderBox", folder) }) Field<Control>(box.Item1).Text = box.Item2; });
            Keys("1", "2", "3", "41");
            // Waits for the form to echo the flight number, which confirms 123 was taken.
            Expect("Qs78=+NR123_");
        }

        private void Connect()
        {
            // The click toggles the connection.
            Call("HoppieConnection_Click", null, EventArgs.Empty);
            // The tile turns green under the callsign built from the long airline code and the
            // flight number, NRD123.
            Assert.True(Until(() => Tile("HoppieConnection") == ("NRD123 · CONNECTED", MetroColorStyle.Green)));
        }

        [Fact]
        public async Task Client_keeps_polled_messages_until_reset()
        {
            var client = new HoppieClient { Logon = "SECRET", Callsign = "NRD123" };
            Assert.True(await client.ConnectAsync());
            // Connecting sends a ping from the callsign to SERVER.
            var ping = hoppie.Last();
            Assert.Equal(("SECRET", "NRD123", "SERVER", "ping"), (ping["logon"], ping["from"], ping["to"], ping["type"]));
            Assert.True((await client.SendAsync("telex", "NRD", "HELLO")).Ok);
            Assert.Equal(("NRD", "telex", "HELLO"), (hoppie.Last()["to"], hoppie.Last()["type"], hoppie.Last()["packet"]));

            // One telex from OPS whose packet holds nested braces.
            pollAnswer = "ok {OPS telex {SEE {X}}}";
            await client.PollAsync();
            // The client keeps the inner braces of the packet.
            Assert.Equal(new[] { "OPS:SEE {X}" }, client.Messages.Select(m => m.From + ":" + m.MessageContent));
            // Reset empties the message list but leaves the connection up.
            client.Reset();
            Assert.Empty(client.Messages);
            Assert.True(client.Connected);
        }

        [Fact]
        public async Task Client_sends_nothing_unconnected_and_reports_a_server_that_is_down()
        {
            var client = new HoppieClient { Logon = "SECRET", Callsign = "NRD123" };
            var reply = await client.SendAsync("telex", "NRD", "X");
            // Before ConnectAsync, a send fails with "not connected".
            Assert.Equal((false, "not connected"), (reply.Ok, reply.Text));

            Assert.True(await client.ConnectAsync());
            // With the server stopped, the request cannot reach it and reports "server
            // unreachable".
            server.Stop();
            reply = await client.SendAsync("telex", "NRD", "X");
            Assert.False(reply.Ok);
            Assert.Equal("server unreachable", reply.Text);
        }

        [Fact]
        public void Hoppie_tile_connects_and_disconnects_under_the_flight_callsign()
        {
            OpenFlight();
            // Before connecting, the tile already shows the callsign, in white.
            Assert.Equal(("NRD123 · DISCONNECTED", MetroColorStyle.White), Tile("HoppieConnection"));
            Connect();
            // A second click disconnects.
            Call("HoppieConnection_Click", null, EventArgs.Empty);
            Assert.Equal(("NRD123 · DISCONNECTED", MetroColorStyle.White), Tile("HoppieConnection"));

            UiThread.Run(() => Field<Control>("AcarsLogonBox").Text = "WRONG");
            Call("HoppieConnection_Click", null, EventArgs.Empty);
            // With the wrong logon, the server's error text shows on the tile in red.
            Assert.True(Until(() => Tile("HoppieConnection") == ("NRD123 · illegal logon code", MetroColorStyle.Red)));
            Keys("DEL", "41");
            // Clearing the flight number keeps the error but falls back to HOPPIE in place of the
            // callsign.
            Expect("Qs78=+____");
            Assert.Equal("HOPPIE · illegal logon code", Text("HoppieConnection"));
        }

        [Fact]
        public void Init_data_uplinks_the_portal_flight_and_queues_an_azf_that_a_new_flight_number_cancels()
        {
            // The STD is two hours ahead, so the AZF is queued rather than sent.
            var std = DateTime.UtcNow.AddHours(2);
            flights["/api/flights/123"] = Flight(std);
            OpenFlight();
            // Feeds the form the same value as the record's registration.
            Send("Qs0=D-ANRD");
            Connect();
            Keys("55");
            Expect("Qs89=+UPLINKING DATA");
            // The rows show departure, destination, ordered fuel 9000 kg as 9.0, and ETE 125 as
            // 0125.
            foreach (var row in new[] { "Qs80=+EDDF_", "Qs82=+EGLL_", "Qs84=+9.0__", "Qs86=+0125_" }) Expect(row);
            // The proposal line carries the portal's flight id, registration and departure.
            Assert.Contains("|4711|D-ANRD|EDDF|", Expect("addon=GROUND.COMPANIES;;;;1|PROPOSE|"));
            Keys("50", "50", "53");
            // After these keys the form shows the STD as HHmm and then the crew, with spaces
            // written as underscores.
            Expect("Qs78=+" + std.ToString("HHmm") + "_");
            Expect("Qs78=+J_SMITH__________A_JONES");

            // The portal is told the flight is Boarding.
            Assert.True(Until(() => portal.Any(p => p.StartsWith("/api/flightstatus {\"Status\":\"Boarding\"") && p.Contains("\"FlightId\":4711"))));
            // The route string is written to departure plus destination .rte in the route folder.
            Assert.Equal("EDDF SULUS UZ29 EGLL", File.ReadAllText(Path.Combine(folder, "EDDFEGLL.rte")).Trim());
            Assert.All(new[] { "CrewUplinkTile", "RouteUplinkTile", "WindUplinkTile", "PlanUplinkTile" }, t => Assert.Equal(MetroColorStyle.Green, Tile(t).Item2));
            Assert.Contains(hoppie, f => f["type"] == "telex" && f["to"] == "NRD" && f["packet"] == "REQUEST INIT DATA NRD123");
            // The queued AZF is held as a cancellable token source.
            var azf = Field<CancellationTokenSource>("_pendingAzf");
            Assert.NotNull(azf);

            Keys("46", "4", "5", "6", "41");
            Expect("Qs78=+NR456_");
            // Entering a new flight number cancels the pending AZF and clears the field.
            Assert.True(azf.IsCancellationRequested);
            Assert.Null(Field<CancellationTokenSource>("_pendingAzf"));
        }

        [Fact]
        public void Init_data_for_a_flight_the_portal_does_not_know_fails_and_schedules_nothing()
        {
            OpenFlight();
            Connect();
            Keys("55");
            Expect("Qs89=+UPLINK FAILED");
            // No flights entry exists, so the portal answers 404 and all four tiles turn red.
            Assert.All(new[] { "CrewUplinkTile", "RouteUplinkTile", "WindUplinkTile", "PlanUplinkTile" }, t => Assert.Equal(MetroColorStyle.Red, Tile(t).Item2));
            Assert.Null(Field<CancellationTokenSource>("_pendingAzf"));
            // Nothing is scheduled, no flight context is kept and no route file is written.
            Assert.Null(Field<object>("_activePortalFlightContext"));
            Assert.Empty(Directory.GetFiles(folder));

            // So does a portal address that is not absolute.
            Member("aircraftCheckoutClient", new PortalClient("portal", "TOKEN"));
            Keys("55");
            Expect("Qs89=+UPLINK FAILED");
        }

        [Fact]
        public void Route_tile_uplinks_only_the_route_part()
        {
            flights["/api/flights/123"] = Flight(DateTime.UtcNow.AddHours(2));
            OpenFlight();
            Connect();
            Call("RouteUplinkTile_Click", null, EventArgs.Empty);
            Expect("Qs80=+EDDF_");
            // Only the route tile changes to "Route OK"; the crew and plan tiles keep their
            // captions.
            Assert.Equal(("Route OK", "Crew Uplink", "Plan"), (Text("RouteUplinkTile"), Text("CrewUplinkTile"), Text("PlanUplinkTile")));
            Assert.True(File.Exists(Path.Combine(folder, "EDDFEGLL.rte")));
            Assert.Contains(hoppie, f => f["packet"] == "REQUEST ROUTE DATA NRD123");
            // Acars.Captain stays empty, so no crew data was applied.
            Assert.Equal("", Field<NORRIDOR.Velveno.Core.AcarsInfo>("Acars").Captain);
        }

        [Fact]
        public void Azf_goes_out_25_minutes_before_std_with_the_ordered_fuel()
        {
            // The STD is 25 minutes and one second ahead, so the AZF falls due about a second
            // after scheduling.
            var std = DateTime.UtcNow.AddMinutes(25).AddSeconds(1);
            OpenFlight();
            // A CDU time is the occurrence nearest to now.
            Func<string, bool?> within = hhmm => { var args = new object[] { hhmm, null }; return (bool)Call("TryConvertToDateTime", args) ? (bool)Call("IsWithin25Minutes", args[1]) : (bool?)null; };
            // "2460" fails conversion, giving null. 30 minutes ago counts as within 25 minutes. 13
            // hours ago resolves to its nearer occurrence 11 hours ahead, and 27 minutes ahead is
            // past 25; both give false.
            Assert.Equal(new bool?[] { null, true, false, false }, new[] { "2460", DateTime.UtcNow.AddMinutes(-30).ToString("HHmm"), DateTime.UtcNow.AddMinutes(-13 * 60).ToString("HHmm"), DateTime.UtcNow.AddMinutes(27).ToString("HHmm") }.Select(within));

            Connect();
            // Schedules directly from a deserialised record with that STD.
            Call("ScheduleAzfMessage", Newtonsoft.Json.JsonConvert.DeserializeObject<PortalFlightContext>(Flight(std)));
            Assert.True(Until(() => hoppie.Any(f => f["packet"].StartsWith("AZF"))));
            var sent = hoppie.Single(f => f["packet"].StartsWith("AZF"));
            // The AZF did not leave before 25 minutes ahead of STD.
            Assert.True(DateTime.UtcNow >= std.AddMinutes(-25));
            // Sent to the flight's own callsign. FWT takes ordered fuel 9000 in place of the
            // planned 8500, OWT is 60000 + 9000 = 69000, and TOW is 69000 − taxi 200 = 68800.
            Assert.Equal(("NRD123", "AZF\n- FWT/009000\n- TOW/068800\n- OWT/069000"), (sent["to"], sent["packet"]));
        }
    }
}
