using System;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    // The ACARS pages drawn on NORRIDOR's CDU.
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

        private void ShowCduScratchpadMessage(string message) => cduScratchpad.ShowMessage(message);
        private void ClearCDUScratchPad() => cduScratchpad.SetEntry("");
        private void InvalidCDUScratchPad() => ShowCduScratchpadMessage("INVALID ENTRY");

        private void ClearScreen()
        {
        }

        private void CDULine(string text, string qcode, string mode)
        {
        }

        private void DrawInitPage(bool refresh)
        {
        }

        private void DrawInitPage2(bool refresh)
        {
        }

        private void DrawCrewMenu()
        {
        }

        private void DrawAcarsMenu()
        {
        }

        private void OpenPreviousFlight()
        {
        }

        private void ResetExtendedAcarsPages(bool initData)
        {
        }

        private void WriteXML()
        {
        }

        private void ReadXML()
        {
        }
    }
}
