using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NORRIDOR.Velveno.Core;
using NORRIDOR.Velveno.UI;
using Xunit;

[assembly: NORRIDOR.Velveno.Tests.UiThreadFirst]

namespace NORRIDOR.Velveno.Tests
{
    // Mono's WindowsFormsSynchronizationContext posts every await continuation to the thread
    // that first made one, so the forms of a test run share one UI thread that lives as long as
    // the run and is started before any test body runs (UiThreadFirst). Two Mono faults are kept
    // off first: libgdiplus opens and closes an X connection as WinForms starts, and were it the
    // X server's only client Xvfb would reset and refuse WinForms' own, so the run holds one; and
    // the BeginInvoke queue, which runs newer entries first when it grows while wrapped, is grown
    // from its ten entries before the loop runs.
    internal static class UiThread
    {
        [DllImport("libX11")] private static extern IntPtr XOpenDisplay(IntPtr name);

        private static readonly Lazy<Control> invoker = new Lazy<Control>(() =>
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix) XOpenDisplay(IntPtr.Zero);
            var ready = new ManualResetEventSlim();
            Control control = null;
            var thread = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); control = new Control(); control.CreateControl(); for (int i = 0; i < 1000; i++) control.BeginInvoke((Action)(() => { })); ready.Set(); Application.Run(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        });

        internal static T Run<T>(Func<T> action) => (T)invoker.Value.Invoke(action);
        internal static void Run(Action action) => invoker.Value.Invoke(action);
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class UiThreadFirstAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) => UiThread.Run(() => 0);
    }

    // The ACARS state file and the appSettings are one for the test run, so the tests that open
    // MainForm or point the settings at their servers share this collection (or run alone).
    [CollectionDefinition("MainForm")]
    public class MainFormCollection { }

    // MainForm shown on the UI thread with a listener on port 0 standing in for NORRIDOR (the port
    // box is set before load): it reads the lines VELVENO sends and sends NORRIDOR's. Each starts
    // and ends without the ACARS state file. Test classes open one or derive from it.
    public class LinkedForm : IDisposable
    {
        private static readonly string AcarsData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "ACARSDATA.xml");
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private MainForm form;
        private TcpClient peer;

        public LinkedForm()
        {
            File.Delete(AcarsData);
            listener.Start();
        }

        // Shows MainForm with the port box set before load, and accepts its link.
        internal LinkedForm Open()
        {
            UiThread.Run(() => { form = new MainForm(); Field<Control>("ServerPort").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(); form.Show(); });
            Accept();
            return this;
        }

        internal void Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(30000));
            peer = accept.Result;
            var reader = new StreamReader(peer.GetStream());
            new Thread(() => { try { string line; while ((line = reader.ReadLine()) != null) received.Add(line); } catch (IOException) { } catch (ObjectDisposedException) { } }) { IsBackground = true }.Start();
        }

        internal void Close()
        {
            if (form != null) UiThread.Run(form.Close);
            Drop();
        }

        internal void Drop() => peer?.Close();

        public virtual void Dispose()
        {
            Close();
            listener.Stop();
            File.Delete(AcarsData);
        }

        // On the UI thread: a field's value (set first when a value is given), or what a method
        // returns for the arguments given as the value.
        internal object Member(string name, object value = null) => UiThread.Run(() =>
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var field = typeof(MainForm).GetField(name, flags);
            if (field == null) return typeof(MainForm).GetMethod(name, flags).Invoke(form, (object[])value ?? new object[0]);
            if (value != null) field.SetValue(form, value);
            return field.GetValue(form);
        });

        internal T Field<T>(string name) => (T)Member(name);
        internal string Text(string name) => UiThread.Run(() => Field<Control>(name).Text);
        internal void Send(string line) { var bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n"); peer.GetStream().Write(bytes, 0, bytes.Length); }
        internal void Keys(params string[] keys) { foreach (var key in keys) Send("Qs75=" + key); }

        // Waits up to a minute for the condition, read on the UI thread.
        internal bool Until(Func<bool> done)
        {
            for (int i = 0; i < 600 && !UiThread.Run(done); i++) Thread.Sleep(100);
            return UiThread.Run(done);
        }

        // Takes what VELVENO sent until a line starts with the text (its rows: "Qs<76+row>=<mode><text>").
        internal string Expect(string start)
        {
            var seen = new List<string>();
            while (received.TryTake(out string line, 30000)) { seen.Add(line); if (line.StartsWith(start, StringComparison.Ordinal)) return line; }
            throw new Xunit.Sdk.XunitException("VELVENO did not send " + start + ", only:\n" + string.Join("\n", seen));
        }
    }

    // The NORRIDOR link and the CDU INIT pages through MainForm: NORRIDOR sends CDU keys as
    // "Qs75=<key>" and reads the rows VELVENO draws.
    [Collection("MainForm")]
    public class NorridorLinkTests : LinkedForm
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

            Drop();
            Accept();
            Expect("addon=GROUND.HANDLING;;;;V1|QUERY|");
            Expect("Qs76=+ACARS_INIT/PRES");
            Assert.StartsWith("Connected", Text("NORRIDORStatusTile"));
        }

        [Fact]
        public void Keypad_and_INIT_keys_enter_the_flight_and_it_survives_a_restart()
        {
            UiThread.Run(() => Field<Control>("ShortAirlineCodeBox").Text = "XY");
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
            Member("UnitsOfMeasure", "LB");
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
            Keys("46");
            Expect("Qs76=+ACARS_MENU");
            Keys("41", "50");
            Expect("Qs76=+ACARS_INIT/PRES______1/2");
            Expect("Qs76=+ACARS_INIT/PRES______2/2");
            Keys("46", "53");
            Expect("Qs76=+ACARS_CREW");
            Expect("Qs77=-CAPT");
            Keys("46", "54");
            Expect("Qs78=+-----");
            Expect("Qs80=+-----");
            Keys("50", "46");
            Expect("Qs76=+ACARS_PREV_FLT_______2/2");
            Expect("Qs76=+ACARS_INIT/PRES______1/2");
        }
    }
}
