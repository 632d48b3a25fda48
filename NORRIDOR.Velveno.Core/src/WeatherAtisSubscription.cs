/*
 * Polls weather reports for one target request and publishes a result only when its normalized
 * text differs from the last one kept for that airport and direction. Start, Stop, SetConnected
 * and SetOnGround change state under one lock and bump a version counter. TickAsync is called
 * repeatedly by its owner: it snapshots the target and version, fetches with a timeout, and drops
 * the result if the version moved during the fetch. Remember seeds a baseline so a report already
 * shown is not published again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace NORRIDOR.Velveno.Core
{
    internal sealed class WeatherAtisSubscription : IDisposable
    {
        private readonly object gate = new object();
        private readonly IWeatherClock clock;
        private readonly Func<WeatherRequest, CancellationToken, Task<WeatherResult>> fetch;
        private readonly Action<WeatherRequest, WeatherResult, long> publish;
        private readonly Action<string> log;
        private readonly Dictionary<string, string> baselines = new Dictionary<string, string>();
        private CancellationTokenSource poll;
        private WeatherRequest target;
        private long version;
        private bool connected, running, disposed;
        private bool? onGround;
        private DateTime due;
        internal WeatherRequest Target { get { lock (gate) return this.target; } }

        internal WeatherAtisSubscription(IWeatherClock clock, Func<WeatherRequest, CancellationToken, Task<WeatherResult>> fetch, Action<WeatherRequest, WeatherResult, long> publish, Action<string> log)
        {
            this.clock = clock;
            this.fetch = fetch;
            this.publish = publish;
            this.log = log;
        }

        /// <summary>
        /// Baselines are kept per airport and direction, so an arrival report and a departure
        /// report for "X" are stored under "X:ARR" and "X:DEP".
        /// </summary>
        private static string Key(WeatherRequest r) { return r.Airport + (r.Arrival ? ":ARR" : ":DEP"); }

        internal static string Fingerprint(WeatherResult result)
        {
            // Carets become spaces, whitespace runs collapse and the text is upper-cased, so " a^b
            // c" and "A B C" count as the same report.
            string text = (result.ComparisonText ?? result.Text).Replace('^', ' ').Trim();
            return Regex.Replace(text, @"\s+", " ").ToUpperInvariant();
        }

        internal void Remember(WeatherRequest request, WeatherResult result)
        {
            // Failed results never become a baseline.
            if (!result.Good) return;
            lock (gate) this.baselines[Key(request)] = Fingerprint(result);
        }

        internal void Start(WeatherRequest request)
        {
            lock (gate)
            {
                if (this.disposed) return;
                // The version bump makes any in-flight fetch stale, and resetting due lets the
                // next tick fetch at once.
                ++this.version;
                if (this.poll != null) this.poll.Cancel();
                this.target = request;
                this.due = this.clock.UtcNow;
            }
        }

        internal void Stop(bool clearHistory = false)
        {
            lock (gate)
            {
                ++this.version;
                this.target = null;
                if (this.poll != null) this.poll.Cancel();
                // With clearHistory, the next fetch publishes even if its text matches the last
                // report.
                if (clearHistory) this.baselines.Clear();
            }
        }

        internal void SetOnGround(bool value)
        {
            lock (gate)
            {
                // Updates stop only when going from airborne to on-ground; a first report of true
                // after unknown (null) does not stop them. Stop takes the same lock again, which
                // Monitor allows.
                bool stop = this.onGround == false && value;
                this.onGround = value;
                if (!stop) return;
                Stop();
                Action<string> write = this.log;
                if (write != null) write("Automatic ATIS updates stopped on landing");
            }
        }

        internal void SetConnected(bool value)
        {
            lock (gate)
            {
                // A repeated value is ignored, so it neither bumps the version nor cancels a poll.
                if (this.connected == value) return;
                this.connected = value;
                ++this.version;
                if (!value)
                {
                    if (this.poll != null) this.poll.Cancel();
                }
                else this.due = this.clock.UtcNow;
            }
        }

        /// <summary>
        /// TickAsync calls this while already holding the lock.
        /// </summary>
        internal bool IsCurrent(long generation) { lock (gate) return !this.disposed && this.connected && this.target != null && this.version == generation; }

        internal async Task TickAsync()
        {
            WeatherRequest request;
            long generation;
            CancellationTokenSource cancellation;
            lock (this.gate)
            {
                // The running flag keeps fetches from overlapping, and due spaces them 15 minutes
                // apart.
                if (this.disposed || !this.connected || this.target == null || this.running || this.clock.UtcNow < this.due) return;
                this.running = true;
                request = this.target;
                generation = this.version;
                this.poll = cancellation = new CancellationTokenSource();
                // The next due time is set when a fetch starts, so a failed fetch also waits the
                // full interval unless Start or a reconnect resets it.
                this.due = this.clock.UtcNow.AddMinutes(15);
            }
            try
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(60));
                WeatherResult result = await this.fetch(request, cancellation.Token).ConfigureAwait(false);
                lock (this.gate)
                {
                    // The result is dropped if the target, connection or version changed, or if
                    // the source was cancelled by the timeout or by Stop, Start or a disconnect.
                    if (!IsCurrent(generation) || cancellation.IsCancellationRequested) return;
                    if (!result.Good)
                    {
                        Action<string> write = this.log;
                        if (write != null) write("ATIS update failed: " + result.Summary);
                        return;
                    }
                    string key = Key(request);
                    string fingerprint = Fingerprint(result);
                    string previous;
                    // An unchanged report is skipped, and the baseline moves only when a report is
                    // published.
                    if (this.baselines.TryGetValue(key, out previous) && fingerprint == previous) return;
                    this.baselines[key] = fingerprint;
                    this.publish(request, result, generation);
                }
            }
            catch (OperationCanceledException)
            {
                Action<string> write = this.log;
                if (write != null) write("ATIS update cancelled or timed out");
            }
            catch (Exception e)
            {
                Action<string> write = this.log;
                if (write != null) write("ATIS update failed: " + e.GetType().Name);
            }
            finally
            {
                lock (this.gate)
                {
                    // The field is cleared before the source is disposed, so later Cancel calls
                    // skip it.
                    if (ReferenceEquals(this.poll, cancellation)) this.poll = null;
                    this.running = false;
                }
                cancellation.Dispose();
            }
        }

        /// <summary>
        /// Baselines are cleared; once disposed, Start and TickAsync do nothing.
        /// </summary>
        public void Dispose() { lock (gate) { Stop(true); this.disposed = true; } }
    }
}
