/*
 * Provides a process-wide append-only text log that UI code writes errors to without throwing back
 * to the caller.
 */
using System;
using System.IO;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Appends timestamped entries to VelvenoDiagnostics.log beside the program. Logging never
    /// throws.
    /// </summary>
    internal static class UiDiagnosticsLog
    {
        /// <summary>
        /// Serialises appends from any thread so that entries do not interleave.
        /// </summary>
        private static readonly object gate = new object();
        /// <summary>
        /// Settable, so callers can point it elsewhere.
        /// </summary>
        internal static string Path { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelvenoDiagnostics.log");

        internal static void Write(string title, Exception exception) => Write(title, exception?.ToString());

        internal static void Write(string title, string text)
        {
            // The "u" format gives a sortable UTC timestamp. Only IO and access failures are
            // swallowed, and a null text writes an empty message.
            try { lock (gate) File.AppendAllText(Path, DateTime.UtcNow.ToString("u") + " " + title + ": " + text + Environment.NewLine); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
