using System.Windows.Forms;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Lifecycle of a free-text message.
    /// </summary>
    enum FreeTextPhase { Draft, Accepted, Pending, Sent }
    enum WeatherAtisMode { Arrival, Departure, Update, UpdateOff }
    internal enum ManualFinalReportResult { Unavailable, SendFailed, Completed }
    internal enum OperationsStatusState { Idle, Processing, Healthy, Warning, Failed, Unavailable }
}
namespace Syvalia.GroundServices
{
    /// <summary>
    /// Why ground service is held up. None means no hold.
    /// </summary>
    public enum GroundReason { None, NoVisualTug, WaitingForGpu, TugEnroute, DoorsClosedManual }
}
