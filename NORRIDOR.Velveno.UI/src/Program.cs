/*
 * Starts the desktop application: update-helper runs are handled and end early, a single-instance
 * guard stops later copies, and the main form runs while the guard is held.
 */
using System;
using System.Windows.Forms;

namespace NORRIDOR.Velveno.UI
{
    internal static class Program
    {
        /// <summary>
        /// Update-helper arguments are handled first, then a second instance exits, then the main
        /// form runs.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (VelvenoUpdateInstaller.Handle(args)) return;
            VelvenoUpdateInstaller.Acknowledge(args);
            // The guard is disposed only after the main form closes.
            using (var instance = new VelvenoSingleInstance())
            {
                if (!instance.IsFirstInstance) return;
                Application.EnableVisualStyles();
                // Must be called before any window is created.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }
    }
    enum FreeTextPhase { Draft, Accepted, Pending, Sent }
    enum WeatherAtisMode { Arrival, Departure, Update, UpdateOff }
    internal enum ManualFinalReportResult { Unavailable, SendFailed, Completed }
    internal enum OperationsStatusState { Idle, Processing, Healthy, Warning, Failed, Unavailable }
}
namespace Syvalia.GroundServices
{
    public enum GroundReason { None, NoVisualTug, WaitingForGpu, TugEnroute, DoorsClosedManual }
}
