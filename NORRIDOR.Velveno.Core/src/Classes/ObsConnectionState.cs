namespace NORRIDOR.Velveno.Core.Classes
{
    /// <summary>
    /// State of the broadcast-software link that ObsStatusSnapshot reports.
    /// </summary>
    public enum ObsConnectionState { Disabled, Disconnected, Connecting, Connected }
}
