using System;
using System.Threading;

namespace NORRIDOR.Velveno.UI
{
    // Turnaround telemetry, tech log sync and flight status for the planning portal.
    public partial class MainForm
    {
        private PortalClient aircraftCheckoutClient;
        private readonly SemaphoreSlim _turnaroundTelemetryGate = new SemaphoreSlim(1, 1);
        private DateTime? _lastTurnaroundQueuedUtc;
        private bool _departureTurnaroundRequestedByInit;
        private DateTime? _departureTurnaroundRequestedUtc;
        private string _lastTechLogOperationError = string.Empty;
        private readonly NorridorVariables norridorVariables = new NorridorVariables();

        private void StartPortal()
        {
        }

        private void StopPortal()
        {
        }

        private void TryStartInitDepartureTurnaround()
        {
        }

        private bool FailTechLogOperation(string defectId, string reason)
        {
            _lastTechLogOperationError = reason;
            return false;
        }

        private void QueueFlightStatus(string status, string detail)
        {
        }
    }

    /// <summary>
    /// NORRIDOR's variable catalogue: malfunction names to their Q codes.
    /// </summary>
    internal sealed class NorridorVariables
    {
        public string GetQcode(string name) => null;
    }
}
