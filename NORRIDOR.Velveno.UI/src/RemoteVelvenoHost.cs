/*
 * Publishes local state to a remote controller over a line channel and runs remote commands one at
 * a time. Tick, called periodically, sends a STATE message when its serialized form changes or a
 * QUERY has asked for it, plus a heartbeat every 30 seconds. ReceiveAsync decodes QUERY and
 * COMMAND lines and hands them to HandleAsync. A command must carry this host's session id and a
 * GUID id, and its ACK is kept by id, so a repeated id gets the same reply instead of running
 * again. The busy flag and the current operation are merged into each STATE.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syvalia.RemoteVelveno;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Its message is passed to the remote side as it is; other exceptions are replaced with a
    /// generic error text.
    /// </summary>
    internal sealed class RemoteRequestException : Exception
    {
        public RemoteRequestException(string message) : base(message) { }
    }

    internal sealed class RemoteVelvenoHost : IDisposable
    {
        private readonly Action<string> send;
        private readonly Func<bool> online;
        private readonly Func<DateTime> utcNow;
        private readonly Action<string, Exception> log;
        private readonly Func<RemoteMessage> snapshot;
        private readonly Func<RemoteMessage, Task> execute;

        private DateTime heartbeat;
        private DateTime queryResponse;
        private bool connected;
        private bool query;
        private bool busy;
        private bool disposed;
        /// <summary>
        /// Increments only when the serialized state changes.
        /// </summary>
        private long revision;
        /// <summary>
        /// Last JSON body sent; null forces a send after reconnect.
        /// </summary>
        private string fingerprint;
        private RemoteMessage operation;
        /// <summary>
        /// ACK per command id, kept for the host's lifetime and capped at 10000 entries.
        /// </summary>
        private readonly Dictionary<string, RemoteMessage> requests = new Dictionary<string, RemoteMessage>();
        private readonly string session = Guid.NewGuid().ToString("N");

        public RemoteVelvenoHost(Action<string> send, Func<bool> online,
            Func<RemoteMessage> snapshot, Func<RemoteMessage, Task> execute,
            Action<string, Exception> log, Func<DateTime> utcNow = null)
        {
            this.send = send; this.online = online; this.snapshot = snapshot;
            this.execute = execute; this.log = log; this.utcNow = utcNow ?? (() => DateTime.UtcNow);
        }

        private void Send(RemoteMessage message)
        {
            message.Session = session;
            send(RemoteWire.Encode(message));
        }

        /// <summary>
        /// Going offline only clears connected; on return, heartbeat and fingerprint reset so the
        /// next tick sends both state and a heartbeat. When the state is unchanged, a query is
        /// answered at most once per second: after a send at t=0, a query at t=0.4 waits until
        /// t=1.0.
        /// </summary>
        public void Tick()
        {
            if (disposed) return;
            if (!online()) { connected = false; return; }
            if (!connected)
            {
                connected = true;
                heartbeat = DateTime.MinValue;
                fingerprint = null;
            }
            var state = snapshot();
            state.Kind = "STATE";
            // The host's own busy flag is merged over the snapshot's.
            state.Busy = busy || state.Busy;
            if (operation != null)
            {
                state.Id = operation.Id;
                state.State = operation.State;
                state.Error = operation.Error;
            }
            var body = JsonConvert.SerializeObject(state);
            if (body != fingerprint || (query && utcNow() - queryResponse >= TimeSpan.FromSeconds(1)))
            {
                if (body != fingerprint) { fingerprint = body; revision++; }
                state.Revision = revision;
                Send(state);
                query = false;
                queryResponse = utcNow();
            }
            if (utcNow() - heartbeat >= TimeSpan.FromSeconds(30))
            {
                Send(new RemoteMessage { Kind = "HEARTBEAT", Revision = revision });
                heartbeat = utcNow();
            }
        }

        /// <summary>
        /// Undecodable lines, other kinds, or a disposed host complete at once.
        /// </summary>
        public Task ReceiveAsync(string line)
        {
            var message = RemoteWire.Decode(line);
            if (message == null || (message.Kind != "QUERY" && message.Kind != "COMMAND") || disposed) return Task.CompletedTask;
            return HandleAsync(message);
        }

        private async Task HandleAsync(RemoteMessage message)
        {
            if (disposed || !online()) return;
            // A QUERY only sets the flag; the next Tick sends the state.
            if (message.Kind == "QUERY") { query = true; return; }

            RemoteMessage previous;
            Guid parsedId;
            // Commands for another session or with non-GUID ids are ignored silently.
            if (message.Session != session || !Guid.TryParse(message.Id, out parsedId)) return;
            // A duplicate id resends the stored ACK, whose State may read running, completed or
            // failed.
            if (requests.TryGetValue(message.Id, out previous)) { Send(previous); query = true; return; }
            var acknowledgement = new RemoteMessage { Kind = "ACK", Id = message.Id, State = "accepted" };
            // Once 10000 ids are recorded, new commands are refused without being stored.
            if (requests.Count >= 10000)
            {
                acknowledgement.State = "failed";
                acknowledgement.Error = "Remote command limit reached. Restart VELVENO.";
                Send(acknowledgement);
                return;
            }
            // Stored before the busy check, so a command refused as busy stays refused if retried
            // with the same id.
            requests.Add(message.Id, acknowledgement);
            var state = snapshot();
            if (busy || state.Busy)
            {
                acknowledgement.State = "failed";
                acknowledgement.Error = "VELVENO is busy. Try again after the current action finishes.";
                Send(acknowledgement);
                return;
            }
            // The Tick below publishes the running state before execute is awaited.
            busy = true;
            operation = acknowledgement;
            Send(acknowledgement);
            try
            {
                log("Remote VELVENO accepted " + message.Action + " request=" + message.Id, null);
                operation.State = "running";
                Tick();
                await execute(message);
                // Request fields are echoed back only on success.
                acknowledgement.Action = message.Action;
                acknowledgement.Aircraft = message.Aircraft;
                acknowledgement.Page = message.Page;
                acknowledgement.Total = message.Total;
                acknowledgement.TargetFleet = message.TargetFleet;
                acknowledgement.TargetRegistration = message.TargetRegistration;
                acknowledgement.ReturnDescription = message.ReturnDescription;
                operation.State = "completed";
            }
            catch (Exception ex)
            {
                log("Remote VELVENO operation failed", ex);
                operation.State = "failed";
                operation.Error = ex is RemoteRequestException ? ex.Message : "Operation failed. Check VELVENO diagnostics and aircraft state before retrying.";
            }
            finally
            {
                // Clears busy and, unless disposed, sends the final ACK and a Tick; operation
                // stays set, so later STATE messages keep the last id and outcome.
                busy = false;
                if (!disposed)
                {
                    log("Remote VELVENO " + acknowledgement.State + " request=" + acknowledgement.Id, null);
                    Send(acknowledgement);
                    Tick();
                }
            }
        }
        /// <summary>
        /// Only sets a flag; a running command still finishes, but its final ACK is not sent.
        /// </summary>
        public void Dispose() { disposed = true; }
    }
}
