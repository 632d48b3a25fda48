/*
 * Keeps the weather request's ident and mode. Sync fills both from the departure airport, or from
 * the destination after Airborne. User changes through SetIdent and Cycle stop Sync from replacing
 * the value they set. Erase blanks the ident and blocks refill until Open. Each change calls Edit,
 * which raises Revision and clears IdentSent.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class WeatherMenuState
    {
        public long Revision { get; private set; }
        public bool IdentSent { get; set; }
        public string Ident { get; private set; } = "bbbb";
        public WeatherAtisMode Mode { get; private set; } = WeatherAtisMode.Departure;
        private bool departed, identOverride, typeOverride, erased;
        public string ModeText => Mode == WeatherAtisMode.Departure ? "DEPARTURE" :
            Mode == WeatherAtisMode.Arrival ? "ARRIVAL" : Mode == WeatherAtisMode.Update ? "UPDATE" : "UPDATE OFF";
        public void Edit() { Revision++; IdentSent = false; }
        public void Reset()
        {
            departed = identOverride = typeOverride = erased = false;
            Ident = "bbbb"; Mode = WeatherAtisMode.Departure; Edit();
        }
        public void Airborne() { departed = true; }
        public void Sync(string dep, string dest)
        {
            var oldIdent = Ident; var oldMode = Mode;
            if (!identOverride && !erased)
            {
                var airport = AtcRequestDraft.Clean(departed ? dest : dep);
                // An airport that is not exactly four letters falls back to "bbbb".
                Ident = Regex.IsMatch(airport, "^[A-Z]{4}$") ? airport : "bbbb";
            }
            if (!typeOverride) Mode = departed ? WeatherAtisMode.Arrival : WeatherAtisMode.Departure;
            // Edit runs only on a real change, so repeated syncs leave Revision unchanged.
            if (oldIdent != Ident || oldMode != Mode) Edit();
        }
        public void Open() { erased = false; }
        public bool SetIdent(string text)
        {
            var value = (text ?? "").Trim().ToUpperInvariant();
            // Accepts two or four letters after trimming and upper-casing; " ab " becomes "AB".
            if (!Regex.IsMatch(value, "^([A-Z]{2}|[A-Z]{4})$")) return false;
            Ident = value; identOverride = true; erased = false; Edit(); return true;
        }
        /// <summary>
        /// Steps through the four enum values and wraps back to value 0.
        /// </summary>
        public void Cycle() { Mode = (WeatherAtisMode)(((int)Mode + 1) % 4); typeOverride = true; Edit(); }
        public void Erase() { identOverride = false; erased = true; Ident = "bbbb"; Edit(); }
    }
}
