/*
 * Holds a fixed, point-in-time record of a connection's status: whether it is enabled, its state
 * and endpoint, when it last connected or disconnected, its last error, when it retries next, and
 * its current and last requested scene.
 */
using System;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class ObsStatusSnapshot
    {
        /// <summary>
        /// Null string arguments become string.Empty, so readers never need to null-check the four
        /// text properties, while null times stay null to mean that event has not happened.
        /// </summary>
        public ObsStatusSnapshot(
            bool enabled,
            ObsConnectionState state,
            string endpoint,
            DateTime? lastConnectedUtc,
            DateTime? lastDisconnectedUtc,
            string lastError,
            DateTime? nextRetryUtc,
            string currentScene,
            string lastRequestedScene)
        {
            Enabled = enabled;
            State = state;
            Endpoint = endpoint ?? string.Empty;
            LastConnectedUtc = lastConnectedUtc;
            LastDisconnectedUtc = lastDisconnectedUtc;
            LastError = lastError ?? string.Empty;
            NextRetryUtc = nextRetryUtc;
            CurrentScene = currentScene ?? string.Empty;
            LastRequestedScene = lastRequestedScene ?? string.Empty;
        }

        /// <summary>
        /// Setters are private and only the constructor assigns them, so a snapshot never changes
        /// after it is built.
        /// </summary>
        public bool Enabled { get; private set; }
        public ObsConnectionState State { get; private set; }
        public string Endpoint { get; private set; }
        public DateTime? LastConnectedUtc { get; private set; }
        public DateTime? LastDisconnectedUtc { get; private set; }
        public string LastError { get; private set; }
        public DateTime? NextRetryUtc { get; private set; }
        public string CurrentScene { get; private set; }
        public string LastRequestedScene { get; private set; }
    }
}
