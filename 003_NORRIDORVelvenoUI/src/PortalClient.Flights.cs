using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace NORRIDOR.Velveno.UI
{
    // The planning portal's flights: the company data the INIT DATA uplink applies.
    internal sealed partial class PortalClient
    {
        /// <summary>
        /// GET {PortalUrl}api/flights/{flight number} with the PortalToken as bearer token. Null when
        /// the portal does not know the flight (404); other failures throw.
        /// </summary>
        internal static async Task<PortalFlightContext> LookupFlightAsync(string flightNumber)
        {
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
            using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(ConfigurationManager.AppSettings["PortalUrl"]), "api/flights/" + Uri.EscapeDataString(flightNumber))))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ConfigurationManager.AppSettings["PortalToken"]);
                using (var response = await http.SendAsync(request))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound) return null;
                    response.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<PortalFlightContext>(await response.Content.ReadAsStringAsync());
                }
            }
        }
    }
}
