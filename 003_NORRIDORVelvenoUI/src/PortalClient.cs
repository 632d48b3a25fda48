using System;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// The planning portal client.
    /// </summary>
    internal sealed partial class PortalClient
    {
        public bool IsAuthorized => false;
        public int? SelectedFleetId => null;

        public void QueueStreamInfo(StreamInfo info)
        {
        }

        public void QueueTechLogState(string defectId, int state)
        {
        }

        public void ReportTurnaroundTelemetryIdle(string reason)
        {
        }
    }
}
