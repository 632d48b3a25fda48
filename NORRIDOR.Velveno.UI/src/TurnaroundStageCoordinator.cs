/*
 * Turns a stream's door and fuel timestamps into turnaround stage requests, and resends every
 * unacknowledged request on each Evaluate call. Evaluate resets its state when the doors-open time
 * changes. It then works out each stage's state and progress, queues each one under an id hashed
 * from cycle, stage and state, and sends a snapshot of the pending set. ObserveNorridorLine parses
 * RESULT lines; on success it moves a matching id from pending to acknowledged, so Queue stops
 * re-adding it. One lock guards cycleId, pending and acknowledged, and send runs outside that
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Converts VELVENO phase data into idempotent NORRIDOR turnaround stage requests.
    /// The shared cycle id is the VELVENO doors-open timestamp; ACK responses can
    /// resume after a NORRIDOR restart without duplicating accepted transitions.
    /// </summary>
    internal sealed class TurnaroundStageCoordinator
    {
        private const string Prefix = "addon=GROUND.HANDLING;;;;V1|";
        private readonly Action<string> send;
        private readonly object gate = new object();
        /// <summary>
        /// Keyed by request id, so a later Queue for the same stage and state overwrites the entry
        /// and only the latest progress is sent.
        /// </summary>
        private readonly Dictionary<string, PendingTransition> pending = new Dictionary<string, PendingTransition>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Ids confirmed by a successful result; Queue skips them until the cycle changes.
        /// </summary>
        private readonly HashSet<string> acknowledged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string cycleId;

        public TurnaroundStageCoordinator(Action<string> sendMessage)
        {
            send = sendMessage ?? throw new ArgumentNullException("sendMessage");
        }

        public void Evaluate(StreamInfo stream, DateTime utcNow)
        {
            if (stream == null || !stream.DoorsOpenedTime.HasValue)
                return;

            var opened = stream.DoorsOpenedTime.Value.ToUniversalTime();
            var nextCycleId = BuildCycleId(opened);
            lock (gate)
            {
                // A new doors-open time starts a fresh cycle and drops both sets, while an
                // unchanged time keeps them.
                if (!String.Equals(cycleId, nextCycleId, StringComparison.OrdinalIgnoreCase))
                {
                    cycleId = nextCycleId;
                    pending.Clear();
                    acknowledged.Clear();
                }
            }

            // Pax and cargo unloading start at doors open, catering and cleaning 10 minutes later,
            // and loading and boarding 20 minutes later; only the last two complete early, once
            // the doors close.
            EvaluateTimed("paxoff", opened, utcNow, null);
            EvaluateTimed("cargooff", opened, utcNow, null);
            EvaluateTimed("cater", opened.AddMinutes(10.0), utcNow, null);
            EvaluateTimed("clean", opened.AddMinutes(10.0), utcNow, null);
            EvaluateTimed("cargoon", opened.AddMinutes(20.0), utcNow, stream.DoorsClosedTime);
            EvaluateTimed("board", opened.AddMinutes(20.0), utcNow, stream.DoorsClosedTime);
            EvaluateFuel(stream, utcNow);
            // Every pending transition is sent again on each call until it is acknowledged.
            SendPending();
        }

        public void ObserveNorridorLine(string line)
        {
            if (String.IsNullOrEmpty(line)
                || !line.StartsWith(Prefix + "RESULT|", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var parts = line.Substring((Prefix + "RESULT|").Length).Split('|');
            if (parts.Length < 2)
                return;

            string requestId;
            try { requestId = Uri.UnescapeDataString(parts[0]); }
            catch (UriFormatException) { return; }

            // Any value other than "1" leaves the request pending, so it is resent on the next
            // Evaluate.
            var success = parts[1] == "1";
            lock (gate)
            {
                // Results for unknown ids, including ones already acknowledged, are ignored.
                if (!pending.ContainsKey(requestId))
                    return;
                if (success)
                {
                    pending.Remove(requestId);
                    acknowledged.Add(requestId);
                }
            }
        }

        private void EvaluateTimed(string stage, DateTime start, DateTime now,
            DateTime? forcedCompletion)
        {
            if (now < start)
                return;
            // Example: start 12:00 and now 12:04:30 give 4.5 minutes × 10 = 45, active; at 12:10,
            // or with a forced completion, the stage is complete at 100.
            var complete = forcedCompletion.HasValue || now >= start.AddMinutes(10.0);
            var progress = complete
                ? 100
                : Math.Max(0, Math.Min(99, (int)Math.Round((now - start).TotalMinutes * 10.0)));
            Queue(stage, complete ? "complete" : "active", progress);
        }

        private void EvaluateFuel(StreamInfo stream, DateTime now)
        {
            if (!stream.FuelStartTime.HasValue)
                return;
            // Fuel is complete only once an end time exists and FuelTruck is 0; otherwise progress
            // comes from the fuel amounts.
            var complete = stream.FuelEndTime.HasValue && stream.FuelTruck == 0;
            var progress = complete ? 100 : FuelProgress(stream);
            Queue("fuel", complete ? "complete" : "active", progress);
        }

        private static int FuelProgress(StreamInfo stream)
        {
            // Missing amounts, or a requested amount of zero or less, give 0; for example 3000
            // loaded of 12000 requested gives 25, capped at 99.
            if (!stream.FuelLoadedKgs.HasValue || !stream.FuelRequestedKgs.HasValue || stream.FuelRequestedKgs.Value <= 0)
                return 0;
            return Math.Max(0, Math.Min(99, (int)Math.Round(stream.FuelLoadedKgs.Value * 100.0 / stream.FuelRequestedKgs.Value)));
        }

        private void Queue(string stage, string state, int progress)
        {
            // Progress is not part of the id, so all active updates for a stage share one id and
            // completion gets another.
            var requestId = DeterministicId(cycleId + "|" + stage + "|" + state);
            lock (gate)
            {
                if (acknowledged.Contains(requestId))
                    return;
                pending[requestId] = new PendingTransition(requestId, cycleId, stage, state, progress);
            }
        }

        private void SendPending()
        {
            PendingTransition[] snapshot;
            // Copying under the lock lets send run without holding it, so results can update the
            // sets during sending.
            lock (gate)
            {
                snapshot = new PendingTransition[pending.Count];
                pending.Values.CopyTo(snapshot, 0);
            }

            foreach (var transition in snapshot)
            {
                // Ids are percent-escaped so they cannot contain the pipe separator;
                // ObserveNorridorLine unescapes the id the same way.
                send(Prefix + "REQUEST|" + Escape(transition.RequestId) + "|VELVENO|"
                    + "TURNAROUND.STAGE|" + Escape(transition.CycleId) + "|" + transition.Stage
                    + "|" + transition.State + "|" + transition.Progress.ToString(CultureInfo.InvariantCulture) + "\n");
            }
        }

        private static string BuildCycleId(DateTime opened)
        {
            // The UTC ticks of doors-open give the same id for the same time, even across
            // restarts.
            return "velveno-" + opened.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        private static string DeterministicId(string value)
        {
            using (var md5 = MD5.Create())
            {
                // The 16-byte MD5 digest fills a Guid exactly; "N" formats it as 32 hex digits
                // without hyphens.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value))).ToString("N");
            }
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? String.Empty);
        }

        private sealed class PendingTransition
        {
            public PendingTransition(string requestId, string cycleId, string stage,
                string state, int progress)
            {
                RequestId = requestId;
                CycleId = cycleId;
                Stage = stage;
                State = state;
                Progress = progress;
            }

            public string RequestId { get; private set; }
            public string CycleId { get; private set; }
            public string Stage { get; private set; }
            public string State { get; private set; }
            public int Progress { get; private set; }
        }
    }
}
