/*
 * Bundles, for one portal aircraft sync, the chosen portal option, the checked-out aircraft and
 * the file download outcome.
 */
using System.Net.Http;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class PortalAircraftSyncResult
    {
        public PortalAircraftOption SelectedAircraft { get; set; }
        public CheckedOutAircraft ActiveAircraft { get; set; }
        public AircraftFileDownloadResult Files { get; set; }
    }
}
