/*
 * Completes a manually entered final report, allowing only one run at a time; a second caller gets
 * Unavailable while a run is active. The report is turned into a key built from its registration
 * and fields. It is sent only when that key differs from the last one accepted, and it is printed
 * at most once per key. complete runs after every successful pass, including passes that send
 * nothing.
 */
using System;
using System.Linq;
using System.Threading;

namespace NORRIDOR.Velveno.UI
{
    internal sealed class ManualFinalReportCompletion
    {
        private int inProgress;
        /// <summary>
        /// Keys of the last report sent and the last report printed; they are compared with each
        /// new capture so the same content is not sent or printed again.
        /// </summary>
        private string acceptedKey, printAttemptedKey;

        public ManualFinalReportResult Execute(Func<FinalReportSnapshot> capture,
                                               Func<FinalReportSnapshot, bool> send,
                                               Action<FinalReportSnapshot> print,
                                               Action complete,
                                               Action<Exception> printFailed)
        {
            // Atomically switches the flag from 0 to 1; the finally block clears it on every exit
            // path, including early returns and exceptions.
            if (Interlocked.CompareExchange(ref inProgress, 1, 0) != 0) return ManualFinalReportResult.Unavailable;
            try
            {
                var report = capture();
                if (report == null) return ManualFinalReportResult.Unavailable;
                // Bind completion to the exact report content so a corrected
                // report can still be recorded without duplicate SID transmission.
                string key = report.Registration + "|" + string.Join("|",
                    report.Fields.Select(f => f.Key + "=" + f.Value));
                if (acceptedKey != key)
                {
                    // A failed send leaves acceptedKey unchanged, so the next call tries the same
                    // report again.
                    if (!send(report)) return ManualFinalReportResult.SendFailed;
                    acceptedKey = key;
                }
                // Printing is best-effort for this exact report, and printer
                // errors do not stop completion.
                if (printAttemptedKey != key)
                {
                    // The key is stored before printing, so a printer that throws is not retried
                    // for the same content.
                    printAttemptedKey = key;
                    try { print(report); } catch (Exception ex) { printFailed(ex); }
                }
                complete();
                return ManualFinalReportResult.Completed;
            }
            finally { Interlocked.Exchange(ref inProgress, 0); }
        }
    }
}
