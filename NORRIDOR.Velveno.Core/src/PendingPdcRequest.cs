/*
 * Holds a sent request's callsign, ATC address, departure and destination, its UTC send time and a
 * free-text state.
 */
using System;

namespace NORRIDOR.Velveno.Core
{
    public sealed class PendingPdcRequest
    {
        public string Callsign { get; set; }
        public string AtcAddress { get; set; }
        public string Departure { get; set; }
        public string Destination { get; set; }
        public DateTime SentUtc { get; set; }

        public string State { get; set; }
    }
}
