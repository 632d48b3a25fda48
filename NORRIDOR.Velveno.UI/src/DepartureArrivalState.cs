/*
 * Holds the editable fields and send status of a departure/arrival report, and gives static checks
 * for clock, fuel, flight number and slash-separated count input. Edit gives the report a new Id
 * and clears its send status, so a changed report has to be sent again. Snapshot copies the state
 * and gives the copy its own delay array, so later delay toggles do not change the copy.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class DepartureArrivalState
    {
        internal Guid Id = Guid.NewGuid();
        internal int Phase;
        internal string Etd = "", Ett = "", Etl = "";
        internal string Runway = "", Maas = "", Young = "", Chairs = "", Next = "";
        internal string Fuel = "", Burn = "", Text = "";
        internal bool Return, Dip, Val, EtlManual;
        internal bool[] Delays = new bool[8];
        internal static readonly string[] Codes = { "SLOT", "TECH", "CREW", "RAMP", "ARPT", "REAC", "PSGR", "WTHR" };
        /// <summary>
        /// Joins the codes whose flag in Delays is set; for example, Delays[1] and Delays[7] give
        /// "TECH WTHR".
        /// </summary>
        internal string DelayCodes { get { return string.Join(" ", Codes.Where((c, i) => Delays[i])); } }
        internal string Error;
        internal bool Pending, Accepted;
        internal string Prompt
        {
            // Pending takes priority over Accepted, and Error only shows when neither is set.
            get { return Pending ? "SENDING" : (Accepted ? "SENT>" : (Error == null ? "SEND>" : "SEND FAILED")); }
        }
        internal string Mark(bool selected) { return selected ? (Accepted ? "<ACT>" : "<SEL>") : ""; }
        internal void Edit() { Id = Guid.NewGuid(); Pending = Accepted = false; Error = null; }
        /// <summary>
        /// MemberwiseClone would share the Delays array, so the array is cloned separately.
        /// </summary>
        internal DepartureArrivalState Snapshot() { var s = (DepartureArrivalState)MemberwiseClone(); s.Delays = (bool[])Delays.Clone(); return s; }
        internal static bool Clock(string s) { return Regex.IsMatch(s ?? "", @"^(?:[01][0-9]|2[0-3])[0-5][0-9]$"); }
        internal static bool FuelValid(string s) { return Regex.IsMatch(s ?? "", @"^[0-9]{1,3}(?:[.][0-9])?$"); }
        internal static bool FlightValid(string s) { return Regex.IsMatch(s ?? "", @"^[A-Z]{3}[0-9]{1,4}$"); }
        internal static string Counts(string s, int count)
        {
            var p = (s ?? "").Split('/');
            // Returns null for blank input, more parts than count, or any part that is not 0 to 2
            // digits.
            if (string.IsNullOrWhiteSpace(s) || p.Length > count || p.Any(x => !Regex.IsMatch(x, @"^[0-9]{0,2}$"))) return null;
            // Pads to count parts with zeros and drops leading zeros; "07//3" with count 4 gives
            // "7/0/3/0".
            return string.Join("/", Enumerable.Range(0, count).Select(i => i < p.Length && p[i] != "" ? int.Parse(p[i]).ToString() : "0"));
        }
        internal static bool EttAvailable(string start, string now)
        {
            if (!Clock(start) || !Clock(now)) return false;
            Func<string,int> m=s=>int.Parse(s.Substring(0,2))*60+int.Parse(s.Substring(2));
            // Minutes elapsed wrap at midnight; start 2350 and now 0005 give
            // (5-1430+1440)%1440=15, so the result is false.
            return ((m(now)-m(start)+1440)%1440)>=20;
        }
    }
}
