/*
 * Event arguments that carry one status string, set in the constructor and read-only after that.
 */
using System;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceStatusEventArgs : EventArgs
    {
        public string Status { get; private set; }

        public GpsInterferenceStatusEventArgs(string status)
        {
            Status = status;
        }
    }
}
