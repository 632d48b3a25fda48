using System;
using System.IO;
using System.Xml.Serialization;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    // The ACARS pages drawn on NORRIDOR's CDU. The screen has 14 rows of 24 characters, each its
    // own variable: row r is "Qs" + (76 + r) — row 0 the title, rows 1-12 the label and data rows of
    // line-select keys 1-6 (so Qs80 is the second data row), row 13 (Qs89) the scratchpad. A row
    // is sent as "<variable>=<mode><text>", mode "+" large font, "-" small font; '_' is a blank.
    public partial class MainForm
    {
        private AcarsInfo Acars = new AcarsInfo();
        private readonly CduScratchpadState cduScratchpad = new CduScratchpadState();
        private int ActiveVelveno = (int)VelvenoPage.Initial;
        private bool AcarsMenuActive;

        private string CDUScratchpad => cduScratchpad.Text;
        private string AirLineCode => ShortAirlineCodeBox.Text.Trim().ToUpperInvariant();
        private string LongAirLineCode => LongAirlineCodeBox.Text.Trim().ToUpperInvariant();
        private string UnitsOfMeasure = "KG";
        private static string AcarsDataPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "ACARSDATA.xml");

        private void ShowCduScratchpadMessage(string message) { cduScratchpad.ShowMessage(message); DrawScratchpad(); }
        private void ClearCDUScratchPad() { cduScratchpad.SetEntry(""); DrawScratchpad(); }
        private void InvalidCDUScratchPad() => ShowCduScratchpadMessage("INVALID ENTRY");
        private void DrawScratchpad() => CDULine(cduScratchpad.Text, CduRow(13), "+");
        private static string CduRow(int row) => "Qs" + (76 + row);

        // Blanks the title and the twelve key rows; the scratchpad keeps its text.
        private void ClearScreen()
        {
            for (int row = 0; row < 13; row++) CDULine("", CduRow(row), "+");
        }

        private void CDULine(string text, string qcode, string mode)
        {
            NORRIDORSocket.SendMessage(qcode + "=" + mode + text + "\n");
        }

        private void DrawPage(VelvenoPage page, string title, string[] rows)
        {
            ActiveVelveno = (int)page;
            CDULine(title, CduRow(0), "+");
            for (int i = 0; i < 12; i++) CDULine(rows[i], CduRow(i + 1), i % 2 == 0 ? "-" : "+");
        }

        private static string Row(string left, string right) => PreviousFlightLayout.Columns(left, right);

        // With refresh the page is redrawn only while it is showing; otherwise it becomes the page.
        private void DrawInitPage(bool refresh)
        {
            if (refresh && ActiveVelveno != (int)VelvenoPage.Init) return;
            AcarsMenuActive = false;
            DrawPage(VelvenoPage.Init, Row("ACARS INIT/PRES", "1/2"), new[] {
                Row("FLT NO", ""), Row(Acars.FltNo.Length > 0 ? AirLineCode + Acars.FltNo : "", ""),
                Row("DEP", "RTB"), Acars.Dept + "_________________" + Acars.ReadyToBoard,
                Row("DEST", ""), Row(Acars.Dest, "CREW>"),
                Row("FUEL " + UnitsOfMeasure + " X1000", ""), Row(Acars.FOB, "PREV FLT>"),
                Row("ETE", ""), Row(Acars.ETE, "INIT DATA>"),
                new string('-', 24), Row("<ACARS MENU", "") });
        }

        private void DrawInitPage2(bool refresh)
        {
            if (refresh && ActiveVelveno != (int)VelvenoPage.InitAfterOff) return;
            DrawPage(VelvenoPage.InitAfterOff, Row("ACARS INIT/PRES", "2/2"), new[] {
                Row("STD", "UNITS"), Row(Acars.STD, UnitsOfMeasure),
                Row("AIRLINE", ""), Row(AirLineCode + "/" + LongAirLineCode, ""),
                "", "", "", "", "", "", new string('-', 24), Row("<INIT/PRES", "") });
        }

        private void DrawCrewMenu()
        {
            DrawPage(VelvenoPage.Crew, Row("ACARS CREW", ""), new[] {
                Row("CAPT", "CO-PILOT"), Row(Acars.Captain, Acars.FirstOfficer),
                "", "", "", "", "", "", "", "", new string('-', 24), Row("<INIT/PRES", "") });
        }

        private void DrawAcarsMenu()
        {
            DrawPage(VelvenoPage.Menu, Row("ACARS MENU", ""), new[] {
                "", Row("<INIT/PRES", ""), "", "", "", "", "", "", "", "", "", "" });
        }

        private void OpenPreviousFlight() => DrawPreviousFlight(1);

        // Page 1 flight, 2 times and fuel, 3 crew. No final report of the previous flight reaches
        // this program, so the layout shows its blank values.
        private void DrawPreviousFlight(int page)
        {
            AcarsMenuActive = true;
            DrawPage((VelvenoPage)((int)VelvenoPage.PreviousFlight1 + page - 1), Row("ACARS PREV FLT", page == 3 ? "CREW" : page + "/2"), PreviousFlightLayout.Lines(new FinalReportSnapshot(), page, UnitsOfMeasure == "LB"));
        }

        // Keys of the pages other than INIT 1/2: L6 returns (from the previous flight's crew page to
        // its first page, else to INIT), the menu's L1 and NEXT PAGE on INIT 2/2 open INIT, NEXT PAGE
        // turns the previous flight's pages and R3 opens its crew details.
        private void ProcessAcarsPageButton(string key)
        {
            var page = (VelvenoPage)ActiveVelveno;
            if (key == "46" && page == VelvenoPage.PreviousFlightCrew) DrawPreviousFlight(1);
            else if (key == "46" || (key == "41" && page == VelvenoPage.Menu) || (key == "50" && page == VelvenoPage.InitAfterOff)) DrawInitPage(false);
            else if (key == "50" && (page == VelvenoPage.PreviousFlight1 || page == VelvenoPage.PreviousFlight2)) DrawPreviousFlight(page == VelvenoPage.PreviousFlight1 ? 2 : 1);
            else if (key == "53" && page == VelvenoPage.PreviousFlight1) DrawPreviousFlight(3);
        }

        // The extended ACARS pages (weather, messages, ATC requests…) are not part of this program,
        // so a new flight or INIT DATA has no page state of theirs to reset.
        private void ResetExtendedAcarsPages(bool initData)
        {
        }

        // The ACARS state goes to Resources/ACARSDATA.xml beside the program and is read back at
        // start; a file that cannot be written or read is logged and left.
        private void WriteXML()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AcarsDataPath));
                using (var file = File.Create(AcarsDataPath)) new XmlSerializer(typeof(AcarsInfo)).Serialize(file, Acars);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { UiDiagnosticsLog.Write("ACARSDATA.xml not written", ex); }
        }

        private void ReadXML()
        {
            if (!File.Exists(AcarsDataPath)) return;
            try
            {
                using (var file = File.OpenRead(AcarsDataPath)) Acars = (AcarsInfo)new XmlSerializer(typeof(AcarsInfo)).Deserialize(file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException) { UiDiagnosticsLog.Write("ACARSDATA.xml not read", ex); }
        }
    }
}
