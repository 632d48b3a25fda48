using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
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
    // Tests that point the program's appSettings at their own listeners share this collection.
    [Collection("AppSettings")]
    public class HoppieTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly ConcurrentQueue<Dictionary<string, string>> hoppie = new ConcurrentQueue<Dictionary<string, string>>();
        private readonly ConcurrentDictionary<string, string> flights = new ConcurrentDictionary<string, string>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "hoppie-" + Guid.NewGuid().ToString("N"));
        private string pollAnswer = "ok", portalAuthorization;

        public HoppieTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/"; probe.Stop();
            server.Prefixes.Add(url); server.Start();
            server.BeginGetContext(Next, null);
            Setting("HoppieUrl", url + "acars/system/connect.html"); Setting("PortalUrl", url); Setting("PortalToken", "TOKEN");
            Directory.CreateDirectory(folder);
        }

        // .NET Framework keeps the AppSettings collection; Mono rebuilds it from the configuration.
        internal static void Setting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            var loaded = system?.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(system) as Configuration;
            if (loaded != null) { loaded.AppSettings.Settings.Remove(key); loaded.AppSettings.Settings.Add(key, value); }
        }

        public void Dispose() { server.Close(); Directory.Delete(folder, true); }

        private void Next(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = server.EndGetContext(result); server.BeginGetContext(Next, null); } catch (Exception) { return; }
            string path = context.Request.Url.AbsolutePath, text;
            if (path.StartsWith("/api/flights/"))
            {
                portalAuthorization = context.Request.Headers["Authorization"];
                context.Response.StatusCode = flights.TryGetValue(path.Substring(13), out text) ? 200 : 404;
            }
            else
            {
                var form = new StreamReader(context.Request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                hoppie.Enqueue(form);
                text = form["logon"] != "SECRET" ? "error {illegal logon code}" : form["type"] == "poll" ? pollAnswer : form["type"] == "inforeq" ? "error {unknown type}" : "ok";
            }
            var body = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Flight(DateTime std) => "{\"id\":4711,\"registration\":\"D-ANRD\",\"departureIcao\":\"EDDF\",\"destinationIcao\":\"EGLL\",\"std\":\"" + std.ToString("o") +
            "\",\"ete\":\"125\",\"orderedFuelKg\":9000,\"plannedFuelKg\":8500,\"zfwKg\":60000,\"taxiKg\":200,\"tripKg\":5000,\"captain\":\"J SMITH\",\"firstOfficer\":\"A JONES\"," +
            "\"route\":\"EDDF SULUS UZ29 EGLL\",\"winds\":\"FL350 270/45\",\"azf\":\"AZF\\n- FWT/008500\\n- TOW/000000\\n- OWT/068500\"}";

        private static FieldInfo Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        private static object Get(object o, string name) => Field(o, name).GetValue(o);
        private static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        private static MetroTile Tile(MainForm form, string name) => (MetroTile)Get(form, name);

        // The program's awaits come back through this context, drained by Until (Mono's
        // WindowsFormsSynchronizationContext posts to the first thread that ever made one).
        private sealed class Loop : SynchronizationContext
        {
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(Tuple.Create(d, state));
            public void Drain() { while (posted.TryDequeue(out var p)) p.Item1(p.Item2); Application.DoEvents(); }
        }

        private static void Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30)) { ((Loop)SynchronizationContext.Current).Drain(); Thread.Sleep(5); }
            Assert.True(done());
        }

        // A MainForm on an STA thread set up with airline NR/NRD, logon SECRET, the route folder
        // and flight number 123.
        private void OnForm(Action<MainForm> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new MainForm())
                    {
                        SynchronizationContext.SetSynchronizationContext(new Loop());
                        foreach (var box in new[] { ("ShortAirlineCodeBox", "NR"), ("LongAirlineCodeBox", "NRD"), ("AcarsLogonBox", "SECRET"), ("NORRIDORRouteFolderBox", folder) })
                            ((Control)Get(form, box.Item1)).Text = box.Item2;
                        Key(form, "41", "123");
                        body(form);
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA); thread.Start(); thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void Key(MainForm form, string key, string scratchpad = "")
        {
            ((CduScratchpadState)Get(form, "cduScratchpad")).SetEntry(scratchpad);
            Call(form, "ProcessCDUButton", (object)new[] { "", key });
        }

        private static void Connect(MainForm form)
        {
            Call(form, "HoppieConnection_Click", null, EventArgs.Empty);
            Until(() => Tile(form, "HoppieConnection").Text == "NRD123 · CONNECTED");
        }

        [Fact]
        public async Task Client_keeps_polled_messages_and_merges_pages()
        {
            var client = new HoppieClient { Logon = "SECRET", Callsign = "NRD123" };
            Assert.True(await client.ConnectAsync());
            var ping = hoppie.Last();
            Assert.Equal(("SECRET", "NRD123", "SERVER", "ping"), (ping["logon"], ping["from"], ping["to"], ping["type"]));
            Assert.True((await client.SendAsync("telex", "NRD", "HELLO")).Ok);
            Assert.Equal(("NRD", "telex", "HELLO"), (hoppie.Last()["to"], hoppie.Last()["type"], hoppie.Last()["packet"]));

            pollAnswer = "ok {NRD telex {PG 2/2\nB}} {OPS telex {SEE {X}}} {NRD telex {PG 1/2\nA}}";
            await client.PollAsync();
            Assert.Equal(new[] { "OPS:SEE {X}", "NRD:A\nB" }, client.Messages.Select(m => m.From + ":" + m.MessageContent));
            client.Reset();
            Assert.Empty(client.Messages);
            Assert.True(client.Connected);
        }

        [Fact]
        public async Task Client_reports_refusals_a_wrong_logon_and_a_server_that_is_down()
        {
            var client = new HoppieClient { Logon = "WRONG", Callsign = "NRD123" };
            Assert.False(await client.ConnectAsync());
            Assert.Equal("illegal logon code", client.LastError);
            var reply = await client.SendAsync("telex", "NRD", "X");
            Assert.Equal((false, "not connected"), (reply.Ok, reply.Text));

            client.Logon = "SECRET";
            Assert.True(await client.ConnectAsync());
            reply = await client.SendAsync("inforeq", "SERVER", "METAR EDDF");
            Assert.Equal((false, "unknown type"), (reply.Ok, client.LastError));

            server.Stop();
            reply = await client.SendAsync("telex", "NRD", "X");
            Assert.False(reply.Ok);
            Assert.Equal("server unreachable", reply.Text);
        }

        [Fact]
        public void Hoppie_tile_connects_and_disconnects_under_the_flight_callsign()
        {
            OnForm(form =>
            {
                var tile = Tile(form, "HoppieConnection");
                Assert.Equal("NRD123 · DISCONNECTED", tile.Text);
                Connect(form);
                Assert.Equal(MetroColorStyle.Green, tile.Style);
                Call(form, "HoppieConnection_Click", null, EventArgs.Empty);
                Assert.Equal(("NRD123 · DISCONNECTED", MetroColorStyle.White), (tile.Text, tile.Style));

                ((Control)Get(form, "AcarsLogonBox")).Text = "WRONG";
                Call(form, "HoppieConnection_Click", null, EventArgs.Empty);
                Until(() => tile.Text == "NRD123 · illegal logon code");
                Assert.Equal(MetroColorStyle.Red, tile.Style);
                Key(form, "41", "DELETE");
                Assert.Equal("HOPPIE · illegal logon code", tile.Text);
            });
        }

        [Fact]
        public void Init_data_uplinks_the_portal_flight_and_queues_an_azf_that_a_new_flight_number_cancels()
        {
            var std = DateTime.UtcNow.AddHours(2);
            flights["123"] = Flight(std);
            var norridor = new List<string>();
            OnForm(form =>
            {
                Connect(form);
                Field(form, "turnaroundStageCoordinator").SetValue(form, new OrchestrationLink(norridor.Add));
                Key(form, "55");
                Assert.Equal("UPLINKING DATA", ((CduScratchpadState)Get(form, "cduScratchpad")).Text);
                Until(() => norridor.Any(l => l.Contains("|PROPOSE|")));

                var acars = (NORRIDOR.Velveno.Core.AcarsInfo)Get(form, "Acars");
                Assert.Equal(("EDDF", "EGLL", "9.0__", "0125", std.ToString("HHmm"), "J SMITH", "A JONES"),
                    (acars.Dept, acars.Dest, acars.FOB, acars.ETE, acars.STD, acars.Captain, acars.FirstOfficer));
                Assert.Equal("EDDF SULUS UZ29 EGLL", File.ReadAllText(Path.Combine(folder, "EDDFEGLL.rte")).Trim());
                Assert.All(new[] { "CrewUplinkTile", "RouteUplinkTile", "WindUplinkTile", "PlanUplinkTile" }, t => Assert.Equal(MetroColorStyle.Green, Tile(form, t).Style));
                Assert.Equal("Bearer TOKEN", portalAuthorization);
                Assert.Contains(hoppie, f => f["type"] == "telex" && f["to"] == "NRD" && f["packet"] == "REQUEST INIT DATA NRD123");
                Assert.Equal(4711L, Get(form, "_activePortalFlightId"));
                var azf = (CancellationTokenSource)Get(form, "_pendingAzf");
                Assert.NotNull(azf);

                Key(form, "41", "456");
                Assert.True(azf.IsCancellationRequested);
                Assert.Null(Get(form, "_pendingAzf"));
            });
        }

        [Fact]
        public void Init_data_for_a_flight_the_portal_does_not_know_fails_and_schedules_nothing()
        {
            OnForm(form =>
            {
                Connect(form);
                Field(form, "turnaroundStageCoordinator").SetValue(form, new OrchestrationLink(l => { }));
                Key(form, "55");
                Until(() => Tile(form, "PlanUplinkTile").Text == "Plan --");
                Assert.All(new[] { "CrewUplinkTile", "RouteUplinkTile", "WindUplinkTile" }, t => Assert.Equal(MetroColorStyle.Red, Tile(form, t).Style));
                Assert.Equal("UPLINK FAILED", ((CduScratchpadState)Get(form, "cduScratchpad")).Text);
                Assert.Null(Get(form, "_pendingAzf"));
                Assert.Null(Get(form, "_activePortalFlightContext"));
                Assert.Empty(Directory.GetFiles(folder));
            });
        }

        [Fact]
        public void Route_tile_uplinks_only_the_route_part()
        {
            flights["123"] = Flight(DateTime.UtcNow.AddHours(2));
            OnForm(form =>
            {
                Connect(form);
                Call(form, "RouteUplinkTile_Click", null, EventArgs.Empty);
                Until(() => Tile(form, "RouteUplinkTile").Text == "Route OK");
                Assert.True(File.Exists(Path.Combine(folder, "EDDFEGLL.rte")));
                Assert.Contains(hoppie, f => f["packet"] == "REQUEST ROUTE DATA NRD123");
                Assert.Equal("", ((NORRIDOR.Velveno.Core.AcarsInfo)Get(form, "Acars")).Captain);
                Assert.Equal(("Crew Uplink", "Plan"), (Tile(form, "CrewUplinkTile").Text, Tile(form, "PlanUplinkTile").Text));
            });
        }

        [Fact]
        public void Azf_goes_out_25_minutes_before_std_with_the_ordered_fuel()
        {
            var std = DateTime.UtcNow.AddMinutes(25).AddSeconds(1);
            OnForm(form =>
            {
                // A CDU time is the occurrence nearest to now.
                Func<string, bool?> within = hhmm => { var args = new object[] { hhmm, null }; return (bool)Call(form, "TryConvertToDateTime", args) ? (bool)Call(form, "IsWithin25Minutes", args[1]) : (bool?)null; };
                Assert.Equal(new bool?[] { null, true, false, false }, new[] { "2460", DateTime.UtcNow.AddMinutes(-30).ToString("HHmm"), DateTime.UtcNow.AddMinutes(-13 * 60).ToString("HHmm"), DateTime.UtcNow.AddMinutes(27).ToString("HHmm") }.Select(within));

                Connect(form);
                Call(form, "ScheduleAzfMessage", Newtonsoft.Json.JsonConvert.DeserializeObject<PortalFlightContext>(Flight(std)));
                Until(() => hoppie.Any(f => f["packet"].StartsWith("AZF")));
                var sent = hoppie.Single(f => f["packet"].StartsWith("AZF"));
                Assert.True(DateTime.UtcNow >= std.AddMinutes(-25));
                Assert.Equal(("NRD123", "AZF\n- FWT/009000\n- TOW/068800\n- OWT/069000"), (sent["to"], sent["packet"]));
            });
        }
    }
}
