using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NORRIDOR.Velveno.UI
{
    // Hoppie ACARS, the company data uplink and the AZF message.
    public partial class MainForm
    {
        private readonly HoppieClient Hoppie = new HoppieClient();
        private long? _activePortalFlightId;
        private PortalFlightContext _activePortalFlightContext;
        private readonly Timer AcarsFinalRepTimer = new Timer();

        private void HoppieConnection_Click(object sender, EventArgs e)
        {
        }

        private void CrewUplinkTile_Click(object sender, EventArgs e)
        {
        }

        private void RouteUplinkTile_Click(object sender, EventArgs e)
        {
        }

        private Task<bool> DispatchDataUplinkAsync(string scope) => Task.FromResult(false);

        private void ConfirmFallbackHoppieCallsign(string flightNumber)
        {
        }

        private void ClearHoppieFlightIdentity()
        {
        }

        private void RestoreConfiguredAirlineIdentity()
        {
        }

        private void CancelPendingAzf(string reason)
        {
        }

        private void ScheduleAzfMessage(PortalFlightContext flight)
        {
        }

        private bool TryConvertToDateTime(string value, out DateTime time)
        {
            time = default;
            return false;
        }

        private bool IsWithin25Minutes(DateTime time) => false;
    }

    /// <summary>
    /// The portal's flight for the entered flight number and registration.
    /// </summary>
    internal sealed class PortalFlightContext
    {
        public string DepartureIcao { get; set; }
        public double? OrderedFuelKg { get; set; }
    }

    /// <summary>
    /// The Hoppie ACARS network client.
    /// </summary>
    internal sealed class HoppieClient
    {
        public void Reset()
        {
        }

        public void ClearStoredMessages()
        {
        }
    }
}
