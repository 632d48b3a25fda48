/*
 * Holds the send state of a performance request and checks and formats each CARD entry. Every
 * accepted Set, every changed departure sync, and every Reset calls Edit. Edit raises Revision and
 * returns Phase to DRAFT, so Observe, LocalFailure and CanClear ignore calls that carry an older
 * revision. BeginSend moves DRAFT to PENDING. Observe then sets Phase to whatever phase string it
 * receives, and SENT starts a five-second wait before CanClear allows clearing. Complete checks
 * the whole card before a request is built, and accepts "bb" as the empty value for MAC TOW and
 * the corrections.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class PerformanceRequestState
    {
        public long Revision { get; private set; }
        public Guid? RequestId { get; private set; }
        public string Phase { get; private set; } = "DRAFT";
        public DateTime? ClearAt { get; private set; }
        public string Prompt=> Phase=="DRAFT"?"SEND>":Phase=="SENT"?"SENT>":Phase=="FAILED"?"SEND FAILED":"SENDING";
        /// <summary>
        /// Ids of requests already recorded as successful; RecordSuccess returns false when the
        /// same id is recorded again.
        /// </summary>
        private readonly HashSet<Guid> completed=new HashSet<Guid>();
        /// <summary>
        /// Set when the pilot types an airport on page 0; after that, the flight plan departure no
        /// longer overwrites it, until Reset.
        /// </summary>
        private bool departureOverride;
        public void Edit() { Revision++; RequestId=null; Phase="DRAFT"; ClearAt=null; }
        public void Reset(CARDData card) { card.Reset(); departureOverride=false; Edit(); }
        public bool RecordSuccess(Guid id) => completed.Add(id);

        public void SyncDeparture(CARDData card,string departure)
        {
            string value=AtcRequestDraft.Clean(departure);
            // A departure that does not clean to four letters is stored as the placeholder "bbbb".
            if(!Regex.IsMatch(value,"^[A-Z]{4}$")) value="bbbb";
            // Edit runs only when the airport actually changes, so syncing the same departure
            // again keeps the revision and any send in progress.
            if(!departureOverride && card.Airport!=value) { card.Airport=value; Edit(); }
        }
        public bool BeginSend() { if(Phase!="DRAFT") return false; Phase="PENDING"; return true; }
        /// <summary>
        /// Applies only to the current revision; a failure from an older edit is ignored.
        /// </summary>
        public void LocalFailure(long revision) { if(Revision==revision) { Phase="DRAFT"; RequestId=null; ClearAt=null; } }
        public bool Observe(long revision,Guid id,string phase,DateTime now)
        {
            // Observations are ignored while in DRAFT or after SENT, and are rejected for an id
            // other than the one already bound.
            if(Revision!=revision || Phase=="DRAFT" || Phase=="SENT" || (RequestId.HasValue && RequestId.Value!=id)) return false;
            RequestId=id; Phase=phase; if(phase=="SENT") ClearAt=now.AddSeconds(5);
            return true;
        }
        public bool CanClear(long revision,Guid id,DateTime now) => Revision==revision && RequestId==id && Phase=="SENT" && ClearAt.HasValue && now>=ClearAt.Value;
        public static bool Selected(string value) => (value ?? "").Contains("<Y>");
        public static string Option(string value) => Selected(value) ? "<Y>" : "<N>";
        private static bool Match(string s,string pattern) => Regex.IsMatch(s ?? "", pattern);
        /// <summary>
        /// The value must be 3 or 4 digits and strictly between 900 and 1100, so 1013 passes and
        /// 900 fails.
        /// </summary>
        private static bool Qnh(string s) { int v; return Match(s,@"^[0-9]{3,4}$") && int.TryParse(s,out v) && v>900 && v<1100; }
        /// <summary>
        /// Accepts 3 to 5 characters of digits with an optional decimal point: "350", "350." and
        /// "35.5" pass, "35" fails.
        /// </summary>
        private static bool Tow(string s) => s != null && s.Length>=3 && s.Length<=5 && Match(s,@"^[0-9]+(\.[0-9]*)?$");
        private static bool Wind(string s)
        {
            if(!Match(s,@"^[0-9]{1,3}/[0-9]{1,2}$")) return false;
            // The direction must be 360 or less; the speed is 1 or 2 digits, so "270/15" passes
            // and "370/10" fails.
            int direction; return int.TryParse(s.Split('/')[0],out direction) && direction<=360;
        }
        /// <summary>
        /// The runway must be 01 to 36 with an optional L, R or C; the temperature takes only 1 or
        /// 2 digits, with no sign.
        /// </summary>
        public static bool Complete(CARDData c)
            => Match(c.Airport,"^[A-Z]{4}$") && Match(c.Runway,@"^(0[1-9]|[12][0-9]|3[0-6])[LRC]?$") && Tow(c.Tow) && Wind(c.Wind) && Qnh(c.QNH) && Match(c.Temp,"^[0-9]{1,2}$") &&
               (c.EstMACTow=="bb" || Match(c.EstMACTow,"^[0-9]{2}$")) && Correction(c.Perf1) && Correction(c.Perf2) && Correction(c.Perf3) && Correction(c.Perf4);
        private static bool Correction(string s) => s == "bb" || Match(s, @"^[0-9]{2}$");
        public bool Set(CARDData c,int page,string key,string input)
        {
            string s = (input ?? "").Trim().ToUpperInvariant();
            // Page 0 holds airport, runway, wind, temperature, QNH and the four toggles; any other
            // page number holds TOW, MAC TOW and the four corrections.
            if (page == 0)
            {
                switch (key)
                {
                    case "41": if (!Match(s, @"^[A-Z]{4}$")) return false; c.Airport = s; departureOverride = true; break;
                    // Each toggle flips the current value, whatever the input; Int and Wet use the
                    // "_<Y>_" form, and Ice and Packs use "<Y>_".
                    case "42": c.Int = Selected(c.Int) ? "_<N>_" : "_<Y>_"; break;
                    case "43": c.Wet = Selected(c.Wet) ? "_<N>_" : "_<Y>_"; break;
                    case "52": c.Ice = Selected(c.Ice) ? "<N>_" : "<Y>_"; break;
                    case "53": c.Packs = Selected(c.Packs) ? "<N>_" : "<Y>_"; break;
                    case "44":
                        if (!Wind(s)) return false; string[] w = s.Split('/');
                        // Both parts are zero-padded, so "90/5" is stored as "090/05".
                        c.Wind = w[0].PadLeft(3, '0') + "/" + w[1].PadLeft(2, '0'); break;
                    case "45":
                        if (!Match(s, @"^[0-9]{1,2}$")) return false; c.Temp = s.PadLeft(2, '0'); break;
                    case "54": if (!Qnh(s)) return false; c.QNH = s; break;
                    case "51":
                        if (!Match(s, @"^[0-9]{1,2}[LRC]?$")) return false;
                        string n = s.TrimEnd('L', 'R', 'C'); int runway;
                        if (!int.TryParse(n, out runway) || runway < 1 || runway > 36) return false;
                        // The runway number is padded while the suffix is kept, so "9L" becomes
                        // "09L"; 0 and numbers over 36 are rejected.
                        c.Runway = n.PadLeft(2, '0') + s.Substring(n.Length); break;
                    default: return false;
                }
            }
            else if (key == "41")
            {
                // Adds a decimal so "350" and "350." both become "350.0"; four- and five-character
                // values are stored as typed.
                if (!Tow(s)) return false; c.Tow = s.EndsWith(".") ? s + "0" : Match(s, @"^[0-9]{3}$") ? s + ".0" : s;
            }
            else if (key == "42") { if (!Match(s, @"^[0-9]{2}$")) return false; c.EstMACTow = s; }
            else
            {
                // Corrections take 1 or 2 digits and are stored padded, so "5" becomes "05".
                if (!Match(s, @"^[0-9]{1,2}$")) return false; s = s.PadLeft(2, '0');
                switch (key)
                {
                    case "43": c.Perf1 = s; break; case "53": c.Perf2 = s; break;
                    case "44": c.Perf3 = s; break; case "54": c.Perf4 = s; break; default: return false;
                }
            }
            // Only an accepted entry raises the revision; a rejected one leaves the state and any
            // pending send unchanged.
            Edit(); return true;
        }
    }
}
