/*
 * Turns raw snapshot strings into overlay events and delivers them through the send callback on a
 * background worker. Observe raises an event whenever bit 0 changes from its previous value.
 * ObserveWiper raises a "tombola" event when the leading letter goes from lowercase to uppercase.
 * Events are queued under one lock, and at most one Pump task drains them. Pump retries each event
 * until it is sent, cancelled, or 30 seconds old. SetScope and Reset cancel in-flight work, drop
 * queued events and start a new session and sequence, so events never cross from one scope to
 * another.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>Forwards seatbelt sign edges and tombola pulls to the selected team.</summary>
    internal sealed class SeatbeltOverlayPublisher : IDisposable
    {
        private readonly Func<SeatbeltOverlayChange, CancellationToken, Task> send;
        private readonly Func<DateTime> utcNow;
        private readonly object gate = new object();
        private readonly Queue<SeatbeltOverlayChange> pending =
            new Queue<SeatbeltOverlayChange>();
        /// <summary>
        /// Each event is stamped with session and sequence; a reset draws a new session and
        /// restarts sequence at 0, so the next event is numbered 1.
        /// </summary>
        private Guid? team; private string account; private CancellationTokenSource lifetime =
            new CancellationTokenSource(); private Guid session = Guid.NewGuid();
        /// <summary>
        /// Last observed states, null until the first valid snapshot after construction or a reset.
        /// </summary>
        private long sequence; private bool? baseline; private bool? wiperPulled;
        private bool running; private bool disposed;

        public SeatbeltOverlayPublisher(
            Func<SeatbeltOverlayChange, CancellationToken, Task> send,
            Func<DateTime> utcNow = null)
        {
            this.send = send;
            this.utcNow = utcNow ?? (() => DateTime.UtcNow);
        }

        /// <summary>The account or selected team changed; old events cannot leak into it.</summary>
        public void SetScope(Guid? teamId, string identity)
        {
            lock (gate)
            {
                // Repeating the same scope is ignored, so it does not drop pending events; after
                // disposal the scope is still recorded but nothing is reset.
                if (team == teamId && account == identity) return;
                if (!disposed) ResetLocked(); team = teamId; account = identity;
            }
        }
        public void Reset()
        {
            lock (gate) if (!disposed) ResetLocked();
        }
        private void ResetLocked()
        {
            // Cancelling the old token aborts whatever the worker is sending or waiting on,
            // because the worker captured that token.
            lifetime.Cancel(); lifetime.Dispose(); lifetime = new CancellationTokenSource();
            // Clearing baseline and wiperPulled means the first snapshot after a reset only
            // records state and raises no event.
            pending.Clear(); baseline = null; wiperPulled = null; session = Guid.NewGuid(); sequence = 0;
        }

        /// <summary>Observe one S2 snapshot. Bit 0 is the seatbelt sign.</summary>
        public void Observe(string rawValue, bool ready)
        {
            int bits;
            // Non-integers and values outside 0–7 are ignored without updating baseline.
            if (!int.TryParse(rawValue, out bits) || bits < 0 || bits > 7) return;
            lock (gate)
            {
                if (disposed) return;
                var on = (bits & 1) != 0;
                // For example, with baseline false, bits 5 sets on to true and queues IsOn true; a
                // later 4 queues IsOn false.
                var changed = baseline.HasValue && baseline.Value != on;
                baseline = on;
                // Baseline is updated even when not ready or unscoped, so a change seen then is
                // never reported later.
                if (!ready || !changed || team == null || string.IsNullOrWhiteSpace(account)) return;
                pending.Enqueue(new SeatbeltOverlayChange
                {
                    ExpectedTeamId = team.Value,
                    EventId = Guid.NewGuid(),
                    SourceSession = session,
                    Sequence = ++sequence,
                    OccurredUtc = utcNow(),
                    IsOn = on,
                });
                StartLocked();
            }
        }

        /// <summary>Observe S2 61. An uppercase leading letter is the tombola pull.</summary>
        public void ObserveWiper(string rawValue, bool ready)
        {
            // Requires exactly 13 characters from the allowed set; a leading x or X leaves
            // wiperPulled unchanged.
            if (rawValue == null || rawValue.Length != 13) return;
            foreach (var c in rawValue) if ("nNyYbBRxX".IndexOf(c) < 0) return;
            if (rawValue[0] == 'x' || rawValue[0] == 'X') return;
            lock (gate)
            {
                if (disposed) return;
                // Only a known false-to-true transition counts; for example, "n…" followed by "N…"
                // is an edge, while a first uppercase reading after a reset only records state.
                bool pulled = char.IsUpper(rawValue[0]), edge = (wiperPulled == false) && pulled;
                wiperPulled = pulled;
                if (!ready || !edge || team == null || string.IsNullOrWhiteSpace(account)) return;
                pending.Enqueue(new SeatbeltOverlayChange
                {
                    ExpectedTeamId = team.Value,
                    EventId = Guid.NewGuid(),
                    SourceSession = session,
                    Sequence = ++sequence,
                    OccurredUtc = utcNow(),
                    IsOn = true,
                    Kind = "tombola",
                });
                StartLocked();
            }
        }

        /// <summary>
        /// Start one detached worker only when work exists and none is running.
        /// The signal loop never sleeps on the network and never starts a second worker.
        /// </summary>
        private void StartLocked()
        {
            // The running flag, read and set only under the lock, keeps at most one worker alive.
            if (running || disposed || pending.Count == 0) return;
            running = true;
            Task.Run(Pump);
        }

        private async Task Pump()
        {
            try
            {
                while (true)
                {
                    SeatbeltOverlayChange item;
                    CancellationToken token;
                    lock (gate)
                    {
                        // Takes the item and the current lifetime token together, so a later reset
                        // cancels exactly this item.
                        if (disposed || pending.Count == 0) return;
                        item = pending.Dequeue();
                        token = lifetime.Token;
                    }
                    while (!token.IsCancellationRequested && utcNow() - item.OccurredUtc < TimeSpan.FromSeconds(30))
                    {
                        try
                        {
                            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                            {
                                var remaining = TimeSpan.FromSeconds(30) - (utcNow() - item.OccurredUtc);
                                if (remaining <= TimeSpan.Zero) break;
                                // Each attempt gets at most 5 seconds or whatever remains of the
                                // 30-second window; for an item that occurred 27 seconds ago, the
                                // attempt gets 3 seconds.
                                timeout.CancelAfter(remaining < TimeSpan.FromSeconds(5) ? remaining : TimeSpan.FromSeconds(5));
                                await send(item, timeout.Token).ConfigureAwait(false);
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // A cancelled lifetime drops the item. Otherwise a failure or a
                            // per-attempt timeout waits one second and retries.
                            if (token.IsCancellationRequested) break;
                            try { await Task.Delay(1000, token).ConfigureAwait(false); }
                            catch (OperationCanceledException) { break; }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                lock (gate)
                {
                    running = false;
                    // Restarts the worker if events were queued after the empty check but before
                    // running was cleared, when StartLocked would still have refused.
                    StartLocked();
                }
            }
        }
        public void Dispose()
        {
            lock (gate)
            {
                if (disposed) return;
                // The worker sees disposed at its next check and exits, and StartLocked starts no
                // new one.
                disposed = true; pending.Clear(); lifetime.Cancel(); lifetime.Dispose();
            }
        }
    }
}
