using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Compact ground-handling state (STATE3), one line each, fields separated by '|' and each field
// URI-escaped (Uri.EscapeDataString) after the prefix:
//
//   addon=GROUND.HANDLING;;;;V1|STATE3|<session>|<revision>|<BASE|DELTA>|<h0>|<h1>|<h2>|<h3>|<h4>|<h5>|<n>|<key1>|<value1>|...|<keyN>|<valueN>[|<removed key>...]
//
//   session   the authority's session id (non-empty); company STATE lines name it as their authority
//   revision  a whole number >= 0; each DELTA is exactly one more than the state it applies to
//   header    six fields, always sent whole: 0 cycle id, 1 phase, 2 mode, 3 stage, 4 hold reason
//             (a GroundReason name), 5 aircraft registration
//   n         how many key/value pairs follow; a BASE lists every item, a DELTA only the items it
//             sets. Fields after the pairs are keys a DELTA removes (a BASE has none).
//
// Example baseline, then the delta that sets "door-1" and removes "gpu":
//   addon=GROUND.HANDLING;;;;V1|STATE3|s-7f3a|41|BASE|TA-0192|ARRIVAL|AUTO|DEBOARDING|None|D-ABCD|2|gpu|CONNECTED|fuel|IDLE
//   addon=GROUND.HANDLING;;;;V1|STATE3|s-7f3a|42|DELTA|TA-0192|ARRIVAL|AUTO|DEBOARDING|None|D-ABCD|1|door-1|OPEN|gpu
namespace Syvalia.GroundServices
{
    /// <summary>
    /// One accepted compact state: the authority's session, its revision, the six header fields
    /// and the items ordered by key.
    /// </summary>
    internal sealed class GroundStateView
    {
        public string Session { get; }
        public long Revision { get; }
        public IReadOnlyList<string> Header { get; }
        public IReadOnlyList<KeyValuePair<string, string>> Items { get; }
        public GroundStateView(string session, long revision, string[] header, IEnumerable<KeyValuePair<string, string>> items) { Session = session; Revision = revision; Header = header; Items = items.ToArray(); }
    }

    /// <summary>
    /// Keeps the compact state built from a baseline and the deltas after it. A baseline is
    /// accepted at any time; a delta only on top of a known state of the same session, at the
    /// next revision, while that state is less than 10 seconds old.
    /// </summary>
    internal sealed class GroundStateReceiver
    {
        private const string Prefix = "addon=GROUND.HANDLING;;;;V1|STATE3|";
        private const int HeaderFields = 6;
        private static readonly TimeSpan BaseLifetime = TimeSpan.FromSeconds(10);
        private readonly SortedDictionary<string, string> items = new SortedDictionary<string, string>(StringComparer.Ordinal);
        private string[] header = new string[HeaderFields];
        private DateTime appliedUtc;
        public string Session { get; private set; } = "";
        public long Revision { get; private set; }
        public bool Known { get; private set; }
        /// <summary>
        /// Why the last line was rejected; "" after an accepted line.
        /// </summary>
        public string LastDiagnostic { get; private set; } = "";

        public void Reset() { Invalidate(); Session = ""; Revision = 0; LastDiagnostic = ""; }
        /// <summary>
        /// Forgets the items but keeps Session and Revision, so a baseline query can still say
        /// what was held. Until the next baseline every delta is rejected.
        /// </summary>
        public void Invalidate() { Known = false; items.Clear(); }

        public bool Apply(string line, DateTime utcNow, out GroundStateView view)
        {
            view = null;
            string session, kind; long revision; string[] head; List<KeyValuePair<string, string>> sets; List<string> removals;
            if (!TryParse(line, out session, out revision, out kind, out head, out sets, out removals)) return Reject("malformed", false);
            if (kind == "BASE")
            {
                items.Clear();
                foreach (var pair in sets) items[pair.Key] = pair.Value;
            }
            else
            {
                // A delta that cannot follow the held state drops it, so the caller asks for a
                // baseline; a repeated or older revision of the same session is only ignored.
                if (!Known) return Reject("baseline required", false);
                if (session != Session) return Reject("session mismatch", true);
                if (revision <= Revision) return Reject("stale revision", false);
                if (revision != Revision + 1) return Reject("revision gap", true);
                if (utcNow - appliedUtc >= BaseLifetime) return Reject("state expired", true);
                foreach (var pair in sets) items[pair.Key] = pair.Value;
                foreach (var key in removals) items.Remove(key);
            }
            Session = session; Revision = revision; header = head; Known = true; appliedUtc = utcNow; LastDiagnostic = "";
            view = new GroundStateView(Session, Revision, (string[])header.Clone(), items);
            return true;
        }

        private bool Reject(string reason, bool invalidate) { LastDiagnostic = reason; if (invalidate) Invalidate(); return false; }

        /// <summary>
        /// Checks the layout only: prefix, non-empty session, revision, kind, six header fields,
        /// pair count, non-empty unique keys, and no removals in a baseline.
        /// </summary>
        private static bool TryParse(string line, out string session, out long revision, out string kind, out string[] head, out List<KeyValuePair<string, string>> sets, out List<string> removals)
        {
            session = kind = null; revision = 0; head = null; sets = null; removals = null;
            if (line == null || line.Length > 32768 || !line.StartsWith(Prefix, StringComparison.Ordinal)) return false;
            string[] f;
            try { f = line.Substring(Prefix.Length).TrimEnd('\r', '\n').Split('|').Select(Uri.UnescapeDataString).ToArray(); }
            catch (UriFormatException) { return false; }
            int count;
            // session, revision, kind, header, pair count
            if (f.Length < 4 + HeaderFields) return false;
            session = f[0]; kind = f[2];
            if (session.Length == 0 || (kind != "BASE" && kind != "DELTA")) return false;
            if (!long.TryParse(f[1], NumberStyles.None, CultureInfo.InvariantCulture, out revision)) return false;
            if (!int.TryParse(f[3 + HeaderFields], NumberStyles.None, CultureInfo.InvariantCulture, out count)) return false;
            var first = 4 + HeaderFields;
            if (count > (f.Length - first) / 2) return false;
            head = f.Skip(3).Take(HeaderFields).ToArray();
            sets = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < count; i++) sets.Add(new KeyValuePair<string, string>(f[first + 2 * i], f[first + 2 * i + 1]));
            removals = f.Skip(first + 2 * count).ToList();
            if (kind == "BASE" && removals.Count > 0) return false;
            var keys = sets.Select(p => p.Key).Concat(removals).ToList();
            return keys.All(k => k.Length > 0) && keys.Distinct(StringComparer.Ordinal).Count() == keys.Count;
        }
    }

    /// <summary>
    /// Throttles baseline queries during a recovery: at most one every 5 seconds. The recovery
    /// starts with its first query and lasts until Reset.
    /// </summary>
    internal sealed class GroundRecoveryRequests
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);
        private DateTime? first, last;
        /// <summary>
        /// A clock that stepped back does not block the next query.
        /// </summary>
        public bool TryRequest(DateTime now)
        {
            if (last.HasValue && now >= last.Value && now - last.Value < Interval) return false;
            if (!first.HasValue) first = now;
            last = now;
            return true;
        }
        public void Reset() { first = last = null; }
        /// <summary>
        /// Seconds since the first query of the pending recovery, or null when none is pending.
        /// </summary>
        public double? AgeSeconds(DateTime now) => first.HasValue ? Math.Max(0, (now - first.Value).TotalSeconds) : (double?)null;
    }
}
