using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.UI;
using Xunit;

[assembly: NORRIDOR.Velveno.Tests.UiThreadFirst]

namespace NORRIDOR.Velveno.Tests
{
    // Mono's WindowsFormsSynchronizationContext posts every await continuation to the thread
    // that first made a control, so the forms of a test run share one UI thread that lives as long
    // as the run and is started before any test body runs (UiThreadFirst).
    internal static class UiThread
    {
        private static readonly Lazy<Control> invoker = new Lazy<Control>(() =>
        {
            var ready = new ManualResetEventSlim();
            Control control = null;
            var thread = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); control = new Control(); control.CreateControl(); ready.Set(); Application.Run(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        });

        internal static T Run<T>(Func<T> action) => (T)invoker.Value.Invoke(action);
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class UiThreadFirstAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) => UiThread.Run(() => 0);
    }

    // MainForm on the shared UI thread with a listener standing in for NORRIDOR: it sends lines
    // as NORRIDOR does (CDU keys as "Qs75=<key>") and takes the lines VELVENO sends. The ACARS
    // state file is one for the test run, so these tests share a collection and start without it.
    [CollectionDefinition("MainForm")]
    public class MainFormCollection { }

    public abstract class NorridorPeerTest : IDisposable
    {
        private static readonly string AcarsData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "ACARSDATA.xml");
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        protected MainForm form;
        protected TcpClient peer;

        protected NorridorPeerTest()
        {
            File.Delete(AcarsData);
            listener.Start();
        }

        // Shows MainForm with the port box set before load, and accepts its link.
        protected void Open()
        {
            form = UiThread.Run(() => { var f = new MainForm(); ((Control)Member("ServerPort").GetValue(f)).Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(); f.Show(); return f; });
            Accept();
        }

        protected void Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(30000));
            peer = accept.Result;
            var reader = new StreamReader(peer.GetStream());
            new Thread(() => { try { string line; while ((line = reader.ReadLine()) != null) received.Add(line); } catch (IOException) { } catch (ObjectDisposedException) { } }) { IsBackground = true }.Start();
        }

        protected void Close()
        {
            form?.Invoke((Action)form.Close);
            peer?.Close();
        }

        public virtual void Dispose()
        {
            Close();
            listener.Stop();
            File.Delete(AcarsData);
        }

        protected static FieldInfo Member(string name) => typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        protected Control Box(string name) => Field<Control>(name);
        protected T Field<T>(string name) => (T)form.Invoke((Func<object>)(() => Member(name).GetValue(form)));
        protected string Text(string name) => (string)form.Invoke((Func<object>)(() => Box(name).Text));
        protected void Send(string line) { var bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n"); peer.GetStream().Write(bytes, 0, bytes.Length); }
        protected void Keys(params string[] keys) { foreach (var key in keys) Send("Qs75=" + key); }

        // Takes what VELVENO sent until a line starts with the text (its rows: "Qs<76+row>=<mode><text>").
        protected string Expect(string start)
        {
            var seen = new List<string>();
            while (received.TryTake(out string line, 30000)) { seen.Add(line); if (line.StartsWith(start, StringComparison.Ordinal)) return line; }
            throw new Xunit.Sdk.XunitException("VELVENO did not send " + start + ", only:\n" + string.Join("\n", seen));
        }
    }

    // The NORRIDOR link and the CDU INIT pages through MainForm.
    [Collection("MainForm")]
    public class NorridorLinkTests : NorridorPeerTest
    {
        public NorridorLinkTests() => Open();

        private string FuelId() => Expect("addon=GROUND.HANDLING;;;;V1|EVENT|2|FUEL.PREPARE|").Split('|').Last();

        [Fact]
        public void Link_resets_the_ground_session_and_draws_INIT_on_each_connect_and_reports_its_state()
        {
            Expect("addon=GROUND.HANDLING;;;;V1|QUERY|");
            Expect("addon=GROUND.COMPANIES;;;;1|REQUEST|");
            Expect("Qs76=+ACARS_INIT/PRES______1/2");
            Send("Qs0=D-ABCD");
            Keys("A");
            Expect("Qs89=+A");
            Assert.Equal("D-ABCD", Field<string>("NORRIDORReg"));
            Assert.True(Field<bool>("_norridorRegistrationReceived"));
            Assert.StartsWith("Connected", Text("NORRIDORStatusTile"));
            Assert.Equal(MetroFramework.MetroColorStyle.Green, Field<MetroFramework.Controls.MetroTile>("NORRIDORStatusTile").Style);
            Thread.Sleep(1500);
            Assert.True(int.TryParse(Text("NORRIDORSentSecond"), out _));

            peer.Close();
            Accept();
            Expect("addon=GROUND.HANDLING;;;;V1|QUERY|");
            Expect("Qs76=+ACARS_INIT/PRES");
            Assert.StartsWith("Connected", Text("NORRIDORStatusTile"));
        }

        [Fact]
        public void Keypad_and_INIT_keys_enter_the_flight_and_it_survives_a_restart()
        {
            form.Invoke((Action)(() => Box("ShortAirlineCodeBox").Text = "XY"));
            Keys("X", "Y", "1", "2", "3", "CLR");
            Expect("Qs89=+XY123");
            Expect("Qs89=+XY12");
            Keys("41");
            Expect("Qs78=+XY12____");
            Keys("E", "D", "D", "F", "42", "E", "G", "L", "L", "X", "43");
            Expect("Qs80=+EDDF_________________[_]");
            Expect("Qs89=+INVALID ENTRY");
            Keys("CLR", "E", "G", "L", "L", "43", "1", ".", "5", "45", "CLR", "1", "3", "0", "45");
            Expect("Qs82=+EGLL");
            Expect("Qs89=+INVALID ENTRY");
            Expect("Qs86=+0130");

            Close();
            Open();
            Expect("Qs78=+12____");
            Expect("Qs82=+EGLL");
            Keys("DEL");
            Expect("Qs89=+DELETE");
            Keys("41");
            Expect("Qs78=+________________________");
            Assert.Equal("____", Field<AcarsInfo>("Acars").Dept);
        }

        [Fact]
        public void Fuel_entry_sends_the_prefuel_command_within_its_limit_and_units()
        {
            Send("Qs438=1;2;3;4;5;6;7;8;9;0;11");
            Keys("1", "2", ".", "5", "44");
            Expect("Qs84=+12.5_");
            Assert.Equal("Qs438=1;2;3;4;5;6;7;8;9;27558;11;", Expect("Qs438="));
            Keys("2", "5", "0", "44");
            Expect("Qs89=+INVALID ENTRY");
            form.Invoke((Action)(() => Member("UnitsOfMeasure").SetValue(form, "LB")));
            Keys("CLR", "2", "5", "0", "44");
            Assert.Equal("Qs438=1;2;3;4;5;6;7;8;9;250000;11;", Expect("Qs438="));
        }

        [Fact]
        public void Ready_to_board_prefuels_after_FUEL_READY_and_clearing_it_releases_the_vehicle()
        {
            Keys("5", "44", "52");
            Expect("Qs80=+_____________________[Y]");
            string id = FuelId();
            Send("addon=GROUND.HANDLING;;;;V1|EVENT|2|FUEL.READY|" + id);
            Expect("Qi220=1");
            Keys("52");
            Expect("Qs80=+_____________________[_]");
            Expect("addon=GROUND.HANDLING;;;;V1|EVENT|2|FUEL.RELEASE|" + id);
            Expect("Qi220=0");
            var stream = Field<StreamInfo>("streamInfo");
            Assert.Equal(0, stream.FuelTruck);
            Assert.True(stream.FuelEndTime >= stream.FuelStartTime);

            Keys("52");
            FuelId();
            Keys("52");
            Expect("addon=GROUND.HANDLING;;;;V1|EVENT|2|FUEL.RELEASE|");
            Send("Qi220=1");
            Keys("B");
            Expect("Qs89=+B");
            Assert.Equal(1, Field<StreamInfo>("streamInfo").FuelTruck);
        }

        [Fact]
        public void Page_keys_open_the_ACARS_menu_INIT_2_crew_and_previous_flight_pages()
        {
            form.Invoke((Action)(() => Field<AcarsInfo>("Acars").PreviousFlightReport.Add("FLIGHT=XY12")));
            Keys("46");
            Expect("Qs76=+ACARS_MENU");
            Keys("41", "50");
            Expect("Qs76=+ACARS_INIT/PRES______1/2");
            Expect("Qs76=+ACARS_INIT/PRES______2/2");
            Keys("46", "53");
            Expect("Qs76=+ACARS_CREW");
            Expect("Qs77=-CAPT");
            Keys("46", "54");
            Expect("Qs78=+XY12_");
            Expect("Qs80=+-----");
            Keys("50", "46");
            Expect("Qs76=+ACARS_PREV_FLT_______2/2");
            Expect("Qs76=+ACARS_INIT/PRES______1/2");
        }
    }
}
