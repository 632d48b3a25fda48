/*
 * Shows cleaned-up report text on a display through the write callback, one report at a time, and
 * blanks the display when the queue runs dry. Enqueue and Tick both advance the queue. Tick runs
 * every 250 ms on a timer, or only when the caller invokes it if automatic is false. All queue and
 * display state is shared under one lock, so timer callbacks and callers never interleave.
 * ScreenReportSelection decides which reports and weather products qualify.
 * ArrivalTelemetryContext records a flight's identity together with the session and cycle of a
 * JSON snapshot, and later checks whether another snapshot still belongs to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>Shows selected reports one at a time for 30 seconds each and clears the display
    /// once none remain.</summary>
    internal sealed class ScreenReportQueue : IDisposable
    {
        /// <summary>
        /// Guards pending, showing, expires and disposed; Enqueue, Tick and Dispose all take it
        /// before touching them.
        /// </summary>
        private readonly object gate = new object();
        private readonly Queue<string> pending = new Queue<string>();
        private readonly Action<string> write;
        private readonly Action<Exception> error;
        /// <summary>
        /// Monotonic clock; by default the elapsed time of a stopwatch started in the constructor,
        /// unless the caller supplies one.
        /// </summary>
        private readonly Func<TimeSpan> now;
        private readonly Timer timer;
        /// <summary>
        /// Moment the current report's 30 seconds end; only consulted while showing is true.
        /// </summary>
        private TimeSpan expires;
        private bool showing, disposed;

        internal ScreenReportQueue(
            Action<string> write,
            Action<Exception> error,
            Func<TimeSpan> now = null,
            bool automatic = true)
        {
            this.write = write; this.error = error;
            var clock = Stopwatch.StartNew();
            this.now = now ?? (() => clock.Elapsed);
            // Blanks the display at startup; a failing write goes to the error callback and
            // construction carries on.
            TryWrite(string.Empty);
            if (automatic)
                timer = new Timer(_ => Tick(), null, 250, 250);
        }

        /// <summary>
        /// Converts CRLF and lone CR to LF, treats '^' as a line break, drops every other control
        /// character except LF and tab, and trims the end; for example "A^B\r\n" becomes "A\nB",
        /// and null becomes "".
        /// </summary>
        internal static string PlainText(string text)
        {
            var result = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace('^', '\n');
            return new string(result.Where(c => !char.IsControl(c) || c == '\n' || c == '\t').ToArray())
                .TrimEnd();
        }

        internal void Enqueue(string text)
        {
            text = PlainText(text);
            // Text that is empty after cleaning is never queued.
            if (string.IsNullOrWhiteSpace(text)) return;
            lock (gate)
            {
                if (disposed) return;
                pending.Enqueue(text);
                // Ticks at once, so a report appears immediately when nothing is showing or the
                // current one has expired.
                Tick();
            }
        }

        internal void Tick()
        {
            lock (gate)
            {
                if (disposed) return;
                // A shown report keeps the display until its 30 seconds pass; for example, shown
                // at 10 s it expires at 40 s, and ticks before then return here.
                if (showing && now() < expires) return;
                if (pending.Count > 0)
                {
                    // Peeks before writing and dequeues only after a successful write, so a failed
                    // write is retried on the next tick instead of losing the report.
                    if (!TryWrite(pending.Peek())) return;
                    pending.Dequeue(); showing = true; expires = now() + TimeSpan.FromSeconds(30);
                }
                else if (showing && TryWrite(string.Empty)) showing = false;
            }
        }
        private bool TryWrite(string text)
        {
            // Exceptions from write never propagate; they go to error, which may be null, and the
            // write counts as failed.
            try { write(text); return true; } catch (Exception ex) { error?.Invoke(ex); return false; }
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
                // After this, Enqueue and Tick do nothing; a timer callback already waiting on the
                // lock sees disposed and returns.
                this.timer?.Dispose(); pending.Clear(); TryWrite(string.Empty);
            }
        }
    }
    internal static class ScreenReportSelection
    {
        /// <summary>
        /// Matching is case-sensitive and requires success.
        /// </summary>
        internal static bool IncludeWeather(string product, bool success) =>
            success && (product == "METAR" || product == "ATIS");
        internal static bool Include(string type, string from, string text)
        {
            // Listed types are always included and any other non-null type is always excluded;
            // only a null type falls through to the sender and text checks.
            switch (type)
            {
                case "Performance": case "CARD": case "Final loadsheet": case "Preliminary loadsheet":
                case "AZF": case "Winds": return true;
                case null: break;
                default: return false;
            }
            // Trims, strips leading dots and upper-cases, so ".perf " matches PERF.
            var fromName = (from ?? "").Trim().TrimStart('.').ToUpperInvariant();
            if (fromName == "PERF" || fromName == "LOADSHEET" || fromName == "AZF" ||
                fromName == "FUEL" || fromName == "WINDS") return true;
            // Cleans the text first, so a header followed by '^' or CR still counts; for example
            // "loadsheet^…" becomes "LOADSHEET\n…" and matches.
            var message = ScreenReportQueue.PlainText(text).TrimStart();
            return message.StartsWith("LOADSHEET\n", StringComparison.OrdinalIgnoreCase) ||
                   message.StartsWith("AZF\n", StringComparison.OrdinalIgnoreCase) ||
                   message.StartsWith("PERFORMANCE\nPERFORMANCE MSG", StringComparison.OrdinalIgnoreCase);
        }
    }
    internal sealed class ArrivalTelemetryContext
    {
        public int FlightId; public int? FleetId; public Guid? WorkspaceId;
        public DateTime? OperatingDate; public string Registration, FlightNumber;
        private string session, cycle;
        public static ArrivalTelemetryContext Capture(string snapshot, int? flightId, int? fleetId,
            Guid? workspaceId, DateTime? date, string registration, string number)
        {
            var state = Read(snapshot);
            // Returns null unless flight id, workspace and registration are given, the snapshot
            // parses, Origin is "arrival" in any case, and Session and Cycle are non-empty.
            if (!flightId.HasValue || !workspaceId.HasValue || string.IsNullOrWhiteSpace(registration)
                || state == null || !string.Equals((string)state["Origin"], "arrival",
                    StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrEmpty((string)state["Session"]) || string.IsNullOrEmpty((string)state["Cycle"]))
                return null;
            var flight = (string)state["Flight"];
            // Flight is optional; when present, its part before the first '/' must equal the
            // flight id in invariant digits, so "1234/2" matches 1234.
            if (!string.IsNullOrEmpty(flight)
                && flight.Split('/')[0] != flightId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))
                return null;
            return new ArrivalTelemetryContext
            {
                FlightId = flightId.Value, FleetId = fleetId, WorkspaceId = workspaceId,
                OperatingDate = date, Registration = registration, FlightNumber = number,
                session = (string)state["Session"], cycle = (string)state["Cycle"]
            };
        }
        public bool Matches(string snapshot, string registration, int? selectedFleet)
        {
            var state = Read(snapshot);
            // Requires the captured session and cycle and an arrival origin. Registrations are
            // compared ignoring hyphens, spaces and case, so "D-ABCD" equals "dabcd". A captured
            // fleet must equal the selected one, and no captured fleet accepts any.
            return state != null && (string)state["Session"] == session
                && (string)state["Cycle"] == cycle
                && string.Equals((string)state["Origin"], "arrival", StringComparison.OrdinalIgnoreCase)
                && Normalize(Registration) == Normalize(registration)
                && (!FleetId.HasValue || FleetId == selectedFleet);
        }
        private static string Normalize(string value) =>
            (value ?? "").Replace("-", "").Replace(" ", "").ToUpperInvariant();
        private static Newtonsoft.Json.Linq.JObject Read(string value)
        {
            // Blank or unparsable JSON yields null instead of throwing, which both callers treat
            // as no match.
            try { return string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.Linq.JObject.Parse(value); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }
    }
}
