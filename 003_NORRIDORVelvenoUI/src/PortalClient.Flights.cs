using System;
using System.Threading.Tasks;

namespace NORRIDOR.Velveno.UI
{
    // The planning portal's flights: the company data the INIT DATA uplink applies.
    internal sealed partial class PortalClient
    {
        /// <summary>
        /// GET api/flights/{flight number}. Null when the portal does not know the flight (404);
        /// other failures throw.
        /// </summary>
        internal Task<PortalFlightContext> LookupFlightAsync(string flightNumber) =>
            GetJsonAsync<PortalFlightContext>("api/flights/" + Uri.EscapeDataString(flightNumber));
    }
}
