using System;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    // The NORRIDOR link and the dispatch of its lines.
    public partial class MainForm
    {
        private readonly NorridorSocket NORRIDORSocket = new NorridorSocket();
        private OrchestrationLink turnaroundStageCoordinator;
        private string NORRIDORReg = "";
        private bool _norridorRegistrationReceived;
        private string[] FuelBits = new string[11];

        private bool IsNorridorConnected => NORRIDORSocket.IsConnected;

        private void StartNorridorLink()
        {
            turnaroundStageCoordinator = new OrchestrationLink(line => NORRIDORSocket.SendMessage(line));
        }

        private void StopNorridorLink()
        {
        }

        private void NORRIDORStatusTile_TextChanged(object sender, EventArgs e)
        {
        }
    }
}
