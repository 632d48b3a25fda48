/*
 * Queues stored downlinks and sends them one at a time through the injected sender on a background
 * task. Submit, UpdateFreeText, SetEnabled and a five-second timer all call Process, which starts
 * a worker only if none is running. Items are sent in ascending Number order. Accepted items leave
 * the list, and failed ones stay to be retried after 30 seconds. Every state change is reported as
 * a copy to the item's observer, and list changes raise StateChanged. Exceptions from either
 * callback are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORRIDOR.Velveno.Core;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class StoredDownlinkCoordinator : IDisposable
    {
        /// <summary>
        /// Guards the list, nextNumber, hasUnreviewed and each item's State and timestamps.
        /// </summary>
        private readonly object sync = new object();
        private readonly List<StoredDownlink> messages = new List<StoredDownlink>();
        private readonly Func<StoredDownlink,HoppieSendResult> sender;
        private readonly Action<HoppieSendResult> sendFailed;
        private readonly Timer retryTimer;
        private readonly Func<DateTime> utcNow;
        /// <summary>
        /// processing is a 0/1 flag set through Interlocked so at most one worker task runs.
        /// </summary>
        private int nextNumber = 1, processing;
        private bool disposed, enabled = true, hasUnreviewed;
        public event EventHandler StateChanged;
        public bool HasUnreviewed { get { lock (sync) return hasUnreviewed; } }
        public StoredDownlinkCoordinator(Func<StoredDownlink,HoppieSendResult> sender, Action<HoppieSendResult> sendFailed, Func<DateTime> utcNow = null)
        {
            this.utcNow = utcNow ?? (() => DateTime.UtcNow);
            this.sender = sender ?? throw new ArgumentNullException("sender"); this.sendFailed = sendFailed;
            // The periodic tick lets FAILED items be retried after their 30-second wait even when
            // nothing else calls Process.
            retryTimer = new Timer(delegate { Process(); }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }
        public StoredDownlink Submit(string type, string destination, string body, string cloudUserName, bool isCpdlc, bool isEditable, Action<string> accepted = null, Action<StoredDownlink> stateObserver = null, string requiredCallsign = null)
        {
            StoredDownlink item;
            lock (sync) {
                string normalizedType = type ?? "MESSAGE", normalizedDestination = destination ?? string.Empty, normalizedBody = body ?? string.Empty;
                // A duplicate matches on type, destination and callsign ignoring case, and on body
                // exactly.
                var existing = messages.FirstOrDefault(x => string.Equals(x.Type,normalizedType,StringComparison.OrdinalIgnoreCase) && string.Equals(x.Destination,normalizedDestination,StringComparison.OrdinalIgnoreCase) && string.Equals(x.Body,normalizedBody,StringComparison.Ordinal) && string.Equals(x.RequiredCallsign,requiredCallsign,StringComparison.OrdinalIgnoreCase));
                // A duplicate keeps its number, state and accepted callback, and the new observer
                // is only added to it.
                if (existing != null) { existing.StateObserver += stateObserver; NotifyState(existing); return existing.Copy(); }
                item = new StoredDownlink { RequestId = Guid.NewGuid(), Number = nextNumber++, Type = normalizedType, Destination = normalizedDestination, Body = normalizedBody, RequiredCallsign = requiredCallsign, CloudUserName = cloudUserName ?? string.Empty, IsCpdlc = isCpdlc, IsEditable = isEditable, State = "PENDING", CreatedUtc = utcNow(), Accepted = accepted, StateObserver = stateObserver };
                messages.Add(item); hasUnreviewed = true;
            }
            NotifyState(item); RaiseChanged(); Process();
            return item.Copy();
        }
        /// <summary>
        /// Copies are returned so callers cannot change queued items.
        /// </summary>
        public IReadOnlyList<StoredDownlink> Snapshot() { lock (sync) return messages.OrderBy(x => x.Number).Select(x => x.Copy()).ToList(); }
        public bool Delete(Guid id)
        {
            // An item being sent cannot be deleted. A deleted item is reported to its observer as
            // FAILED.
            lock (sync) { var item = messages.FirstOrDefault(x => x.RequestId == id); if (item == null || item.State == "SENDING") return false; messages.Remove(item); item.State = "FAILED"; item.FailureReason = "Downlink deleted"; NotifyState(item); }
            RaiseChanged(); return true;
        }
        public bool UpdateFreeText(Guid id, string destination, string body, string cloudUserName, Action<StoredDownlink> stateObserver = null)
        {
            lock (sync) { var item = messages.FirstOrDefault(x => x.RequestId == id && x.IsEditable && x.State != "SENDING"); if (item == null) return false;
                // Clearing LastAttemptUtc and setting PENDING makes the edited item eligible at
                // once, and the old accepted callback is dropped.
                item.Accepted = null; item.StateObserver = stateObserver; item.Destination = destination ?? string.Empty; item.Body = body ?? string.Empty; item.CloudUserName = cloudUserName ?? string.Empty; item.State = "PENDING"; item.FailureReason = null; item.LastAttemptUtc = null; }
            RaiseChanged(); Process(); return true;
        }
        public void SetEnabled(bool value) { enabled=value; if(value) Process(); RaiseChanged(); }
        /// <summary>
        /// Each queued item's observer sees FAILED before the list is emptied.
        /// </summary>
        public void Clear() { lock(sync) { foreach(var item in messages){item.State="FAILED";item.FailureReason="Downlink cleared"; NotifyState(item);} messages.Clear(); hasUnreviewed=false; } RaiseChanged(); }
        public void AcknowledgeStoredMessages() { lock(sync) hasUnreviewed=false; RaiseChanged(); }
        public void Process()
        {
            if (!enabled || disposed || Interlocked.CompareExchange(ref processing, 1, 0) != 0) return;
            System.Threading.Tasks.Task.Run(() => {
                try {
                    while(enabled && !disposed) {
                        StoredDownlink item; HoppieSendResult result; Action<string> accepted;
                        // Picks the lowest-numbered PENDING item, or a FAILED one last tried at
                        // least 30 s ago. A failure at 12:00:00 is retried from 12:00:30. Marking
                        // it SENDING under the lock blocks Delete and UpdateFreeText while it is
                        // in flight.
                        lock(sync) { DateTime cutoff=utcNow().AddSeconds(-30); item=messages.OrderBy(x=>x.Number).FirstOrDefault(x=>x.State=="PENDING" || (x.State=="FAILED" && (!x.LastAttemptUtc.HasValue || x.LastAttemptUtc<=cutoff))); if(item!=null) { item.State="SENDING"; item.LastAttemptUtc=utcNow(); } }
                        if(item==null) break; NotifyState(item); RaiseChanged();
                        // A throwing sender is treated as a connectivity or service failure.
                        try { result=sender(item.Copy()); } catch(Exception x) { result=new HoppieSendResult { FailureKind=HoppieSendFailureKind.ConnectivityOrService, SafeReason=x.GetBaseException().Message }; }
                        accepted=null;
                        lock(sync) {
                            // If the item was deleted or cleared while sending, the result is
                            // discarded.
                            var current=messages.FirstOrDefault(x=>x.RequestId==item.RequestId); if(current==null) continue;
                            // The unreviewed flag clears once the last queued item is sent.
                            if(result.Accepted) { current.State="SENT"; accepted=current.Accepted; messages.Remove(current); if(messages.Count==0) hasUnreviewed=false; }
                            else { current.State="FAILED"; current.FailureReason=result.SafeReason; }
                            NotifyState(current);
                        }
                        RaiseChanged();
                        // The callback runs outside the lock with the destination that was sent.
                        if(result.Accepted) { try { if(accepted!=null) accepted(item.Destination); } catch {} }
                        else {
                            sendFailed?.Invoke(result);
                            // Connectivity failures stop the loop. The timer resumes sending once
                            // the 30-second wait passes. Other failures move on to the next
                            // eligible item.
                            if(result.FailureKind == HoppieSendFailureKind.ConnectivityOrService) break;
                            // Ends the worker as well, and the finally block still releases the
                            // flag.
                            if(result.FailureKind == HoppieSendFailureKind.Authentication) return;
                        }
                    }
                } finally { Interlocked.Exchange(ref processing, 0); }
            });
        }
        /// <summary>
        /// Swallowing subscriber exceptions keeps the worker and public callers running.
        /// </summary>
        private void RaiseChanged() { try { StateChanged?.Invoke(this, EventArgs.Empty); } catch {} }
        private static void NotifyState(StoredDownlink item) { try { item.StateObserver?.Invoke(item.Copy()); } catch {} }
        /// <summary>
        /// A running worker stops at its next loop check.
        /// </summary>
        public void Dispose() { disposed=true; retryTimer.Dispose(); }
    }
}
