using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NORRIDOR.Velveno.UI;

// Company lines, fields separated by '|' and each URI-escaped (Uri.EscapeDataString):
//
//   addon=GROUND.COMPANIES;;;;1|<kind>|<client id>|<generation>|<flight>|<registration>|<airport>|<source>|<authority id>|<cycle id>|<revision>|<locked 0/1>|<handling>|<catering>|<fuel>
//
//   kind  REQUEST (ask for the current state), PROPOSE (a client's choice) or STATE (the authority's
//         selection; the authority id is its STATE3 session, the cycle id its turnaround cycle)
//   an empty flight, registration or cycle id matches any
//
// Example:
//   addon=GROUND.COMPANIES;;;;1|STATE|9c1e|3|NRD123|D-ABCD|EDDF|VELVENO%20INIT|s-7f3a|TA-0192|5|1|WISAG%20Ground%20Service|LSG%20Sky%20Chefs|Air%20BP
namespace Syvalia.GroundServices
{
    /// <summary>
    /// The handling, catering and fuel companies chosen for one flight at one airport, with the
    /// client, authority and revision that the selection rules compare.
    /// </summary>
    internal sealed class CompanySelection
    {
        public string ClientId { get; set; } = "";
        public long Generation { get; set; }
        public string FlightIdentity { get; set; } = "";
        public string Registration { get; set; } = "";
        public string Airport { get; set; } = "";
        public string Source { get; set; } = "";
        public string AuthorityId { get; set; } = "";
        public string CycleId { get; set; } = "";
        public long Revision { get; set; }
        public bool Locked { get; set; }
        public string Handling { get; set; } = "";
        public string Catering { get; set; } = "";
        public string FuelName { get; set; } = "";
        public CompanySelection Copy() => (CompanySelection)MemberwiseClone();
    }

    /// <summary>
    /// The shipped company catalogue, Resources/companies.csv beside the program: one row per
    /// airport (airport,handling,catering,fuel) and a "*" row for airports not listed.
    /// </summary>
    internal sealed class CompanyCatalogue
    {
        private readonly Dictionary<string, string[]> rows = new Dictionary<string, string[]>(StringComparer.Ordinal);

        public CompanyCatalogue() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "companies.csv")) { }
        /// <summary>
        /// Blank lines, '#' comments and the header row are skipped; a row without four fields is
        /// ignored. A missing or unreadable file is logged and leaves the catalogue empty, so the
        /// company names stay blank rather than the init failing.
        /// </summary>
        public CompanyCatalogue(string path)
        {
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { UiDiagnosticsLog.Write("Company catalogue unavailable", ex); return; }
            foreach (var line in lines)
            {
                var f = line.Split(',').Select(s => s.Trim()).ToArray();
                if (line.TrimStart().StartsWith("#", StringComparison.Ordinal) || f.Length != 4 || f[0].Equals("airport", StringComparison.OrdinalIgnoreCase)) continue;
                rows[f[0].ToUpperInvariant()] = f;
            }
        }

        /// <summary>
        /// An ICAO airport code: exactly four letters A-Z.
        /// </summary>
        public static bool ValidAirport(string icao) => icao != null && icao.Length == 4 && icao.All(c => c >= 'A' && c <= 'Z');

        /// <summary>
        /// Returns a copy of the selection with the airport's companies, or the "*" row's when the
        /// airport is not listed (or blank).
        /// </summary>
        public CompanySelection Select(CompanySelection selection)
        {
            string[] row;
            if (!rows.TryGetValue((selection.Airport ?? "").Trim().ToUpperInvariant(), out row)) rows.TryGetValue("*", out row);
            var result = selection.Copy();
            result.Handling = row?[1] ?? ""; result.Catering = row?[2] ?? ""; result.FuelName = row?[3] ?? "";
            return result;
        }
    }

    internal static class CompanyWire
    {
        private const string Prefix = "addon=GROUND.COMPANIES;;;;1|";
        private const int Fields = 14;

        public static string Write(string kind, CompanySelection s)
        {
            var fields = new[] { kind, s.ClientId, s.Generation.ToString(CultureInfo.InvariantCulture), s.FlightIdentity, s.Registration, s.Airport, s.Source, s.AuthorityId, s.CycleId, s.Revision.ToString(CultureInfo.InvariantCulture), s.Locked ? "1" : "0", s.Handling, s.Catering, s.FuelName };
            return Prefix + string.Join("|", fields.Select(f => Uri.EscapeDataString(f ?? ""))) + "\n";
        }

        /// <summary>
        /// False when the prefix, field count, kind, numbers or locked flag are wrong, or a field
        /// is not valid escaping.
        /// </summary>
        public static bool TryRead(string line, out string kind, out CompanySelection selection)
        {
            kind = null; selection = null;
            if (line == null || line.Length > 32768 || !line.StartsWith(Prefix, StringComparison.Ordinal)) return false;
            string[] f;
            try { f = line.Substring(Prefix.Length).TrimEnd('\r', '\n').Split('|').Select(Uri.UnescapeDataString).ToArray(); }
            catch (UriFormatException) { return false; }
            long generation, revision;
            if (f.Length != Fields || f[0].Length == 0 || (f[10] != "0" && f[10] != "1")) return false;
            if (!long.TryParse(f[2], NumberStyles.None, CultureInfo.InvariantCulture, out generation) || !long.TryParse(f[9], NumberStyles.None, CultureInfo.InvariantCulture, out revision)) return false;
            kind = f[0];
            selection = new CompanySelection { ClientId = f[1], Generation = generation, FlightIdentity = f[3], Registration = f[4], Airport = f[5], Source = f[6], AuthorityId = f[7], CycleId = f[8], Revision = revision, Locked = f[10] == "1", Handling = f[11], Catering = f[12], FuelName = f[13] };
            return true;
        }
    }
}
