using System;
using System.Windows.Forms;
using MetroFramework;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    // The NORRIDOR link and the dispatch of its lines.
    public partial class MainForm
    {
        // NORRIDOR sends each CDU key as "Qs75=<key>": one character typed on the keypad, CLR,
        // DEL, or a two-digit key number (41-46 the left line-select keys, 50 NEXT PAGE, 51-56 the
        // right line-select keys).
        private const string CduKeyVariable = "Qs75";
        private readonly NorridorSocket NORRIDORSocket = new NorridorSocket();
        private readonly Timer norridorRateTimer = new Timer { Interval = 1000 };
        private OrchestrationLink orchestrationLink;
        private string NORRIDORReg = "";
        private bool _norridorRegistrationReceived;
        private string[] FuelBits = new string[11];

        private bool IsNorridorConnected => NORRIDORSocket.IsConnected;

        private void StartNorridorLink()
        {
            orchestrationLink = new OrchestrationLink(line => NORRIDORSocket.SendMessage(line));
            NORRIDORSocket.LineReceived += line => OnUiThread(() => ObserveNorridorLine(line));
            NORRIDORSocket.Connected += () => OnUiThread(NorridorConnected);
            NORRIDORSocket.Lost += () => OnUiThread(() => NORRIDORStatusTile.Text = "Lost — reconnecting");
            norridorRateTimer.Tick += (s, e) => NORRIDORSentSecond.Text = NORRIDORSocket.TakeSentCount().ToString();
            norridorRateTimer.Start();
            if (int.TryParse(ServerPort.Text.Trim(), out int port)) NORRIDORSocket.Start(ServerIP.Text.Trim(), port);
            else NORRIDORStatusTile.Text = "Idle — invalid NORRIDOR port";
        }

        private void StopNorridorLink()
        {
            norridorRateTimer.Stop();
            NORRIDORSocket.Stop();
        }

        // The socket thread's events run on the UI thread; once the window is gone they are dropped.
        private void OnUiThread(Action action)
        {
            try { if (IsHandleCreated && !IsDisposed) BeginInvoke(action); }
            catch (InvalidOperationException) { }
        }

        private void NorridorConnected()
        {
            NORRIDORStatusTile.Text = "Connected — " + ServerIP.Text.Trim() + ":" + ServerPort.Text.Trim();
            _norridorRegistrationReceived = false;
            orchestrationLink.ResetSession(null);
            ClearScreen();
            DrawInitPage(false);
            DrawScratchpad();
        }

        private void ObserveNorridorLine(string line)
        {
            if (line.StartsWith("addon=GROUND.", StringComparison.Ordinal))
            {
                orchestrationLink.ObserveNorridorLine(line);
                return;
            }
            string[] split = line.Split('=');
            if (split.Length < 2 || !line.StartsWith("Q", StringComparison.Ordinal)) return;
            string value = line.Substring(split[0].Length + 1);
            ObserveGpsPosition(split[0], value);
            if (split[0] == "Qs0")
            {
                NORRIDORReg = value.Trim();
                _norridorRegistrationReceived = true;
            }
            else if (split[0] == CduKeyVariable) ObserveCduKey(split);
            else if (split[0] == "Qs438")
            {
                // Missing fields stay blank, so key 44 always has eleven to send back.
                string[] bits = value.Split(';');
                for (int i = 0; i < FuelBits.Length; i++) FuelBits[i] = i < bits.Length ? bits[i] : "";
            }
            else if (split[0] == "Qi220" && int.TryParse(value.Trim(), out int state)) HandleFuelTruckState(state, "NORRIDOR Qi220");
        }

        // Line-select keys go to ProcessCDUButton on INIT page 1 and to ProcessAcarsPageButton on
        // the other ACARS pages; keypad keys edit the scratchpad.
        private void ObserveCduKey(string[] split)
        {
            string key = split[1];
            if (key.Length == 2 && char.IsDigit(key[0]) && char.IsDigit(key[1]))
            {
                if (AcarsMenuActive) ProcessAcarsPageButton(key);
                else ProcessCDUButton(split);
                return;
            }
            if (key == "CLR") cduScratchpad.PressClear();
            else if (key == "DEL") cduScratchpad.ShowMessage("DELETE");
            else if (key.Length == 1) cduScratchpad.EnterText(key);
            else return;
            DrawScratchpad();
        }

        private void NORRIDORStatusTile_TextChanged(object sender, EventArgs e)
        {
            string text = NORRIDORStatusTile.Text;
            NORRIDORStatusTile.Style = text.StartsWith("Connected") ? MetroColorStyle.Green : text.StartsWith("Lost") ? MetroColorStyle.Red : MetroColorStyle.White;
        }
    }
}
