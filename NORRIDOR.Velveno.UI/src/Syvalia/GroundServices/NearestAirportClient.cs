using System;
using System.Configuration;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Syvalia.GroundServices
{
    internal sealed class NearbyAirport
    {
        public string Icao { get; set; } = "";
    }

    /// <summary>
    /// Finds the airport nearest to NORRIDOR's aircraft position through the navdata web service
    /// at the appSettings address "NavdataUrl":
    ///   GET {NavdataUrl}nearest?lat=51.4700&amp;lon=-0.4543
    ///   → {"icao":"EGLL","name":"London Heathrow","distanceNm":0.3}
    /// Only "icao" is read; an answer without it (or with null) means no airport is near.
    /// </summary>
    internal static class NearestAirportClient
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// NORRIDOR's position value is "lat;lon" in decimal degrees with a '.' decimal point,
        /// north and east positive, e.g. "51.4700;-0.4543". Anything else, or a value out of
        /// range, is rejected.
        /// </summary>
        public static bool Position(string norridorPosition, out double lat, out double lon)
        {
            lat = lon = 0;
            var f = (norridorPosition ?? "").Split(';');
            return f.Length == 2
                && double.TryParse(f[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) && lat >= -90 && lat <= 90
                && double.TryParse(f[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon) && lon >= -180 && lon <= 180;
        }

        /// <summary>
        /// Throws InvalidOperationException when the setting is missing or the answer names an
        /// invalid code, HttpRequestException on a failed request, TaskCanceledException on a
        /// timeout or cancellation and JsonException on an answer that is not JSON.
        /// </summary>
        public static async Task<NearbyAirport> LookupAsync(double lat, double lon, CancellationToken token)
        {
            var setting = ConfigurationManager.AppSettings["NavdataUrl"];
            Uri root;
            if (string.IsNullOrWhiteSpace(setting) || !Uri.TryCreate(setting.Trim().TrimEnd('/') + "/", UriKind.Absolute, out root)) throw new InvalidOperationException("NavdataUrl is not set to an absolute address.");
            var address = new Uri(root, "nearest?lat=" + lat.ToString("0.######", CultureInfo.InvariantCulture) + "&lon=" + lon.ToString("0.######", CultureInfo.InvariantCulture));
            using (var response = await http.GetAsync(address, token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var answer = JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)) as JObject;
                var code = answer?["icao"];
                if (answer == null || (code != null && code.Type != JTokenType.String && code.Type != JTokenType.Null)) throw new InvalidOperationException("Navdata answer is not an airport object.");
                var icao = ((string)code ?? "").Trim().ToUpperInvariant();
                if (icao.Length == 0) return null;
                if (!CompanyCatalogue.ValidAirport(icao)) throw new InvalidOperationException("Navdata answered an invalid airport code: " + icao);
                return new NearbyAirport { Icao = icao };
            }
        }
    }
}
