/*
 * Event arguments that carry one Qs572 payload string, set in the constructor and read-only after
 * that.
 */
using System;

namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceQs572EventArgs : EventArgs
    {
        public string Payload { get; private set; }

        public GpsInterferenceQs572EventArgs(string payload)
        {
            Payload = payload;
        }
    }
}
